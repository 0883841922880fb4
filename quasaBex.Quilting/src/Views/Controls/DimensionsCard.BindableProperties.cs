/*
 * Declares the bindable properties of DimensionsCard, a Border that binds one numeric dimension
 * with its step and limits, input and plus/minus enable flags, a color, two validation switches
 * and two commands. Each property is keyed by nameof of its wrapper property, so renaming a
 * wrapper also renames its binding key. Only Dimension registers a change callback.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.Quilting.ViewModels.Fabrics;

namespace quasaBex.Quilting.Views.Controls;

public partial class DimensionsCard : Border
{
    public static readonly BindableProperty IsInputDisabledProperty = BindableProperty.Create(
        nameof(IsInputDisabled),
        typeof(bool),
        typeof(DimensionsCard),
        default(bool),
        BindingMode.OneWay);

    /// <summary>
    /// TwoWay, so values set by the control flow back to the bound source. Every change runs
    /// DimensionPropertyChanged with the old and new values.
    /// </summary>
    public static readonly BindableProperty DimensionProperty = BindableProperty.Create(
        nameof(Dimension),
        typeof(double),
        typeof(DimensionsCard),
        default(double),
        BindingMode.TwoWay,
        propertyChanged: DimensionPropertyChanged);

    public static readonly BindableProperty UpdatedCommandProperty = BindableProperty.Create(
        nameof(UpdatedCommand),
        typeof(ICommand),
        typeof(DimensionsCard),
        default(ICommand),
        BindingMode.OneWay);

    public static readonly BindableProperty FocusedCommandProperty = BindableProperty.Create(
        nameof(FocusedCommand),
        typeof(ICommand),
        typeof(DimensionsCard),
        default(ICommand),
        BindingMode.OneWay);

    /// <summary>
    /// Defaults to 0.04 when no binding supplies a step.
    /// </summary>
    public static readonly BindableProperty StepSizeProperty = BindableProperty.Create(
        nameof(StepSize),
        typeof(double),
        typeof(DimensionsCard),
        0.04d,
        BindingMode.OneWay);

    /// <summary>
    /// Defaults to 1, the same value as MaximumValue's default, so both limits need setting to give
    /// a wider range.
    /// </summary>
    public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
        nameof(MinimumValue),
        typeof(double),
        typeof(DimensionsCard),
        1d,
        BindingMode.OneWay);

    public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
        nameof(MaximumValue),
        typeof(double),
        typeof(DimensionsCard),
        1d,
        BindingMode.OneWay);

    /// <summary>
    /// Plus and minus both start enabled.
    /// </summary>
    public static readonly BindableProperty IsPlusEnabledProperty = BindableProperty.Create(
        nameof(IsPlusEnabled),
        typeof(bool),
        typeof(DimensionsCard),
        true,
        BindingMode.OneWay);

    public static readonly BindableProperty IsMinusEnabledProperty = BindableProperty.Create(
        nameof(IsMinusEnabled),
        typeof(bool),
        typeof(DimensionsCard),
        true,
        BindingMode.OneWay);

    public static readonly BindableProperty DimensionColorProperty = BindableProperty.Create(
        nameof(DimensionColor),
        typeof(Color),
        typeof(DimensionsCard),
        Colors.White,
        BindingMode.OneWay);

    /// <summary>
    /// TwoWay, like ShowValidationColor below, so the control can write its value back to the bound
    /// source.
    /// </summary>
    public static readonly BindableProperty DisableLimitValidationProperty = BindableProperty.Create(
        nameof(DisableLimitValidation),
        typeof(bool),
        typeof(DimensionsCard),
        default(bool),
        BindingMode.TwoWay);

    public static readonly BindableProperty ShowValidationColorProperty = BindableProperty.Create(
        nameof(ShowValidationColor),
        typeof(bool),
        typeof(DimensionsCard),
        default(bool),
        BindingMode.TwoWay);
}
