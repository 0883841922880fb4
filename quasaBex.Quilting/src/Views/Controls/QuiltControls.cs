using System.Windows.Input;
using quasaBex.App.Shared.Models;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Svg.Skia;

namespace quasaBex.Quilting.Views.Controls;

/// <summary>
/// Shorthand for BindableProperty.Create with the default binding mode. A property that must write
/// back, such as CustomCheckBox.IsChecked, is created directly instead.
/// </summary>
static class Bp
{
	/// <summary>
	/// The changed callback is not raised for the default value, so child views keep their own
	/// settings until a property is set.
	/// </summary>
	public static BindableProperty Create<TOwner, TValue>(string name, TValue defaultValue = default, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
		BindableProperty.Create(name, typeof(TValue), typeof(TOwner), defaultValue, propertyChanged: changed);
}

/// <summary>The quilting module's entry without a frame.</summary>
public class BorderlessEntry : quasaBex.App.Shared.Views.Controls.BorderlessEntry
{
}

/// <summary>An icon button of the canvas side menus: the glyph <see cref="UniCode"/> in the icon font.</summary>
public class SideMenuButton : Button
{
	/// <summary>
	/// UniCode only copies into Text, so a later Text assignment replaces the glyph.
	/// </summary>
	public static readonly BindableProperty UniCodeProperty = Bp.Create<SideMenuButton, string>(nameof(UniCode), null, (b, o, n) => ((Button)b).Text = (string)n);

	public string UniCode { get => (string)GetValue(UniCodeProperty); set => SetValue(UniCodeProperty, value); }
}

/// <summary>A card with an image (or a fabric colour), a caption and an edit icon that runs <see cref="Command"/>.</summary>
public class QuiltItemCardView : Border
{
	public static readonly BindableProperty AspectProperty = Bp.Create<QuiltItemCardView, Aspect>(nameof(Aspect), Aspect.AspectFit, (b, o, n) => ((QuiltItemCardView)b)._image.Aspect = (Aspect)n);
	public static readonly BindableProperty CommandProperty = Bp.Create<QuiltItemCardView, ICommand>(nameof(Command));
	public static readonly BindableProperty CommandParameterProperty = Bp.Create<QuiltItemCardView, object>(nameof(CommandParameter));
	/// <summary>
	/// A Color is used as is, and a string is parsed with Color.TryParse. Any other value, or a
	/// string that doesn't parse, clears the background.
	/// </summary>
	public static readonly BindableProperty FabricColorProperty = Bp.Create<QuiltItemCardView, object>(nameof(FabricColor), null, (b, o, n) => ((QuiltItemCardView)b)._image.BackgroundColor = n as Color ?? (n is string s && Color.TryParse(s, out var c) ? c : null));
	public static readonly BindableProperty ImageProperty = Bp.Create<QuiltItemCardView, ImageSource>(nameof(Image), null, (b, o, n) => ((QuiltItemCardView)b)._image.Source = (ImageSource)n);
	/// <summary>
	/// This property has no callback, so ItemSelected changes nothing inside this control.
	/// </summary>
	public static readonly BindableProperty ItemSelectedProperty = Bp.Create<QuiltItemCardView, bool>(nameof(ItemSelected));
	public static readonly BindableProperty RightIconToolTipTextProperty = Bp.Create<QuiltItemCardView, string>(nameof(RightIconToolTipText), null, (b, o, n) => ToolTipProperties.SetText(((QuiltItemCardView)b)._icon, n));
	public static readonly BindableProperty TextProperty = Bp.Create<QuiltItemCardView, string>(nameof(Text), null, (b, o, n) => ((QuiltItemCardView)b)._label.Text = (string)n);
	public static readonly BindableProperty UniCodeProperty = Bp.Create<QuiltItemCardView, string>(nameof(UniCode), null, (b, o, n) => ((QuiltItemCardView)b)._icon.Text = (string)n);

	readonly Image _image = new() { HeightRequest = 48, WidthRequest = 48 };
	readonly Label _label = new() { VerticalTextAlignment = TextAlignment.Center };
	readonly Button _icon = new();

