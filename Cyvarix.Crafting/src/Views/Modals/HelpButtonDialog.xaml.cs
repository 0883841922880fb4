/*
 * Fits a modal page's frame and web view to the window size and decides where each web view
 * navigation goes. OnSizeAllocated stores the frame's first width request as a cap, then sizes the
 * frame and web view on each resize. The Navigating handler shows debug text, loads some pages in
 * place, and cancels the rest so they open through the default launcher.
 */
using quasaBex.App.Shared;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using MemoryToolkit.Maui;

namespace Cyvarix.Crafting.Views.Modals;

public partial class HelpButtonDialog : ContentPage
{
    private HelpButtonDialogViewModel? _viewModel;

    private const string BlankUrl = "about:blank";

    private const string SoftwareHelpLink = "https://softwarehelp.craftportal.example";

    /// <summary>
    /// The dialog view with a WebView containing the
    /// dialog text/content with the max. width of the 
    /// xaml.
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
        _viewModel = this.BindingContext as HelpButtonDialogViewModel;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The first width request is kept once, so later resizes can shrink the frame but never
        // widen it past that width.
        if (!_initialMainFrameWidthRequest.HasValue)
        {
            _initialMainFrameWidthRequest = mainFrame.WidthRequest;
        }

        if (height > 0)
        {
            // Leaves 160 units of the page height outside the frame; a height of 700 gives 540.
            double heightRequest = height - 160;
            mainFrame.HeightRequest = heightRequest;
        }

        double leftRightPadding = 80;
        double minWidth = 200;
        double newWidth = width - leftRightPadding; // Margin is at left 40, at right 40.
        // For a width of 250, 170 is raised to 200. For a width of 1000, 920 is lowered to the
        // stored cap if it is smaller. The cap is checked last, so it wins over the 200 minimum.
        if (newWidth < minWidth)
        {
            newWidth = minWidth;
        }
        if (newWidth > _initialMainFrameWidthRequest.Value)
        {
            newWidth = _initialMainFrameWidthRequest.Value;
        }

        // The web view is resized only when the frame width really changes. With a new width of
        // 600 and margins of 32 on each side, the web view gets 536.
        if (mainFrame.WidthRequest != newWidth)
        {
            mainFrame.WidthRequest = newWidth;

            double leftMargin = webLinkSource.Margin.Left;
            double rightMargin = webLinkSource.Margin.Right;

            // Use the default margin if it is lower than 0.
            leftMargin = leftMargin < 0 ? 32 : leftMargin;
            rightMargin = rightMargin < 0 ? 32 : rightMargin;

            // Set the new width of the WebView.
            var extraPadding = newWidth - (leftMargin + rightMargin);
            webLinkSource.WidthRequest = extraPadding;
        }
    }

    private async void webLinkSource_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (this._viewModel?.ShowDebugHelpUrl ?? false)
        {
            this._viewModel.IsDebugTextVisible = true;
            var url = e.Url;
            // Only a URL with exactly one "?id=" shows the part after it on a line above the full
            // URL.
            var urlSplitted = url?.Split(new[] { "?id=" }, StringSplitOptions.None);
            if (urlSplitted != null && urlSplitted.Length == 2)
            {
                url = urlSplitted[1] + Environment.NewLine + url;
            }
            this._viewModel.DebugText = url;
        }

        if (this.BindingContext is HelpButtonDialogViewModel viewModel)
        {
            // If the url is requested immediately.
            if (viewModel.WebViewSource == null)
            {
                e.Cancel = true;
                return;
            }

            // Allow these (non-) URLs to be loaded.
            if (e.Url.Equals(viewModel.WebViewSource) ||  e.Url.Equals(BlankUrl))
            {
                return;
            }

            // Do not cancel when the url is on the software help site
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
                helpUri.GetLeftPart(UriPartial.Authority).Equals(SoftwareHelpLink, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Any other URL is stopped here and opened through the default launcher.
            e.Cancel = true;
            await Launcher.Default.OpenAsync(new Uri(e.Url));
        }
    }
}
