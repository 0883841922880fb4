/*
 * Fits the dialog's frame and web view to the page size on each layout pass and filters web view
 * navigation. Only the bound source, the blank page and https help-host pages load in place. Other
 * links open in the system browser.
 */
using System;
using EmbroideryApp.ViewModels.Modals;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Modals;

public partial class HelpButtonDialog : ContentPage
{
    private HelpButtonDialogViewModel _viewModel;
    private const string BlankUrl = "about:blank";
    /// <summary>
    /// The first allocation records the XAML width request, which then caps the frame's width.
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
            // A page 800 high gives a frame 640 high.
            var newHeightRequest = height - 160;
            mainFrame.HeightRequest = newHeightRequest;
        }

        var safeAreaRightOffset = 80;
        var minimumFrameWidth = 200;

        // The frame is the page width minus 80, kept between 200 and the initial width, so 250
        // gives 170, which is raised to 200.
        var newWidthRequest = width - safeAreaRightOffset;
        if (newWidthRequest < minimumFrameWidth)
        {
            newWidthRequest = minimumFrameWidth;
        }

        if (newWidthRequest > _initialMainFrameWidthRequest.Value)
        {
            newWidthRequest = _initialMainFrameWidthRequest.Value;
        }

        if (mainFrame.WidthRequest != newWidthRequest)
        {
            mainFrame.WidthRequest = newWidthRequest;
            var webLinkSourceLeftMargin = webLinkSource.Margin.Left;
            var webLinkSourceRightMargin = webLinkSource.Margin.Right;

            // A negative margin is replaced by 32.
            webLinkSourceLeftMargin = webLinkSourceLeftMargin < 0 ? 32 : webLinkSourceLeftMargin;
            webLinkSourceRightMargin = webLinkSourceRightMargin < 0 ? 32 : webLinkSourceRightMargin;

            // With 32 on each side, a 500-wide frame gives a 436-wide web view.
            webLinkSource.WidthRequest = newWidthRequest - (webLinkSourceLeftMargin + webLinkSourceRightMargin);
        }
    }

    private async void webLinkSource_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (_viewModel?.ShowDebugHelpUrl ?? false)
        {
            _viewModel.IsDebugTextVisible = true;
            var url = e.Url;
            // The id is shown above the URL only when "?id=" occurs exactly once.
            var news = url?.Split(["?id="], StringSplitOptions.None);
            if (news is { Length: 2 })
            {
                url = news[1] + Environment.NewLine + url;
            }

            _viewModel.DebugText = url;
        }

        if (BindingContext is HelpButtonDialogViewModel vm)
        {
            if (vm.WebViewSource == null)
            {
                // With no source set, every navigation is blocked.
                e.Cancel = true;
                return;
            }
            
            if (e.Url.Equals(vm.WebViewSource) || e.Url.Equals(BlankUrl))
            {
                return;
            }

            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
                helpUri.Scheme == Uri.UriSchemeHttps &&
                string.Equals(helpUri.Host, "softwarehelp.example", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            e.Cancel = true;
            // Any other link is cancelled here and handed to the system browser.
            await Launcher.OpenAsync(new Uri(e.Url));
        }
    }
}
