using System.Windows.Input;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
/// An entry with its error text below it and, for passwords, a show/hide toggle. TextBinding is the entered text (two-way);
/// TextChangedCommand runs on each change, ReturnCommand on return; EntryFocued/EntryUnFocued follow the inner entry's focus.
/// </summary>
public class CustomEntry : ContentView
{
    /// <summary>
    /// Typing sets TextBinding to the entry's own text, so this handler writes back an equal value
    /// and the entry raises no further TextChanged; that ends the round trip.
    /// </summary>
    public static readonly BindableProperty TextBindingProperty = BindableProperty.Create(nameof(TextBinding), typeof(string), typeof(CustomEntry), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CustomEntry)b)._entry.Text = (string)n);
    public static readonly BindableProperty ErrorProperty = BindableProperty.Create(nameof(Error), typeof(string), typeof(CustomEntry), propertyChanged: (b, o, n) => ((CustomEntry)b).ShowError((string)n));
    public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(CustomEntry));
    public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(CustomEntry));
    public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(CustomEntry), ReturnType.Default, propertyChanged: (b, o, n) => ((CustomEntry)b)._entry.ReturnType = (ReturnType)n);
    public static readonly BindableProperty KeyboardTypeProperty = BindableProperty.Create(nameof(KeyboardType), typeof(Keyboard), typeof(CustomEntry), Keyboard.Default, propertyChanged: (b, o, n) => ((CustomEntry)b)._entry.Keyboard = (Keyboard)n);
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomEntry), propertyChanged: (b, o, n) => ((CustomEntry)b)._entry.Placeholder = (string)n);
    public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(CustomEntry), false, propertyChanged: (b, o, n) => ((CustomEntry)b)._entry.IsPassword = (bool)n);
    /// <summary>
    /// This only shows or hides the toggle. The toggle flips the inner entry alone, so after a tap
    /// IsPassword keeps its old value. Setting IsPassword to that same value again runs no change
    /// handler and does not re-mask.
    /// </summary>
    public static readonly BindableProperty IsPasswordViewPresentProperty = BindableProperty.Create(nameof(IsPasswordViewPresent), typeof(bool), typeof(CustomEntry), false, propertyChanged: (b, o, n) => ((CustomEntry)b)._showPassword.IsVisible = (bool)n);

    private readonly Entry _entry = new();
    /// <summary>
    /// Stays hidden until Error is set to a non-empty string.
    /// </summary>
    private readonly Label _error = new() { TextColor = Colors.Red, IsVisible = false };
    private readonly Button _showPassword = new() { Text = "Show", IsVisible = false, BackgroundColor = Colors.Transparent };

    public event EventHandler<EventArgs> EntryFocued;
    public event EventHandler<EventArgs> EntryUnFocued;

    public CustomEntry()
    {
        _entry.TextChanged += (s, e) =>
        {
            // TextBinding is updated before the command runs, so a command that reads the bound
            // text sees the new value. The command also gets that text as its parameter.
            TextBinding = e.NewTextValue;
            if (TextChangedCommand?.CanExecute(e.NewTextValue) == true)
                TextChangedCommand.Execute(e.NewTextValue);
        };
        _entry.Completed += (s, e) =>
        {
            // ReturnCommand always gets null as its parameter.
            if (ReturnCommand?.CanExecute(null) == true)
                ReturnCommand.Execute(null);
        };
        // The sender is this control, not the inner entry.
        _entry.Focused += (s, e) => EntryFocued?.Invoke(this, e);
        _entry.Unfocused += (s, e) => EntryUnFocued?.Invoke(this, e);
        // The toggle shows or hides the typed password.
        _showPassword.Clicked += (s, e) => _entry.IsPassword = !_entry.IsPassword;
        // The toggle sits in an Auto column, so while it is hidden the entry's Star column takes
        // the full width.
        var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        row.Add(_entry);
        row.Add(_showPassword, 1);
        Content = new VerticalStackLayout { row, _error };
    }

    private void ShowError(string error)
    {
        _error.Text = error;
        // Null and empty both hide the label.
        _error.IsVisible = !string.IsNullOrEmpty(error);
    }

    public string TextBinding { get => (string)GetValue(TextBindingProperty); set => SetValue(TextBindingProperty, value); }
    public string Error { get => (string)GetValue(ErrorProperty); set => SetValue(ErrorProperty, value); }
    public ICommand TextChangedCommand { get => (ICommand)GetValue(TextChangedCommandProperty); set => SetValue(TextChangedCommandProperty, value); }
    public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
    public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
    public Keyboard KeyboardType { get => (Keyboard)GetValue(KeyboardTypeProperty); set => SetValue(KeyboardTypeProperty, value); }
    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    public bool IsPasswordViewPresent { get => (bool)GetValue(IsPasswordViewPresentProperty); set => SetValue(IsPasswordViewPresentProperty, value); }
}
