/*
 * Shows quick-link web pages in a web view and lets the user switch links through a bottom sheet
 * on compact viewports or a side sheet otherwise. The Url query property and the view model's
 * LoadWebView set what the web view shows. A tap on the switch control sets isQuickLinkSwitching,
 * and the selection handler reloads and closes the sheet only while that flag is set. The
 * navigation handlers count web history so Back first steps back inside the page before leaving
 * it, and they send subscription or checkout URLs to a popup instead of loading them.
 */
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views.Controls;
using System;
using System.Linq;
using The49.Maui.BottomSheet;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using static SkiaSharp.SKRunTimeEffect;
using System.Text.Json;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Entities.Dtos;
using quasaBex.App.Shared.Entities.Commands;

namespace EmbroideryApp.Views;

[QueryProperty(nameof(Url), "url")]
public partial class SewnetQuickLinks : ContentPage
{
    private readonly SewnetQuickLinkViewModel viewModel;
    private readonly quasaBex.App.Shared.Services.INavigationService _navigationservice;
    private QuickLinkBottomSheet quickLinkBottomSheet;
    /// <summary>
    /// Counts forward loads in the web view; back handling steps back inside the web view only
    /// while this is above 1.
    /// </summary>
    private int _navigationHistoryCount = 0;
    /// <summary>
    /// Set when GoBack is issued so the Navigated event that follows does not count the back step
    /// as a new load.
    /// </summary>
    private bool _isWbeviewNavigatingBack = false;
    private string url;

    public string Url { get => this.url ;
        set
        {
            var originalUrl = Uri.UnescapeDataString(value);
            this.url = originalUrl;

            // An empty or null value is kept in the field but leaves the current web view source
            // unchanged.
            if (!string.IsNullOrEmpty(this.url))
            {
                this.webView.Source = this.url;
            }
        }
    }

    public WebView WebViewInstance => webView;

    public SewnetQuickLinks(SewnetQuickLinkViewModel sewnetQuickLinkViewModel, quasaBex.App.Shared.Services.INavigationService navigationService)
    {
        InitializeComponent();

        viewModel = sewnetQuickLinkViewModel;
        this._navigationservice = navigationService;
        this.BindingContext = sewnetQuickLinkViewModel;
        // Handles a pick from the quick-link list; the busy indicator is shown first and is
        // cleared by a later navigation or in the no-reload branch below.
        this.quickLinksView.ItemSelected += async (sender, args) =>
        {
            var selectedItem = args.CurrentSelection.FirstOrDefault();
            if (selectedItem is QuickLinkModel content)
            {
                this.indicator.IsVisible = true;
                this.indicator.IsRunning = true;

                if (DisplayUtility.ViewportSize == quasaBex.App.Shared.Utility.ViewportSize.Compact)
                {
                    if (quickLinkBottomSheet != null)
                    {
                        // A reload happens only when the sheet was opened by the switch tap, not
                        // on other selection changes.
                        if (isQuickLinkSwitching)
                        {
                            if (DeviceInfo.Platform == DevicePlatform.iOS && DisplayUtility.ViewportSize == quasaBex.App.Shared.Utility.ViewportSize.Compact) //For Mobile AND Tablet
                            {
                                // On iOS the sheet is preselected with the displayed link, so the
                                // reload is skipped when that same item is picked again; this is a
                                // reference comparison.
                                if ((object)viewModel.QuickLinkDisplay != content)
                                {
                                    viewModel.LoadWebView();
                                }
                                else
                                {
                                    // No navigation will follow, so the indicator is turned off
                                    // here instead of in the Navigated handler.
                                    this.indicator.IsVisible = false;
                                    this.indicator.IsRunning = false;
                                }
                            }
                            else
                            {
                                viewModel.LoadWebView();
                            }
                        }

                        await quickLinkBottomSheet.DismissAsync();
                        // Reset after the await, so a selection made while the sheet is closing
                        // still sees the switch as active.
                        isQuickLinkSwitching = false;
                    }
                }
                else
                {
                    quickLinkSideSheet.DismissSideSheet();
                    if (isQuickLinkSwitching)
                    {
                        viewModel.LoadWebView();
                    }

                    isQuickLinkSwitching = false;
                }
            }
        };
        // When the view model opens a link in the external browser, whichever sheet matches the
        // current viewport is closed.
        sewnetQuickLinkViewModel.NavigatedToBrowser += async (sender, e) =>
        {
            if (DisplayUtility.ViewportSize == quasaBex.App.Shared.Utility.ViewportSize.Compact)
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
        webView.Navigated += WebView_Navigated;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        quasaBex.SewingAssistant.Services.MauiDeviceOrientationService dService = new quasaBex.SewingAssistant.Services.MauiDeviceOrientationService();
        // The page is held in portrait each time it appears.
        dService.SetOrientationPortrait();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Detaches the list's event handlers when the page goes away.
        this.quickLinksView.UnsubscribeEvents();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
    }

    private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // Force iOS HTML to behave like it's taking Full Height
        this.webView.HeightRequest = this.webView.Height;

        // Inject JavaScript to modify the webpage after loading
        try
        {
            // Lets the loaded document scroll.
            await webView.EvaluateJavaScriptAsync("document.body.style.overflow = 'auto';");

            // Runs on every platform despite its name; as an async void call it is not awaited, so
            // it catches its own errors.
            EvaluateJavascriptInAndroid();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error injecting JavaScript: {ex}");
        }
    }

