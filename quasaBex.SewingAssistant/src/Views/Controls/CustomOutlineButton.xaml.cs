/*
 * Reusable outlined button view that exposes its text, command and outline colour as bindable
 * properties. A tap on its gesture recognizer is turned into the ButtonClicked event, raised with
 * this view as the sender.
 */
using System.Windows.Input;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using Color = Microsoft.Maui.Graphics.Color;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class CustomOutlineButton : ContentView
{
    /// <summary>
    /// Defaults to an empty string, so an unset label shows no text instead of null.
    /// </summary>
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomOutlineButton), defaultValue: string.Empty);

    public static readonly BindableProperty ButtonClickedCommandProperty =
        BindableProperty.Create(nameof(ButtonClickedCommand), typeof(ICommand), typeof(CustomOutlineButton));
    
    public static readonly BindableProperty OutlineColourProperty =
        BindableProperty.Create(nameof(OutlineColour), typeof(Microsoft.Maui.Graphics.Color), typeof(CustomOutlineButton), defaultValue: Microsoft.Maui.Graphics.Colors.White);
    
    public event EventHandler<EventArgs> ButtonClicked;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ICommand ButtonClickedCommand
    {
        get => (ICommand)GetValue(ButtonClickedCommandProperty);
        set => SetValue(ButtonClickedCommandProperty, value);
    }
    
    public Microsoft.Maui.Graphics.Color OutlineColour
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(OutlineColourProperty);
        set => SetValue(OutlineColourProperty, value);
    }

    public CustomOutlineButton()
    {
        InitializeComponent();

        // Links the outline colour to the "Primary1" resource, so it follows that resource instead
        // of keeping the registered White default.
        this.SetDynamicResource(OutlineColourProperty, "Primary1");
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Null-conditional call, so a tap with no subscribers does nothing.
        ButtonClicked?.Invoke(this, EventArgs.Empty);
    }
}
