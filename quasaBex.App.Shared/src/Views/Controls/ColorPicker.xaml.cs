using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Pages;
using Mopups.Services;

namespace quasaBex.App.Shared.Views.Controls;

public partial class ColorPicker : Border
{
	/// <summary>
	/// The default is white and the binding is two-way, so a colour picked in the dialog flows back
	/// to the bound source.
	/// </summary>
	public static readonly BindableProperty SelectedColorProperty =
		BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorPicker), Colors.White, BindingMode.TwoWay, propertyChanged: OnColorPicked);


	public static readonly BindableProperty TitleTextProperty =
		BindableProperty.Create(nameof(TitleText), typeof(string), typeof(ColorPicker), null, BindingMode.TwoWay);

	public static readonly BindableProperty RecentColorsTextProperty =
		BindableProperty.Create(nameof(RecentColorsText), typeof(string), typeof(ColorPicker), null, BindingMode.TwoWay);

	public static readonly BindableProperty ApplyButtonTextProperty =
		BindableProperty.Create(nameof(ApplyButtonText), typeof(string), typeof(ColorPicker), null, BindingMode.TwoWay);

	public static readonly BindableProperty ColorOutlineStrokeProperty = BindableProperty.Create(nameof(ColorOutlineStroke),
		typeof(Color),
		typeof(ColorPicker),
		Color.FromArgb("#99999999"),
		BindingMode.TwoWay);

	public static readonly BindableProperty ColorOutlineStrokeThicknessProperty = BindableProperty.Create(nameof(ColorOutlineThickness),
		typeof(double),
		typeof(ColorPicker),
		1d,
		BindingMode.TwoWay);

	public static readonly BindableProperty ColorOutlineStrokeShapeProperty = BindableProperty.Create(nameof(ColorOutlineShape),
		typeof(IShape),
		typeof(ColorPicker),
		new Microsoft.Maui.Controls.Shapes.RoundRectangle()
		{
			CornerRadius = new CornerRadius(4)
		},
		BindingMode.TwoWay);

	public ColorPicker()
	{
		InitializeComponent();
	}

	public Color SelectedColor
	{
		get => (Color)GetValue(SelectedColorProperty);
		set => SetValue(SelectedColorProperty, value);
	}

	public string TitleText
	{
		get => (string)GetValue(TitleTextProperty);
		set => SetValue(TitleTextProperty, value);
	}

	public string RecentColorsText
	{
		get => (string)GetValue(RecentColorsTextProperty);
		set => SetValue(RecentColorsTextProperty, value);
	}

	public string ApplyButtonText
	{
		get => (string)GetValue(ApplyButtonTextProperty);
		set => SetValue(ApplyButtonTextProperty, value);
	}

	public Color ColorOutlineStroke
	{
		get => (Color)GetValue(ColorOutlineStrokeProperty);
		set => SetValue(ColorOutlineStrokeProperty, value);
	}

	public double ColorOutlineThickness
	{
		get => (double)GetValue(ColorOutlineStrokeThicknessProperty);
		set => SetValue(ColorOutlineStrokeThicknessProperty, value);
	}

	public IShape ColorOutlineShape
	{
		get => (IShape)GetValue(ColorOutlineStrokeShapeProperty);
		set => SetValue(ColorOutlineStrokeShapeProperty, value);
	}

	/// <summary>
	/// This sets the swatch background directly as well as through the XAML binding, so the swatch
	/// updates even if the binding has not re-evaluated. Non-Color values, including null, leave
	/// the swatch unchanged.
	/// </summary>
	private static void OnColorPicked(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is ColorPicker colorPicker)
		{
			if (newValue is Color color)
			{
				colorPicker.ColorPickerBox.BackgroundColor = color;
			}
		}
	}

	/// <summary>
	///  Open the Color Picker Dialog async.
	/// </summary>
	/// <param name="titleText">Title of the color picker.</param>
	/// <param name="recentColorsText">Text above the recent used colors.</param>
	/// <param name="applyButtonText">The button's text.</param>
	/// <param name="selectedColor">The already selected color to display as a preview in the dialog.</param>
	/// <exception cref="ArgumentNullException"></exception>
	public static async Task<Color> ShowColorPickerDialogAsync(string titleText, string recentColorsText, string applyButtonText, Color selectedColor = null)
	{
		// Passing null throws ArgumentNullException, even though the parameter defaults to null,
		// so callers must always supply a colour.
		if (selectedColor is null) throw new ArgumentNullException(nameof(selectedColor));

		//asnyc code
		TaskCompletionSource<Color> tcs = new();

		if (DeviceInfo.Idiom == DeviceIdiom.Phone)
		{
			var bottomSheet = new ColorPickerBottomSheet(color => tcs.TrySetResult(color), titleText, recentColorsText, applyButtonText, selectedColor);
			// A sheet closed without applying hands back the colour it was opened with.
			bottomSheet.Unloaded += (s, e) => tcs.TrySetResult(selectedColor);
			// Awaiting this only waits for the sheet to be shown, not for a colour to be picked.
			await bottomSheet.ShowWithOverlayAsync();
		}
		else
		{
			var popupPage = new ColorPickerDialog(color => tcs.TrySetResult(color), titleText, recentColorsText, applyButtonText, selectedColor);
			popupPage.Disappearing += (s, e) => tcs.TrySetResult(selectedColor);
			await MopupService.Instance.PushAsync(popupPage);
		}

		// The task completes when the sheet or popup invokes the callback, or with the colour it was
		// opened with when it is closed without applying. Apply sets the result before the close,
		// and TrySetResult ignores any later callbacks after the first.
		return await tcs.Task;
	}

	/// <summary>
	/// The control disables itself so repeated taps cannot open a second picker while one is
	/// animating or opening.
	/// </summary>
	private async void ColorPicker_Tapped(object sender, TappedEventArgs e)
	{
		//Scale to 0.9 and then back to 1 for better Feedback as soon as its pressed show the animation but ignore touch.
		if (IsEnabled)
		{
			IsEnabled = false;
			await this.ScaleTo(.9, 200, Easing.SinOut);
			await this.ScaleTo(1, 150, Easing.SinIn);

			//open the color picker 
			if (DeviceInfo.Idiom == DeviceIdiom.Phone)
			{
				var bottomSheet = new ColorPickerBottomSheet(color => SelectedColor = color,
					TitleText,
					RecentColorsText,
					ApplyButtonText,
					SelectedColor);
				// This await returns once the sheet or popup is shown, so the control is
				// re-enabled while the picker is still open. The chosen colour arrives later
				// through the callback.
				await bottomSheet.ShowWithOverlayAsync();
			}
			else
			{
				var popupPage = new ColorPickerDialog(color => SelectedColor = color,
					TitleText,
					RecentColorsText,
					ApplyButtonText,
					SelectedColor);
				await MopupService.Instance.PushAsync(popupPage);
			}

			IsEnabled = true;
		}
	}
}
