/*
 * A BoxView subclass that exposes two signed-byte position values and a completion flag as
 * bindable properties, so XAML bindings and styles can set them.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class StepIndicatorLine : BoxView
{

	/// <summary>
	/// The default is written as (sbyte)0 because a plain 0 is an int and would not match the
	/// declared sbyte type of the property.
	/// </summary>
	public static readonly BindableProperty PositionStatusUpperProperty =
		BindableProperty.Create(nameof(PositionStatusUpper), typeof(sbyte), typeof(StepIndicatorLine), (sbyte)0);

	public static readonly BindableProperty PositionStatusLowerProperty =
		BindableProperty.Create(nameof(PositionStatusLower), typeof(sbyte), typeof(StepIndicatorLine), (sbyte)0);

	public static readonly BindableProperty IsCompletedProperty =
		BindableProperty.Create(nameof(IsCompleted), typeof(bool), typeof(StepIndicatorLine), false);

	public StepIndicatorLine()
	{
		// Loads the paired XAML markup, so this call must come before any code that relies on what
		// the markup sets.
		InitializeComponent();
	}

	public sbyte PositionStatusUpper
	{
		get => (sbyte)GetValue(PositionStatusUpperProperty);
		set => SetValue(PositionStatusUpperProperty, value);
	}

	public sbyte PositionStatusLower
	{
		get => (sbyte)GetValue(PositionStatusLowerProperty);
		set => SetValue(PositionStatusLowerProperty, value);
	}

	public bool IsCompleted
	{
		get => (bool)GetValue(IsCompletedProperty);
		set => SetValue(IsCompletedProperty, value);
	}
}
