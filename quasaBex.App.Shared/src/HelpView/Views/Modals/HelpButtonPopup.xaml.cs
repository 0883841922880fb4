using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Mopups.PreBaked.Interfaces;
using Mopups.Pages;
using quasaBex.App.Shared.HelpView.ViewModels;

namespace quasaBex.App.Shared.HelpView.Views.Modals;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HelpButtonPopup : PopupPage,
    IGenericViewModel<HelpButtonPopupViewModel>
{
    double? _initialMainFrameWidthRequest;

    public HelpButtonPopup()
    {
        InitializeComponent();
    }

    public HelpButtonPopupViewModel ViewModel
    {
        get => base.BindingContext as HelpButtonPopupViewModel;
        set => base.BindingContext = value;
    }

    void IGenericViewModel<HelpButtonPopupViewModel>.SetViewModel(HelpButtonPopupViewModel viewModel) => ViewModel = viewModel;
    HelpButtonPopupViewModel IGenericViewModel<HelpButtonPopupViewModel>.GetViewModel() => ViewModel;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Captured once on the first layout, so the XAML width of 500 stays the upper bound even
        // after WidthRequest is shrunk below.
        _initialMainFrameWidthRequest ??= mainFrame.WidthRequest;

        if (height > 0)
        {
            // 160 is the height of the button at the bottom plus the debugging text (that's why i used 160...)
            double mainFrameHeight = height - 160;
            mainFrame.HeightRequest = mainFrameHeight;
        }

        if (width > 0)
        {
            double mainFramePaddingWidthRequest = 80;
            double mainFrameWidth = width - mainFramePaddingWidthRequest;
            double frameMinimumWidthRequest = 200;
            // A 250 wide window gives 170, raised to 200, so the frame may overflow very narrow
            // windows.
            if (mainFrameWidth < frameMinimumWidthRequest)
            {
                mainFrameWidth = frameMinimumWidthRequest;
            }
            // A null initial width compares false here, so no cap applies; otherwise a 1000 wide
            // window gives 920, capped back to 500.
            if (mainFrameWidth > _initialMainFrameWidthRequest)
            {
                // i want the dialog width to be its original width when there is enough space...
                mainFrameWidth = _initialMainFrameWidthRequest.Value;
            }
            // Only touches the sizes when the width changes, so repeated layouts with the same
            // width do no work.
            if (mainFrame.WidthRequest != mainFrameWidth)
            {
                mainFrame.WidthRequest = mainFrameWidth;
                double margin = webLinkSource.Margin.Left;
                // A negative margin falls back to 32; with the default 32,32 margins a 500 frame
                // gives a 436 wide WebView.
                double webViewPadding = margin < 0 ? 32 : margin;
                double webViewPaddingRight = webLinkSource.Margin.Right < 0 ? 32 : webLinkSource.Margin.Right;
                double webViewWidth = mainFrameWidth - (webViewPadding + webViewPaddingRight);
                webLinkSource.WidthRequest = webViewWidth;
            }       
        }
    }

    private async void webLinkSource_Navigating(object sender, WebNavigatingEventArgs e)
    {
        #region Debugging
        // This section is only intended for debugging purposes. The user will have the option to place a new line after the debug ID before the URL. This will allow the user to easily copy the URL by dragging on the following line.
        if (ViewModel?.ShowDebugHelpUrl ?? false)
        {
            ViewModel.IsDebugTextVisible = false;
            // when text is new line seperated >> partially CUT TEXT FOR COPYING BY USER
            string urlText = e.Url;
            var urlSplitArray = urlText?.Split(new string[] { "?id=" }, StringSplitOptions.None);
            if (urlSplitArray != null && urlSplitArray.Length == 2)
            {
                // Puts the part after "?id=" on its own line above the full address; any other
                // count of "?id=" leaves the address as it is.
                urlText = urlSplitArray[1] + Environment.NewLine + urlText;
            }
            ViewModel.DebugText = urlText;
        }
        #endregion
        // Casts to the HelpButtonPopupViewModel that ViewModel sets, so navigation is let
        // through unchecked unless the context is of that type.
        var bindingContext = base.BindingContext as HelpButtonPopupViewModel;

        if (bindingContext == null)
            return;

        if (bindingContext.WebViewSource is null)
        {
            // for test and debugging purposes
            e.Cancel = true;
            return;
        }

        if (e.Url.Equals(bindingContext.WebViewSource))
            return;

        // Any https address on the help site stays inside the popup; everything else is
        // cancelled and handed to the system browser.
        if (Uri.TryCreate(e.Url, UriKind.Absolute, out var helpUri) &&
            helpUri.Scheme == Uri.UriSchemeHttps &&
            string.Equals(helpUri.Host, "softwarehelp.example", StringComparison.OrdinalIgnoreCase))
            return;

        e.Cancel = true;
        await Launcher.OpenAsync(new Uri(e.Url));
    }

}
