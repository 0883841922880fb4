/*
 * Shows one incoming assistant message as a bordered bubble, with tappable links, a copy action
 * and like/dislike feedback buttons, and can render the message as HTML in a web view that reports
 * its own height. Setting Message rebuilds the label's formatted text through LinkHelper, and each
 * link opens through the system launcher. Setting Identifier through its property reshapes the
 * border and shows the bottom button row when the identifier is non-empty. Feedback taps need
 * internet access; a tap locks the chosen button, hides the other and raises FeedbackSubmitted.
 * The HTML page sends its scroll height as a special navigation URL, which HtmlWebView_Navigating
 * cancels and parses.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Toast;

namespace quasaBex.App.Shared.Views.AiAssistant;

public partial class IncomingMessageView : ContentView
{
    /// <summary>
    /// Two-way bindable message text whose change callback rebuilds the label, so bound updates
    /// refresh the display too.
    /// </summary>
    public static readonly BindableProperty MessageProperty = BindableProperty.Create(
       nameof(Message), typeof(string), typeof(IncomingMessageView), string.Empty, BindingMode.TwoWay, propertyChanged: OnMessageChanged);

    public static readonly BindableProperty IsTextProperty = BindableProperty.Create(
        nameof(IsText), typeof(bool), typeof(IncomingMessageView), true, BindingMode.TwoWay);

    public static readonly BindableProperty IsHtmlProperty = BindableProperty.Create(
        nameof(IsHtml), typeof(bool), typeof(IncomingMessageView), false, BindingMode.TwoWay);

    public static readonly BindableProperty IsPdfIncludedProperty = BindableProperty.Create(
        nameof(IsPdfIncluded), typeof(bool), typeof(IncomingMessageView), false, BindingMode.TwoWay);

    public static readonly BindableProperty IsWebLinksAvailableProperty = BindableProperty.Create(
        nameof(IsWebLinksAvailable), typeof(bool), typeof(IncomingMessageView), false, BindingMode.TwoWay);

    public static readonly BindableProperty IdentifierProperty = BindableProperty.Create(
        nameof(Identifier), typeof(string), typeof(IncomingMessageView), string.Empty, BindingMode.TwoWay);

    public static readonly BindableProperty DateProperty = BindableProperty.Create(
        nameof(Date), typeof(string), typeof(IncomingMessageView), string.Empty, BindingMode.TwoWay);

    /// <summary>
    /// Raised once per accepted tap with the string "like" or "dislike", with this view as the
    /// sender.
    /// </summary>
    public event EventHandler<string>? FeedbackSubmitted;

    public IncomingMessageView()
	{
		InitializeComponent();
		// The view is its own binding context, so the XAML bindings resolve against these bindable
		// properties.
		BindingContext = this;
	}

	public string Message
	{
		get => (string)GetValue(MessageProperty);
		set => SetValue(MessageProperty, value);
	}

    public bool IsText
    {
        get => (bool)GetValue(IsTextProperty);
        set => SetValue(IsTextProperty, value);
    }

    public bool IsHtml
    {
        get => (bool)GetValue(IsHtmlProperty);
        set => SetValue(IsHtmlProperty, value);
    }

    public bool IsPdfIncluded
    {
        get => (bool)GetValue(IsPdfIncludedProperty);
        set => SetValue(IsPdfIncludedProperty, value);
    }

    public bool IsWebLinksAvailable
    {
        get => (bool)GetValue(IsWebLinksAvailableProperty);
        set => SetValue(IsWebLinksAvailableProperty, value);
    }

    public string Identifier
    {
        get => (string)GetValue(IdentifierProperty);
        set
        {
            // The value is stored before UpdateCornerRadius runs because that method reads
            // Identifier back to choose the border shape and button visibility.
            SetValue(IdentifierProperty, value);
            UpdateCornerRadius();
        }
    }

    public string Date
    {
        get => (string)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    // Method to update the message label and convert hyperlinks
    private static void OnMessageChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is IncomingMessageView view)
        {
            // Each detected link gets a callback that opens its URL; constructing the Uri throws
            // if the URL string is malformed.
            view.MessageLabel.FormattedText = LinkHelper.ConvertTextWithLinks(view.Message, async (url) =>
            {
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(url));
            });
        }
    }

    private void OnCopyClicked(object? sender, EventArgs e)
    {
        copyResponse();
    }

    /// <summary>
    /// Declared async void so the click handler can fire it without awaiting; the toast shows only
    /// after the clipboard write finishes.
    /// </summary>
    private async void copyResponse()
    {
        await Clipboard.Default.SetTextAsync(Message);
        ToastService.ShowToastMessage("Text Copied", ToastType.Copy);
    }

    private void OnLikeClicked(object? sender, EventArgs e)
    {
        // Without internet the tap only shows an error toast and leaves both buttons untouched, so
        // the user can try again later.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            ShowToast("No Internet Access", ToastType.Error);
            return;
        }
        // The pressed style marks the choice, disabling blocks a second submission, and hiding the
        // opposite button allows only one feedback per message.
        LikeButton.Style = (Style)Application.Current!.Resources["WizzyInButtonPressedTheme"];
        LikeButton.IsEnabled = false;
        DisLikeButton.IsVisible = false;
        FeedbackSubmitted?.Invoke(this, "like");
    }

    private void ShowToast(string message, ToastType toastType)
    {
        ToastService.ShowToastMessage(message, toastType);
    }

    private void OnDisLikeClicked(object? sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            ShowToast("No Internet Access", ToastType.Error);
            return;
        }
        DisLikeButton.Style = (Style)Application.Current!.Resources["WizzyInButtonPressedTheme"];
        DisLikeButton.IsEnabled = false;
        LikeButton.IsVisible = false;
        FeedbackSubmitted?.Invoke(this, "dislike");
    }

    private void HtmlWebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (e.Url.StartsWith("app://webview-height:"))
        {
            e.Cancel = true;

            // Extract the height from the URL
            if (int.TryParse(e.Url.Replace("app://webview-height:", ""), out var height))
            {
                // Update the WebView height
                HtmlWebView.HeightRequest = height;
            }
        }
    }

    private void UpdateHtmlContent()
    {
        // Message is inserted into the markup unchanged, so its tags render as HTML, and the
        // onload hook reports the height once the body has loaded.
        HtmlWebView.Source = new HtmlWebViewSource
        {
            Html = $@"
    <html>
        <head>
            <meta name='viewport' content='width=device-width, initial-scale=1.0'>
            <style>body {{ margin:0; padding:0; }}</style>
        </head>
        <body onload='reportHeight()'>
            <div id='content'>
                {Message}
            </div>
            <script>
                function reportHeight() {{
                    const height = document.body.scrollHeight;
                    window.location.href = 'app://webview-height:' + height;
                }}
            </script>
        </body>
    </html>"
        };
    }

	private void UpdateCornerRadius()
    {
        MessageBorder.StrokeShape = new RoundRectangle
        {
            CornerRadius = Identifier != null && Identifier != "" ? new CornerRadius(20, 20, 0, 20) : new CornerRadius(20, 20, 0, 20),
        };

        // A null or empty identifier skips this block, so the button row keeps whatever visibility
        // it already had.
        if(Identifier != null &&  Identifier != "")
        {
            BottomButtonLayout.IsVisible = true;
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.Android)
                {
                    MessageBorder.HorizontalOptions = LayoutOptions.Fill;
                    return;
                }
            }
            MessageBorder.HorizontalOptions = LayoutOptions.Fill;
        }
    }
}
