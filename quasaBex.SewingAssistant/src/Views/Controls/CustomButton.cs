using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// The filled counterpart of CustomOutlineButton (its Background fills it): a tap raises ButtonClicked and runs ButtonClickedCommand.
/// </summary>
public class CustomButton : ContentView
{
    /// <summary>
    /// The default is an empty string, and each change is pushed straight to the inner button.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomButton), string.Empty, propertyChanged: (b, o, n) => ((CustomButton)b)._button.Text = (string)n);
    public static readonly BindableProperty ButtonClickedCommandProperty = BindableProperty.Create(nameof(ButtonClickedCommand), typeof(ICommand), typeof(CustomButton));

    /// <summary>
    /// It is transparent so the view's Background fills it, and it stays at least 48 tall even with
    /// empty text.
    /// </summary>
    private readonly Button _button = new() { BackgroundColor = Colors.Transparent, TextColor = Colors.White, MinimumHeightRequest = 48 };

    public event EventHandler<EventArgs> ButtonClicked;

    public CustomButton()
    {
        _button.Clicked += (s, e) =>
        {
            // The event always fires. The command runs after it with a null parameter, and only
            // when CanExecute(null) is true.
            ButtonClicked?.Invoke(this, EventArgs.Empty);
            if (ButtonClickedCommand?.CanExecute(null) == true)
                ButtonClickedCommand.Execute(null);
        };
        Content = _button;
    }

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public ICommand ButtonClickedCommand { get => (ICommand)GetValue(ButtonClickedCommandProperty); set => SetValue(ButtonClickedCommandProperty, value); }
}