	public QuiltItemCardView()
	{
		// Only the edit icon runs the command, and only when CanExecute allows it. Taps elsewhere
		// on the card do nothing.
		_icon.Clicked += (s, e) => { if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); };
		Content = new HorizontalStackLayout { Spacing = 8, Children = { _image, _label, _icon } };
	}

	public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public object FabricColor { get => GetValue(FabricColorProperty); set => SetValue(FabricColorProperty, value); }
	public ImageSource Image { get => (ImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
	public bool ItemSelected { get => (bool)GetValue(ItemSelectedProperty); set => SetValue(ItemSelectedProperty, value); }
	public string RightIconToolTipText { get => (string)GetValue(RightIconToolTipTextProperty); set => SetValue(RightIconToolTipTextProperty, value); }
	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public string UniCode { get => (string)GetValue(UniCodeProperty); set => SetValue(UniCodeProperty, value); }
}

/// <summary>A check box with a title; a tap toggles it (unless <see cref="DisableCheck"/> or help mode) and runs <see cref="Command"/>.</summary>
public class CustomCheckBox : HorizontalStackLayout
{
	public static readonly BindableProperty CommandProperty = Bp.Create<CustomCheckBox, ICommand>(nameof(Command));
	public static readonly BindableProperty CommandParameterProperty = Bp.Create<CustomCheckBox, object>(nameof(CommandParameter));
	/// <summary>
	/// Disables only the inner box. Toggle checks the flag as well, because taps on the layout go
	/// through it.
	/// </summary>
	public static readonly BindableProperty DisableCheckProperty = Bp.Create<CustomCheckBox, bool>(nameof(DisableCheck), false, (b, o, n) => ((CustomCheckBox)b)._box.IsEnabled = !(bool)n);
	/// <summary>
	/// TwoWay, so a toggle reaches the bound value, such as a piece's IsChecked. The callback
	/// mirrors the value into the inner box.
	/// </summary>
	public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CustomCheckBox), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CustomCheckBox)b)._box.IsChecked = (bool)n);
	public static readonly BindableProperty IsHelpEnableProperty = Bp.Create<CustomCheckBox, bool>(nameof(IsHelpEnable));
	public static readonly BindableProperty TitleProperty = Bp.Create<CustomCheckBox, string>(nameof(Title), null, (b, o, n) => ((CustomCheckBox)b)._title.Text = (string)n);

	readonly CheckBox _box = new();
	readonly Label _title = new() { VerticalTextAlignment = TextAlignment.Center };

	public CustomCheckBox()
	{
		Children.Add(_box);
		Children.Add(_title);
		var tap = new TapGestureRecognizer();
		tap.Tapped += (s, e) => Toggle();
		GestureRecognizers.Add(tap);
	}

	public void Toggle()
	{
		// In help mode, or when disabled, the checked state stays the same, but the command still
		// runs.
		if (!IsHelpEnable && !DisableCheck)
			IsChecked = !IsChecked;
		// Runs after the toggle, so a bound value has already changed when the command reads it.
		if (Command?.CanExecute(CommandParameter) == true)
			Command.Execute(CommandParameter);
	}

	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public bool DisableCheck { get => (bool)GetValue(DisableCheckProperty); set => SetValue(DisableCheckProperty, value); }
	public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
	public bool IsHelpEnable { get => (bool)GetValue(IsHelpEnableProperty); set => SetValue(IsHelpEnableProperty, value); }
	public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
}

/// <summary>Draws an SVG document (the text of <see cref="SvgElements"/>) fitted into the view.</summary>
public class SVGCanvas : SKCanvasView
{
	public static readonly BindableProperty SvgElementsProperty = Bp.Create<SVGCanvas, string>(nameof(SvgElements), null, (b, o, n) => ((SVGCanvas)b).InvalidateSurface());

	public string SvgElements { get => (string)GetValue(SvgElementsProperty); set => SetValue(SvgElementsProperty, value); }

	protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
	{
		var canvas = e.Surface.Canvas;
		canvas.Clear();
		// A null or empty text leaves the canvas blank.
		if (string.IsNullOrEmpty(SvgElements))
			return;
		// The svg and the stream are disposed only when the method returns, after the picture has
		// been drawn.
		using var svg = new SKSvg();
		using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(SvgElements));
		// Text that doesn't load as SVG leaves the canvas blank.
		if (svg.Load(stream) is not { } picture)
			return;
		var bounds = picture.CullRect;
		// Uses the smaller ratio for both axes, so the whole picture fits without distortion.
		// Example: a 200 × 100 picture in a 400 × 400 view scales by 2.
		float scale = Math.Min(e.Info.Width / bounds.Width, e.Info.Height / bounds.Height);
		canvas.Scale(scale);
		canvas.DrawPicture(picture);
	}
}

