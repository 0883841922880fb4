/*
 * A settings row built on a Border that carries a bindable title, icon, millimetre and inch flags
 * and a command, and turns taps on its two unit choices into the MillimeterTapped and InchesTapped
 * events. The class only stores the bound values; choosing a unit is left to whoever handles those
 * events.
 */
using Cyvarix.Crafting.ViewModels;
using System.Windows.Input;

namespace Cyvarix.Crafting.Views.Controls;

public partial class UnitSettingControl : Border
{
    public static readonly BindableProperty SettingsTitleProperty =
        BindableProperty.Create(nameof(SettingsTitle), typeof(string), typeof(UnitSettingControl), string.Empty, BindingMode.OneWay);

    /// <summary>
    /// UseMm and UseInch are separate flags that both default to false, and nothing here keeps them
    /// exclusive, so the binding source must set them consistently.
    /// </summary>
    public static readonly BindableProperty UseMmProperty =
        BindableProperty.Create(nameof(UseMm), typeof(bool), typeof(UnitSettingControl), false, BindingMode.OneWay);

    public static readonly BindableProperty UseInchProperty =
        BindableProperty.Create(nameof(UseInch), typeof(bool), typeof(UnitSettingControl), false, BindingMode.OneWay);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UnitSettingControl), null, BindingMode.OneWay);

    public static readonly BindableProperty SettingsIconProperty =
        BindableProperty.Create(nameof(SettingsIcon), typeof(string), typeof(UnitSettingControl), string.Empty, BindingMode.OneWay);

    /// <summary>
    /// Whether the control shows at all: the settings page shows each area's unit choice on its own rule.
    /// </summary>
    public static readonly BindableProperty IsUnitVisibleProperty =
        BindableProperty.Create(nameof(IsUnitVisible), typeof(bool), typeof(UnitSettingControl), true, BindingMode.TwoWay,
            propertyChanged: (control, oldValue, newValue) => ((UnitSettingControl)control).IsVisible = (bool)newValue);

    /// <summary>
    /// Setting this also sets IsVisible through the property-changed callback. Setting IsVisible
    /// directly does not update this value, so the two can drift apart.
    /// </summary>
    public bool IsUnitVisible
    {
        get => (bool)GetValue(IsUnitVisibleProperty);
        set => SetValue(IsUnitVisibleProperty, value);
    }

    public string SettingsTitle
    {
        get => (string)GetValue(SettingsTitleProperty);
        set => SetValue(SettingsTitleProperty, value);
    }

    public bool UseMm
    {
        get => (bool)GetValue(UseMmProperty);
        set => SetValue(UseMmProperty, value);
    }

    public bool UseInch
    {
        get => (bool)GetValue(UseInchProperty);
        set => SetValue(UseInchProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    #region Events

    /// <summary>
    /// Both events use the null-conditional invoke, so a tap with no subscribers does nothing.
    /// </summary>
    public event EventHandler<EventArgs>? MillimeterTapped;

    public event EventHandler<EventArgs>? InchesTapped;

    #endregion


    public string SettingsIcon
    {
        get => (string)GetValue(SettingsIconProperty);
        set => SetValue(SettingsIconProperty, value);
    }

    public UnitSettingControl()
    {
        // Builds the XAML tree, and must run before any named child element is touched.
        InitializeComponent();

    }

    private void Millimeter_Tap_Handler(object sender, TappedEventArgs e)
    {
        // The sender is the control itself, not the tapped element, so subscribers tell the two
        // choices apart only by which event fired.
        MillimeterTapped?.Invoke(this, EventArgs.Empty);
    }

    private void Inches_Tap_Handler(object sender, TappedEventArgs e)
    {

        InchesTapped?.Invoke(this, EventArgs.Empty);
    }
}
