/*
 * Hosts a web view that shows a quick link and lets the user switch links through a bottom sheet
 * on compact viewports or a side sheet otherwise. A query parameter sets the starting address. The
 * view model loads later selections and is told of every URL the web view starts to load.
 * Navigation events count forward page loads, so the back button steps back inside the web view
 * before leaving the page. Completed loads inject scripts that restore body scrolling and capture
 * download links, and two flags tie the handlers together: one marks a link switch in progress,
 * the other marks a back step so it is not counted as a new page.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views.Controls;
using System.Text.Json;

namespace Cyvarix.Crafting.Views;

[QueryProperty(nameof(Url), "url")]
public partial class SewnetQuickLinks : ContentPage
{
    private readonly SewnetQuickLinkViewModel viewModel;
    private readonly INavigationService _navigationservice;
    /// <summary>
    /// Created anew on each compact switch tap and null until the first one, so the selection
    /// handler skips dismissal before then.
    /// </summary>
    private QuickLinkBottomSheet quickLinkBottomSheet;
    /// <summary>
    /// Counts pages loaded forward in the web view; back presses step back inside the web view only
    /// while it is above 1.
    /// </summary>
    private int _navigationHistoryCount = 0;
    /// <summary>
    /// Set by a web-view back step so the next completed navigation does not increment the count.
    /// </summary>
    private bool _isWbeviewNavigatingBack = false;
    /// <summary>
    /// True from a switch tap until a sheet is dismissed; taps while it is set are ignored, and a
    /// selection can reload the web view only while it is set.
    /// </summary>
    private bool isQuickLinkSwitching;
    /// <summary>
    /// Last URL seen by the navigating handler; a request for that same URL again is canceled.
    /// </summary>
    private string previousUrl;
    /// <summary>
    /// Set when that cancel happens so the next completed-navigation callback returns early without
    /// counting or hiding the indicator.
    /// </summary>
    private bool navigationCanceled;

    private string url;
    public string Url 
    {
        get => url; 
        set
        {
            // The query value arrives percent-encoded, so it is unescaped first; an empty result
            // leaves the current source unchanged.
            url = Uri.UnescapeDataString(value);
            if (!string.IsNullOrEmpty(url))
            {
                webView.Source = url;
            }
        }
    }

    
    public WebView WebViewInstance
    {
        get => webView;
    }

    // Constructor with dependency injection
    public SewnetQuickLinks(SewnetQuickLinkViewModel sewnetQuickLinkViewModel, INavigationService navigationService)
    {
        InitializeComponent();
        viewModel = sewnetQuickLinkViewModel;
        _navigationservice = navigationService;
        BindingContext = sewnetQuickLinkViewModel;

        quickLinksView.ItemSelected += async (sender, args) =>
        {
            if (args.CurrentSelection.FirstOrDefault() is QuickLinkModel singlequicklink)
            {
                // The indicator is shown for any selection; completed navigation hides it again.
                indicator.IsVisible = true;
                indicator.IsRunning = true;
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    if (quickLinkBottomSheet != null)
                    {
                        if (isQuickLinkSwitching)
                        {
                            // On iOS the selection was preset to the displayed link when the sheet
                            // opened; choosing that same link skips reloading and hides the
                            // indicator here, since no reload is started to clear it.
                            if (DeviceInfo.Platform == DevicePlatform.iOS && DisplayUtility.ViewportSize == ViewportSize.Compact)
                            {
                                if (viewModel.QuickLinkDisplay == singlequicklink)
                                {
                                    indicator.IsVisible = false;
                                    indicator.IsRunning = false;
                                }
                                else {
                                    viewModel.LoadWebView();
                                }
                            }
                            else
                            {
                                viewModel.LoadWebView();
                            }
                        }

                        // The sheet is dismissed for every selection, including ones that do not
                        // reload.
                        await quickLinkBottomSheet.DismissAsync();
                        isQuickLinkSwitching = false;
                    }
                }
                else
                {
                    // Wider layouts use the side sheet and reload whenever a switch is in
                    // progress, with no same-link check.
                    quickLinkSideSheet.DismissSideSheet();
                    if (isQuickLinkSwitching)
                    {
                        viewModel.LoadWebView();
                    }
                    isQuickLinkSwitching = false;
                }
            }
        };

       

        // When the view model raises NavigatedToBrowser, whichever sheet fits the current viewport
        // is closed.
        sewnetQuickLinkViewModel.NavigatedToBrowser += async (sender, e) =>
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                if (quickLinkBottomSheet != null)
                {
                    await quickLinkBottomSheet.DismissAsync();
                }
            }
            else
            {
                quickLinkSideSheet.DismissSideSheet();
            }
        };

        // This handler injects scripts after each completed load.
        webView.Navigated += WebView_Navigated;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Locks the device to portrait each time the page appears.
        MauiDeviceOrientationService deviceOrientationService = new MauiDeviceOrientationService();
        deviceOrientationService.SetOrientationPortrait();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        quickLinksView.UnsubscribeEvents();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
    }

    private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // Pins the current rendered height as the requested height before the scripts run.
        webView.HeightRequest = webView.Height;
        try
        {
            // Let the page body scroll
            await webView.EvaluateJavaScriptAsync("document.body.style.overflow = 'auto';");

            // Modify JavaScript to handle downloads
            EvaluateJavascriptInAndroid();
        }
        catch (Exception ex)
        {
            // Log any JavaScript injection errors for debugging
            Console.WriteLine($"Error injecting JavaScript: {ex}");
        }
    }

    private async void EvaluateJavascriptInAndroid()
    {
        try
        {
        // Capture-phase listener: for links with a download attribute, stores the link URL and a
        // file name (the attribute, else the last path segment, else a fixed fallback) in
        // localStorage.
        await webView.EvaluateJavaScriptAsync(@"
        document.addEventListener('click', function(event) {
            let element = event.target.closest('a');
            if (element && element.hasAttribute('download')) {
                let fileUrl = element.href;
                let fileName = element.getAttribute('download') || fileUrl.split('/').pop() || 'downloaded_file';

                localStorage.setItem('downloadFileData', JSON.stringify({ fileName: fileName, fileUrl: fileUrl }));
            }
        }, true);
    ");

        // For blob: links the default action is prevented; the blob is fetched and read as a data
        // URL, and the text after the first comma (the Base64 payload) is posted with the file
        // name to BlobDownloadHandler if the page exposes it, and saved in localStorage.
        await webView.EvaluateJavaScriptAsync(@"
        document.addEventListener('click', function(event) {
            let element = event.target.closest('a');
                if (element && element.href.startsWith('blob:')) {
                    event.preventDefault();
                    
                    fetch(element.href)
                        .then(response => response.blob())
                .then(blob => {
                    let reader = new FileReader();
                    reader.readAsDataURL(blob);
                    reader.onloadend = function() {
                        let base64data = reader.result.split(',')[1]; // Extract Base64 data
                        let fileName = element.download || 'downloaded_file';

                        try {
                            if (window.BlobDownloadHandler) {
                                window.BlobDownloadHandler.postMessage(JSON.stringify({ fileName: fileName, fileUrl: base64data }));
                                 localStorage.setItem('downloadFileDataBlob', JSON.stringify({ fileName: fileName, fileUrl: base64data }));
                            } else {
                                console.error('BlobDownloadHandler is not defined');
                            }
                        } catch (error) {
                            console.error('Error posting message:', error);
                        }
                    };
                })
                        .catch(error => console.error('Blob download error:', error));
                }
            }, true);
    ");
        }
        catch (Exception ex)
        {
            // Log any JavaScript injection errors for debugging
            Console.WriteLine($"Error injecting JavaScript: {ex}");
        }
    }

    private async void QuickLink_Switch_Tapped(object sender, TappedEventArgs e)
    {
        // Prevents opening a second sheet while one is already showing.
        if (isQuickLinkSwitching)
        {
            return;
        }
        isQuickLinkSwitching = true;
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            quickLinkBottomSheet = new QuickLinkBottomSheet();
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // On iOS the selection is preset to the displayed link, which the selection
                // handler compares against.
                viewModel.QuickLink = viewModel.QuickLinkDisplay;
            }
            quickLinkBottomSheet.BindingContext = viewModel; // viewModel is your SewnetQuickLinkViewModel instance

            // Dismissal by any means clears the flag, so the next tap can open the sheet again.
            quickLinkBottomSheet.Dismissed += (s, args) =>
            {
                isQuickLinkSwitching = false;
            };
            
            await quickLinkBottomSheet.ShowAsync();
        }
        else
        {
            quickLinkSideSheet.ShowSideSheet();
            quickLinkSideSheet.Dismissed += (s, args) =>
            {
                isQuickLinkSwitching = false;
            };
        }
    }

    private void QuickLink_Back_Tapped(object sender, EventArgs e)
    {
        OnBackButtonPressed();
    }

    protected override bool OnBackButtonPressed()
    {
        // Order matters: an open side sheet closes first, then the web view steps back, and only
        // then does the page navigate away. Every branch returns true, marking the press as
        // handled.
        if (quickLinkSideSheet.IsVisible)
        {
            quickLinkSideSheet.DismissSideSheet();
            return true;
        }
        else if (webView.CanGoBack && _navigationHistoryCount > 1)
        {
            webView.GoBack();
            _navigationHistoryCount--;
            _isWbeviewNavigatingBack = true; // Set flag to true to indicate WebView back navigation
            return true;
        }
        else
        {
             _navigationservice.GoBackAsync();


            return true;
        }
    }

    private void webView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // The flag set by a canceled repeat request makes this callback return early, leaving the
        // count and indicator unchanged.
        if (navigationCanceled)
        {
            // Reset the flag and skip the rest of the code
            navigationCanceled = false;
            return;
        }

        if (!_isWbeviewNavigatingBack)
        {
            _navigationHistoryCount++;
        }
        _isWbeviewNavigatingBack = false; // Reset the flag after navigation
        indicator.IsVisible = false;
        indicator.IsRunning = false;
    }

    private async void webView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        var currentUrl = e.Url;

        // Check for redirect loops
        if (currentUrl == previousUrl)
        {
            e.Cancel = true;
            navigationCanceled = true;
        }

        previousUrl = currentUrl;

        // URLs containing the plans path or starting with the checkout address are blocked in the
        // web view and open the subscription popup route instead.
        if (e.Url.Contains("/products-and-plans/"))
        {
            e.Cancel = true;
           await _navigationservice.NavigateAsync("SubscriptionPopup");
           
        }
        else if(e.Url.StartsWith("https://library.quasabex.com/checkout"))
        {
            e.Cancel = true;
            await _navigationservice.NavigateAsync("SubscriptionPopup");
        }

        // Every request, canceled or not, is passed to the view model so the shown quick link can
        // follow the address.
        viewModel.UpdateQuickLink(e.Url);
    }

}
