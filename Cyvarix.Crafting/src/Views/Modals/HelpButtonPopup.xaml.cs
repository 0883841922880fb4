/*
 * Sizes a popup's main frame to the page and filters navigation in its embedded web view. Each
 * size pass derives the frame's height and width from the page size, capped by the frame's first
 * width request, then fits the web view inside its margins. Navigation can record the target URL
 * as debug text, then lets the popup's own source and https pages on one help host load in place,
 * while other links are cancelled and opened by the system launcher.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls.Shapes;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

public partial class HelpButtonPopup : PopupPage, IGenericViewModel<HelpButtonPopupViewModel>
{
    /// <summary>
    /// Frame's width request as first seen by OnSizeAllocated; computed widths are capped at it.
    /// </summary>
    double? _initialMainFrameWidthRequest;
    public HelpButtonPopup()
    {
        InitializeComponent();
    }

    public HelpButtonPopupViewModel ViewModel
    {
        get => BindingContext as HelpButtonPopupViewModel;
        set => BindingContext = value;
    }

    void IGenericViewModel<HelpButtonPopupViewModel>.SetViewModel(HelpButtonPopupViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    HelpButtonPopupViewModel IGenericViewModel<HelpButtonPopupViewModel>.GetViewModel() => ViewModel;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (!_initialMainFrameWidthRequest.HasValue)
        {
            _initialMainFrameWidthRequest = mainFrame.WidthRequest;
        }

        // Non-positive sizes are skipped; the height leaves 160 units of the page outside the
        // frame.
        if (height > 0)
        {
            var mainFrameHeight = height - 160;
            mainFrame.HeightRequest = mainFrameHeight;
        }

        if (width > 0)
        {
            var mainFrameWidthSpace = 80;
            var minWidth = 200;
            var mainFrameWidth = width - mainFrameWidthSpace;
            if (mainFrameWidth < minWidth)
            {
                mainFrameWidth = minWidth;
            }
            // Example: page width 500 with an initial request of 400 gives 420, clamped to 400;
            // page width 250 gives 170, raised to the 200 floor.
            if (mainFrameWidth > _initialMainFrameWidthRequest)
            {
                mainFrameWidth = _initialMainFrameWidthRequest.Value;
            }

            // The web view is resized only when the width changes. A negative margin side counts
            // as 32, so a width of 400 with margins of 20 and 20 gives the web view 360.
            if (mainFrame.WidthRequest != mainFrameWidth)
            {
                mainFrame.WidthRequest = mainFrameWidth;

                var rawLeft = webLinkSource.Margin.Left;
                var rawRight = webLinkSource.Margin.Right;
                var left = rawLeft < 0 ? 32 : rawLeft;
                var right = rawRight < 0 ? 32 : rawRight;
                webLinkSource.WidthRequest = mainFrameWidth - (left + right);
            }
        }

    }

    async void webLinkSource_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (ViewModel?.ShowDebugHelpUrl ?? false)
        {
            ViewModel.IsDebugTextVisible = true;

            var url = e.Url;
            // With exactly one "?id=" in the URL, the text shows the part after it, a new line,
            // then the full URL.
            var idSplit = url?.Split("?id=");
            if (idSplit != null && idSplit.Length == 2)
            {
                url = $"{idSplit[1]}{Environment.NewLine}{url}";
            }

            ViewModel.DebugText = url;
        }

        if (BindingContext is HelpButtonPopupViewModel viewModel)
        {
            // Without a source, every navigation is cancelled.
            if (viewModel.WebViewSource == null)
            {
                e.Cancel = true;
                return;
            }

            if (e.Url.Equals(viewModel.WebViewSource))
            {
                return;
            }

            // Https pages on this one host stay in the web view; any other URL is cancelled and
            // opened outside the popup.
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
                helpUri.Scheme == Uri.UriSchemeHttps &&
                string.Equals(helpUri.Host, "softwarehelp.vendor.example", StringComparison.OrdinalIgnoreCase))
            {
                //Since the navigation and bindings are just for updating the web view on opening the popup, it's safe to ignore all other URLs in the web view.
                return;
            }

            e.Cancel = true;
            await Launcher.OpenAsync(new Uri(e.Url));
        }
    }
}
