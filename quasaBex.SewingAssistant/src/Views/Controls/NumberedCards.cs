using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// A round badge with a number, e.g. a lesson's carousel position or an FAQ's issue count.
/// </summary>
public class NumCard : Border
{
    /// <summary>
    /// Null gives an empty label, and null is the default, so the badge is blank until a number is
    /// set.
    /// </summary>
    public static readonly BindableProperty CardNumberProperty = BindableProperty.Create(nameof(CardNumber), typeof(int?), typeof(NumCard), propertyChanged: (b, o, n) => ((NumCard)b)._label.Text = n?.ToString());

    private readonly Label _label = new() { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

    public NumCard()
    {
        // The radius is half of MinimumWidthRequest. At a height of 24 the badge is a circle;
        // longer numbers stretch it into a pill.
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 12 };
        MinimumWidthRequest = 24;
        Content = _label;
    }

    public int? CardNumber { get => (int?)GetValue(CardNumberProperty); set => SetValue(CardNumberProperty, value); }
}

/// <summary>
/// A list card with a step number and a title; a tap raises Tapped and runs CardTappedCommand with CommandParameter.
/// </summary>
public class NumberedtemCard : ContentView
{
    /// <summary>
    /// The handler runs only on a change from the current value, and the default is 0, so setting
    /// CardNumber to 0 leaves the badge blank.
    /// </summary>
    public static readonly BindableProperty CardNumberProperty = BindableProperty.Create(nameof(CardNumber), typeof(int), typeof(NumberedtemCard), 0, propertyChanged: (b, o, n) => ((NumberedtemCard)b)._number.CardNumber = (int)n);
    public static readonly BindableProperty CardTitleProperty = BindableProperty.Create(nameof(CardTitle), typeof(string), typeof(NumberedtemCard), propertyChanged: (b, o, n) => ((NumberedtemCard)b)._title.Text = (string)n);
    /// <summary>
    /// The state names must match the visual states defined for this card. The default false never
    /// calls GoToState.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(NumberedtemCard), false, propertyChanged: (b, o, n) => VisualStateManager.GoToState((NumberedtemCard)b, (bool)n ? "Selected" : "Normal"));
    public static readonly BindableProperty CardTappedCommandProperty = BindableProperty.Create(nameof(CardTappedCommand), typeof(ICommand), typeof(NumberedtemCard));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NumberedtemCard));

    private readonly NumCard _number = new();
    private readonly Label _title = new() { VerticalTextAlignment = TextAlignment.Center };

    public event EventHandler<EventArgs> Tapped;

    public NumberedtemCard()
    {
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8 };
        grid.Add(_number, 0);
        grid.Add(_title, 1);
        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) =>
        {
            // Tapped is raised on every tap, before the command and whatever CanExecute returns.
            Tapped?.Invoke(this, EventArgs.Empty);
            if (CardTappedCommand?.CanExecute(CommandParameter) == true)
                CardTappedCommand.Execute(CommandParameter);
        };
        // The recognizer is on the whole card, so a tap on the badge, the title or the gap between
        // them counts.
        GestureRecognizers.Add(tap);
        Content = grid;
    }

    public int CardNumber { get => (int)GetValue(CardNumberProperty); set => SetValue(CardNumberProperty, value); }
    public string CardTitle { get => (string)GetValue(CardTitleProperty); set => SetValue(CardTitleProperty, value); }
    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
    public ICommand CardTappedCommand { get => (ICommand)GetValue(CardTappedCommandProperty); set => SetValue(CardTappedCommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
}