/// <summary>A bordered button with an icon glyph and an optional text.</summary>
public class CustomImageButton : Border
{
	public static readonly BindableProperty CommandProperty = Bp.Create<CustomImageButton, ICommand>(nameof(Command));
	public static readonly BindableProperty CommandParameterProperty = Bp.Create<CustomImageButton, object>(nameof(CommandParameter));
	/// <summary>
	/// ContentPadding is applied as the margin of the inner layout, not as padding on the border.
	/// </summary>
	public static readonly BindableProperty ContentPaddingProperty = Bp.Create<CustomImageButton, Thickness>(nameof(ContentPadding), default, (b, o, n) => ((CustomImageButton)b)._layout.Margin = (Thickness)n);
	public static readonly BindableProperty IconSizeProperty = Bp.Create<CustomImageButton, double>(nameof(IconSize), 14d, (b, o, n) => ((CustomImageButton)b)._icon.FontSize = (double)n);
	public static readonly BindableProperty FontFamilyProperty = Bp.Create<CustomImageButton, string>(nameof(FontFamily), null, (b, o, n) => ((CustomImageButton)b)._text.FontFamily = (string)n);
	public static readonly BindableProperty HorizontalAlignOptionsProperty = Bp.Create<CustomImageButton, LayoutOptions>(nameof(HorizontalAlignOptions), LayoutOptions.Center, (b, o, n) => ((CustomImageButton)b)._layout.HorizontalOptions = (LayoutOptions)n);
	public static readonly BindableProperty IsTextVisibleProperty = Bp.Create<CustomImageButton, bool>(nameof(IsTextVisible), true, (b, o, n) => ((CustomImageButton)b)._text.IsVisible = (bool)n);
	/// <summary>
	/// One colour is used for both the icon and the text.
	/// </summary>
	public static readonly BindableProperty TextColorProperty = Bp.Create<CustomImageButton, Color>(nameof(TextColor), null, (b, o, n) => ((CustomImageButton)b)._text.TextColor = ((CustomImageButton)b)._icon.TextColor = (Color)n);
	public static readonly BindableProperty TextProperty = Bp.Create<CustomImageButton, string>(nameof(Text), null, (b, o, n) => ((CustomImageButton)b)._text.Text = (string)n);
	public static readonly BindableProperty UniCodeProperty = Bp.Create<CustomImageButton, string>(nameof(UniCode), null, (b, o, n) => ((CustomImageButton)b)._icon.Text = (string)n);

	readonly Label _icon = new();
	readonly Label _text = new();
	readonly HorizontalStackLayout _layout;

	public CustomImageButton()
	{
		Content = _layout = new HorizontalStackLayout { Spacing = 8, Children = { _icon, _text } };
		var tap = new TapGestureRecognizer();
		// A tap anywhere on the border runs the command when CanExecute allows it.
		tap.Tapped += (s, e) => { if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); };
		GestureRecognizers.Add(tap);
	}

	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public Thickness ContentPadding { get => (Thickness)GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
	public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
	public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	public LayoutOptions HorizontalAlignOptions { get => (LayoutOptions)GetValue(HorizontalAlignOptionsProperty); set => SetValue(HorizontalAlignOptionsProperty, value); }
	public bool IsTextVisible { get => (bool)GetValue(IsTextVisibleProperty); set => SetValue(IsTextVisibleProperty, value); }
	public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
	public string UniCode { get => (string)GetValue(UniCodeProperty); set => SetValue(UniCodeProperty, value); }
}

/// <summary>The overlay shown while the canvas is busy.</summary>
public class BusyIndicator : ContentView
{
	/// <summary>
	/// The indicator always spins; whether the overlay shows depends on its visibility.
	/// </summary>
	public BusyIndicator() => Content = new ActivityIndicator { IsRunning = true };
}
