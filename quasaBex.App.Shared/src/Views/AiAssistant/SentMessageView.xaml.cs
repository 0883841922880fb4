/*
 * Shows a sent chat message as formatted label text. Any change to Message, bound or set directly,
 * runs OnMessageChanged, which rebuilds the label's FormattedText through LinkHelper and passes a
 * callback that opens a given URL with Launcher.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Utility;

namespace quasaBex.App.Shared.Views.AiAssistant;

public partial class SentMessageView : ContentView
{
    public static readonly BindableProperty MessageProperty =
        BindableProperty.Create(nameof(Message), typeof(string), typeof(SentMessageView), string.Empty, BindingMode.TwoWay, propertyChanged: OnMessageChanged);

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public SentMessageView()
    {
        InitializeComponent();
        // XAML bindings inside this view resolve against its own properties, such as Message.
        BindingContext = this;
    }

    public static void OnMessageChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if ((bindable as SentMessageView) is { } view)
        {
            view.MessageLabel.FormattedText = LinkHelper.ConvertTextWithLinks(view.Message, async url =>
            {
                await Launcher.OpenAsync(new Uri(url));
            });
        }
    }
}
