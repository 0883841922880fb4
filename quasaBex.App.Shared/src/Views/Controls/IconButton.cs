using System.Windows.Input;

namespace quasaBex.App.Shared.Views.Controls;

/// <summary>
/// A round button showing one glyph of the icon font. A tap raises Clicked and runs
/// ButtonClickedCommand.
/// </summary>
public class IconButton : Border
{
    /// <summary>
    /// Each icon property is copied into the inner label in its changed handler. The label is not
    /// bound to them.
    /// </summary>
    public static readonly BindableProperty FontIconProperty = BindableProperty.Create(nameof(FontIcon), typeof(string), typeof(IconButton), null,
        propertyChanged: (b, o, n) => ((IconButton)b)._label.Text = (string)n);
    public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconButton), null,
        propertyChanged: (b, o, n) => ((IconButton)b)._label.TextColor = (Color)n);
    /// <summary>
    /// The default of 16 matches the label's initial FontSize, because the changed handler does not
    /// run for a default value.
    /// </summary>
    public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconButton), 16d,
        propertyChanged: (b, o, n) => ((IconButton)b)._label.FontSize = (double)n);
    /// <summary>
    /// ButtonBackground is written to the Border's own BackgroundColor.
    /// </summary>
    public static readonly BindableProperty ButtonBackgroundProperty = BindableProperty.Create(nameof(ButtonBackground), typeof(Color), typeof(IconButton), null,
        propertyChanged: (b, o, n) => ((IconButton)b).BackgroundColor = (Color)n);
    public static readonly BindableProperty ButtonClickedCommandProperty = BindableProperty.Create(nameof(ButtonClickedCommand), typeof(ICommand), typeof(IconButton));

    private readonly Label _label = new() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 16 };

    public event EventHandler<TappedEventArgs> Clicked;

    public IconButton()
    {
        StrokeThickness = 0;
        // A corner radius of 100 keeps the button fully round for any size up to 200 wide.
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 100 };
        // This is a dynamic resource, so the glyph font follows later changes to the "FontIcons"
        // resource.
        _label.SetDynamicResource(Label.FontFamilyProperty, "FontIcons");
        Content = _label;
        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) =>
        {
            Clicked?.Invoke(this, e);
            // Clicked fires on every tap. The command runs only when CanExecute(null) is true, and
            // always receives null as its parameter.
            if (ButtonClickedCommand?.CanExecute(null) == true)
                ButtonClickedCommand.Execute(null);
        };
        GestureRecognizers.Add(tap);
    }

    public string FontIcon { get => (string)GetValue(FontIconProperty); set => SetValue(FontIconProperty, value); }
    public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }
    public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
    public Color ButtonBackground { get => (Color)GetValue(ButtonBackgroundProperty); set => SetValue(ButtonBackgroundProperty, value); }
    public ICommand ButtonClickedCommand { get => (ICommand)GetValue(ButtonClickedCommandProperty); set => SetValue(ButtonClickedCommandProperty, value); }
}