    private async void EvaluateJavascriptInAndroid()
    {
        // The first script stores the target of clicked anchors that carry a download attribute in
        // localStorage, falling back to the last URL segment for the name. The second cancels
        // clicks on blob: links, reads the blob as a data URL, keeps only the base64 part after
        // the comma, and posts it to a BlobDownloadHandler bridge, if the page exposes one, as
        // well as storing it. Both listen in the capture phase.
        try
        {
        // Normal file downloads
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

        // Blob downloads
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
            Console.WriteLine($"Error injecting JavaScript: {ex}");
        }
    }


    /// <summary>
    /// Guards against opening a second sheet; cleared when the sheet is dismissed or a link is
    /// chosen.
    /// </summary>
    private bool isQuickLinkSwitching;
    private async void QuickLink_Switch_Tapped(object sender, TappedEventArgs e)
    {

        if (isQuickLinkSwitching == true)
        {
            return;
        }

        isQuickLinkSwitching = true;

        if ( DisplayUtility.ViewportSize == quasaBex.App.Shared.Utility.ViewportSize.Compact)
        {
            // A new bottom sheet is built on each switch tap, and its Dismissed handler clears the
            // guard flag.
            quickLinkBottomSheet = new();

            if (DeviceInfo.Platform == DevicePlatform.iOS) //For Mobile AND Tablet
            {
                // Preselects the link now on screen so the iOS selection handler can tell whether
                // a different one was picked.
                viewModel.QuickLink = viewModel.QuickLinkDisplay;
            }

            this.quickLinkBottomSheet.BindingContext = viewModel;
            this.quickLinkBottomSheet.Dismissed += (a, b) =>
            {
                isQuickLinkSwitching = false;
            };
            await quickLinkBottomSheet.ShowAsync();
        }
        else
        {
            quickLinkSideSheet.ShowSideSheet();
            // A handler is added to the side sheet on every switch tap.
            quickLinkSideSheet.Dismissed += (c, d) =>
            {
                isQuickLinkSwitching = false;
            };

        }
           
    }
    /// <summary>
    /// The on-screen back control follows the same path as the hardware back button.
    /// </summary>
    private void QuickLink_Back_Tapped(object sender, EventArgs e) => this.OnBackButtonPressed();

    /// <summary>
    /// Checked in order: an open side sheet is closed, then web history is used, then the page
    /// navigates back; true is returned in each case, so the default back action never runs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if(quickLinkSideSheet.IsVisible)
        {
            quickLinkSideSheet.DismissSideSheet();
            return true;
        }
        // The first load counts as 1, so after a start page and one followed link (count 2) Back
        // returns inside the web view, while at 1 it leaves the page.
        if (webView.CanGoBack && _navigationHistoryCount > 1)
        {
            webView.GoBack();
            _navigationHistoryCount--;
            _isWbeviewNavigatingBack = true;
            return true;
        }
        _navigationservice.GoBackAsync();
        return true;
    }
    /// <summary>
    /// Set by the Navigating handler when it cancels a repeated URL, so the matching Navigated
    /// event is ignored.
    /// </summary>
    bool navigationCanceled = false;
    //Used to calculate if we can still go back 
    private void webView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // A cancelled navigation does not change the history count or the indicator.
        if (navigationCanceled)
        {
            navigationCanceled = false;  // Reset the flag
            return;
        }

        if(!_isWbeviewNavigatingBack)
        {
            _navigationHistoryCount++;
        }
        _isWbeviewNavigatingBack = false;

        this.indicator.IsVisible = false;
        this.indicator.IsRunning = false;
    }
    string previousUrl;
    private async void webView_Navigating(object sender,WebNavigatingEventArgs e)
    {
        var backingUrl = e.Url;
        // A request for the same URL as the last one is cancelled, so repeated requests for one
        // URL are not loaded again.
        if (e.Url == previousUrl)
        {
            e.Cancel = true; // Consistently cancel the navigation
            navigationCanceled = true; // Set the flag

        }
        previousUrl = e.Url;

        // Subscription and checkout pages are not loaded; the subscription popup opens instead.
        if (backingUrl.Contains("/products-and-plans/"))
        {
            e.Cancel = true;
            await _navigationservice.NavigateAsync("SubscriptionPopup");
        }
        else if (backingUrl.StartsWith("https://library.shop.example/checkout"))
        {
            e.Cancel = true;
            await _navigationservice.NavigateAsync("SubscriptionPopup");
        }
        var temporaryParsingURI = e.Url;

        // Runs for every navigating event, including cancelled ones, so the view model's current
        // link follows each requested URL.
        viewModel.UpdateQuickLink(temporaryParsingURI);
    }
}
