/*
 * Shows a help popup whose view model, kept in BindingContext, supplies the web page to display.
 * Each size allocation resizes the frame to the window and derives the web view width from the
 * frame width minus its margins. Each web navigation may first show debug text when the view model
 * asks for it. The navigation is then allowed, cancelled, or handed to the system browser
 * depending on the URL.
 */
using EmbroideryApp.ViewModels.Modals;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace EmbroideryApp.Views.Modals;

public partial class HelpButtonPopup : Mopups.Pages.PopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<HelpButtonPopupViewModel>
{
    public HelpButtonPopup()
    {
        InitializeComponent();
    }

    public HelpButtonPopupViewModel? ViewModel
    {
        get => BindingContext as HelpButtonPopupViewModel;
        set => BindingContext = value;
    }

    void Mopups.PreBaked.Interfaces.IGenericViewModel<HelpButtonPopupViewModel>.SetViewModel(HelpButtonPopupViewModel viewModel) =>
        ViewModel = viewModel;

    HelpButtonPopupViewModel Mopups.PreBaked.Interfaces.IGenericViewModel<HelpButtonPopupViewModel>.GetViewModel() =>
        ViewModel!;

    /// <summary>
    /// Captured on the first size allocation, this is the upper bound for later widths, so the
    /// frame never grows past its XAML width.
    /// </summary>
    private double? _initialMainFrameWidthRequest = null;
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (!_initialMainFrameWidthRequest.HasValue)
        {
            _initialMainFrameWidthRequest = this.mainFrame.WidthRequest;
        }
        if (height > 0)
        {
            // For example, a height of 900 gives a frame height of 740.
            var newHeight = height - 160;
            this.mainFrame.HeightRequest = newHeight;
        }
        if (width > 0)
        {
            var paddings = 80;
            var minWidth = 200;
            var newWidth = width - paddings;
            // Width is clamped between 200 and the initial request. For example, with an initial
            // request of 600, width 400 gives 320 and width 250 gives 200.
            if (newWidth < minWidth)
            {
                newWidth = minWidth;
            }
            if (newWidth > _initialMainFrameWidthRequest!.Value)
            {
                newWidth = _initialMainFrameWidthRequest!.Value;
            }
            if (this.mainFrame.WidthRequest != newWidth)
            {
                this.mainFrame.WidthRequest = newWidth;

                var webViewLeftMargin = (double)webLinkSource.Margin.Left;
                var webViewRightMargin = (double)webLinkSource.Margin.Right;
                webViewLeftMargin = webViewLeftMargin < 0 ? 32 : webViewLeftMargin; // default if invalid
                webViewRightMargin = webViewRightMargin < 0 ? 32 : webViewRightMargin; // default if invalid
                this.webLinkSource.WidthRequest = newWidth - (webViewLeftMargin + webViewRightMargin);
            }
        }
    }

    private async void webLinkSource_Navigating(System.Object sender, Microsoft.Maui.Controls.WebNavigatingEventArgs e)
    {
        var vm = ViewModel;
        if (vm?.ShowDebugHelpUrl ?? false)
        {
            vm.IsDebugTextVisible = true;
            var debugText = e.Url;
            // When the URL contains exactly one "?id=", the part after it is shown on its own line
            // above the full URL.
            var r = e.Url?.Split(new string[] { "?id=" }, StringSplitOptions.None);
            if (r != null && r.Length == 2)
            {
                debugText = $"{r[1]}{System.Environment.NewLine}{debugText}";
            }
            vm.DebugText = debugText;
        }

        if (BindingContext is HelpButtonPopupViewModel vm2)
        {
            // With no source set, every navigation is cancelled.
            if (vm2.WebViewSource == null)
            {
                e.Cancel = true;
                return;
            }
            if (e.Url.Equals(vm2.WebViewSource))
            {
                // Do Nothing
            }
            else
            {
                // Cancel this navigation and open Default Browser Window
                if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
                    helpUri.Scheme == Uri.UriSchemeHttps &&
                    string.Equals(helpUri.Host, "softwarehelp.example", StringComparison.OrdinalIgnoreCase))
                {

                }
                else
                {
                    e.Cancel = true;
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
            }

        }
    }
}
