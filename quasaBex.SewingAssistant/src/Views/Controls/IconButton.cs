using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// A button showing one glyph of the icon font; a tap raises Clicked and runs ButtonClickedCommand with CommandParameter.
/// </summary>
public class IconButton : ContentView
{
    /// <summary>
    /// All three icon properties share OnIconChanged, which rebuilds the whole image from the
    /// current values, so the order they are set in does not matter. No image exists until one of
    /// them changes from its default.
    /// </summary>
    public static readonly BindableProperty FontIconProperty = BindableProperty.Create(nameof(FontIcon), typeof(string), typeof(IconButton), propertyChanged: OnIconChanged);
    public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconButton), Colors.Black, propertyChanged: OnIconChanged);
    public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconButton), 16d, propertyChanged: OnIconChanged);
    public static readonly BindableProperty ButtonBackgroundProperty = BindableProperty.Create(nameof(ButtonBackground), typeof(Color), typeof(IconButton), Colors.Transparent, propertyChanged: (b, o, n) => ((IconButton)b)._button.BackgroundColor = (Color)n);
    public static readonly BindableProperty ButtonPaddingProperty = BindableProperty.Create(nameof(ButtonPadding), typeof(Thickness), typeof(IconButton), new Thickness(8), propertyChanged: (b, o, n) => ((IconButton)b)._button.Padding = (Thickness)n);
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(IconButton), 0, propertyChanged: (b, o, n) => ((IconButton)b)._button.CornerRadius = (int)n);
    public static readonly BindableProperty ButtonClickedCommandProperty = BindableProperty.Create(nameof(ButtonClickedCommand), typeof(ICommand), typeof(IconButton));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(IconButton));

    /// <summary>
    /// These match the ButtonBackground and ButtonPadding defaults, because change handlers do not
    /// run for default values.
    /// </summary>
    private readonly Button _button = new() { BackgroundColor = Colors.Transparent, Padding = new Thickness(8) };

    public event EventHandler<EventArgs> Clicked;

    public IconButton()
    {
        _button.Clicked += (s, e) =>
        {
            // Clicked is raised on every tap, before the command and whatever CanExecute returns.
            Clicked?.Invoke(this, e);
            if (ButtonClickedCommand?.CanExecute(CommandParameter) == true)
                ButtonClickedCommand.Execute(CommandParameter);
        };
        Content = _button;
    }

    public string FontIcon { get => (string)GetValue(FontIconProperty); set => SetValue(FontIconProperty, value); }
    public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }
    public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
    public Color ButtonBackground { get => (Color)GetValue(ButtonBackgroundProperty); set => SetValue(ButtonBackgroundProperty, value); }
    public Thickness ButtonPadding { get => (Thickness)GetValue(ButtonPaddingProperty); set => SetValue(ButtonPaddingProperty, value); }
    public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public ICommand ButtonClickedCommand { get => (ICommand)GetValue(ButtonClickedCommandProperty); set => SetValue(ButtonClickedCommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = (IconButton)bindable;
        // The glyph draws only if a font is registered under the alias "FontIcons".
        view._button.ImageSource = new FontImageSource { Glyph = view.FontIcon, Color = view.IconColor, Size = view.IconSize, FontFamily = "FontIcons" };
    }
}
