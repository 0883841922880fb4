/*
 * Sizes a help dialog's frame and web view to the window and filters the web view's navigation.
 * The first size allocation records the frame's width request as a ceiling, and each later
 * allocation keeps the frame width between 200 and that ceiling. The web view may open only its
 * current source, about:blank, or HTTPS pages on one help host; other URLs are cancelled and
 * passed to the system launcher.
 */
using quasaBex.App.Shared.HelpView.ViewModels;

namespace quasaBex.App.Shared.HelpView.Views.Modals;

public partial class HelpButtonDialog
{
    private HelpButtonDialogViewModel _viewModel;
    private const string BlankUrl = "about:blank";
    /// <summary>
    /// Set once, on the first size allocation, and used afterwards as the maximum frame width.
    /// </summary>
    private double? _initialMainFrameWidthRequest;

    public HelpButtonDialog(HelpButtonDialogViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        _viewModel = BindingContext as HelpButtonDialogViewModel;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (!_initialMainFrameWidthRequest.HasValue)
        {
            _initialMainFrameWidthRequest = mainFrame.WidthRequest;
        }

        if (height > 0)
        {
            // For example, a height of 700 gives a frame height of 540.
            var frameHeight = height - 160;
            mainFrame.HeightRequest = frameHeight;
        }

        // Minimum frame width to desired width.
        var MainFrameMargin = 80;
        var minFrameWidth = 200;
        // For example, a width of 1000 gives 920. A narrow window is raised to 200, and a wide one
        // is capped at the initial width request.
        var calcWidth = width - MainFrameMargin;
        if (calcWidth < minFrameWidth)
        {
            calcWidth = minFrameWidth;
        }

        // Maximum frame width to desired width.
        if (calcWidth > _initialMainFrameWidthRequest.Value)
        {
            calcWidth = _initialMainFrameWidthRequest.Value;
        }

        // The web view is resized only when the frame width changes. Its width is the frame width
        // minus its side margins, and a negative margin counts as 32.
        if (mainFrame.WidthRequest != calcWidth)
        {
            mainFrame.WidthRequest = calcWidth;

            var webLinkSourceLeft = webLinkSource.Margin.Left;
            var webLinkSourceRight = webLinkSource.Margin.Right;

            var leftMargin = webLinkSourceLeft >= 0 ? webLinkSourceLeft : 32;
            var rightMargin = webLinkSourceRight >= 0 ? webLinkSourceRight : 32;

            webLinkSource.WidthRequest = calcWidth - (leftMargin + rightMargin);
        }
    }

    private async void webLinkSource_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (_viewModel?.ShowDebugHelpUrl == true)
        {
            _viewModel.IsDebugTextVisible = true;
            var text = e.Url;
            var textSplit = text?.Split(new[] { "?id=" }, StringSplitOptions.None);
            
            // Only a URL that contains "?id=" exactly once gets its id shown on a line above the
            // full URL.
            if (textSplit is {Length: 2}) 
                text = textSplit[1] + Environment.NewLine + text;
            
            _viewModel.DebugText = text;
        }

        if (BindingContext is HelpButtonDialogViewModel viewModel)
        {
            // With no source set, every navigation is cancelled.
            if (viewModel.WebViewSource == null)
            {
                e.Cancel = true;
                return;
            }

            if (e.Url.Equals(viewModel.WebViewSource) ||
                e.Url.Equals(BlankUrl))
            {
                return;
            }

            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
                helpUri.Scheme == Uri.UriSchemeHttps &&
                string.Equals(helpUri.Host, "help.vendor.example", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The web view navigation is cancelled so the URL opens only in the external launcher.
            e.Cancel = true;
            await Launcher.OpenAsync(new Uri(e.Url));
        }
    }
}
