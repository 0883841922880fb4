/*
 * Hosts the sewing assistant screen, bound to its view model. Taps on the fabric and technique
 * selectors are passed on as events raised on the UI thread. Tapping a video opens a full-screen
 * media page when online. On first use in a compact viewport, a coach mark is shown below the
 * utilities title. A tablet offline panel replaces the video thumbnail and play button whenever
 * the device lacks internet access; this is checked once when the grid loads and again on every
 * connectivity change.
 */
using FFImageLoading.Maui;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using CommunityToolkit.Maui.Views;
using quasaBex.SewingAssistant.ViewModels;
using Microsoft.Maui.ApplicationModel;
using System.Text.Json;
using The49.Maui.BottomSheet;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;
using quasaBex.SewingAssistant.Views.ContentViews;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingAssistantView : ContentView
{
    private SewingAssistantViewModel viewModel;
    private SelectorBottomSheet fabricSelectionBottomSheet;
    private SelectorBottomSheet techniqueSelectionBottomSheet;
    private readonly IWalkthroughPreference _walkthroughPreference;
    public event EventHandler<EventArgs> FabricSwitchTapped;
    public event EventHandler<EventArgs> TechniqueSwitchTapped;
    public event EventHandler<EventArgs> SewingCoachMarkChanged;
    public event EventHandler<EventArgs> SewingCoachMarkDismissed;
    public SewingAssistantView(SewingAssistantViewModel sewingAssistantViewModel, IWalkthroughPreference walkthrough)
	{
        InitializeComponent();
        viewModel = sewingAssistantViewModel;
        BindingContext = sewingAssistantViewModel;
        _walkthroughPreference = walkthrough;
        // This subscribes to a static event, so the offline panel keeps tracking network changes
        // as long as this view exists; the handler reads Connectivity.Current rather than the
        // event args.
        Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    private void FabricSelection_Tapped(object sender, TappedEventArgs e)
    {
        // BeginInvokeOnMainThread queues subscribers on the UI thread instead of running them
        // inside the gesture callback.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            FabricSwitchTapped?.Invoke(this, EventArgs.Empty);
        });
    }

    private void TechniqueSelection_Tapped(object sender, TappedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            TechniqueSwitchTapped?.Invoke(this, EventArgs.Empty);
        });
    }
    private void mediaElement_Loaded(object sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Only a visible player starts on load; a hidden one is left unplayed.
            if (sender is MediaElement mediaElement && mediaElement.IsVisible is true)
            {
                mediaElement.Play();
            }
        });
    }
    public bool IsTechniqueSelectionLoaded()
    {
        // Reports false when the sheet was never created, so callers can check before dismissing.
        return techniqueSelectionBottomSheet is not null && techniqueSelectionBottomSheet.IsLoaded;
    }

    public void TechniqueSelectionDismiss()
    {
        // The dismissal is not awaited and does nothing when the sheet is null.
        techniqueSelectionBottomSheet?.DismissAsync(true);
    }

    public bool IsFabricSelectionLoaded()
    {
        return fabricSelectionBottomSheet is not null && fabricSelectionBottomSheet.IsLoaded;
    }

    public void FabricSelectionDismiss()
    {
        fabricSelectionBottomSheet?.DismissAsync(true);
    }

    public async Task UpdateWebviewHeight()
    {
        await FAQDetailsPage.WebViewHelper.UpdateHeightDynamically(webview);
    }
        private async void webView_Loaded(object sender, EventArgs e)
        {
        await FAQDetailsPage.WebViewHelper.UpdateHeightDynamically(sender);
    }
    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        var grid = sender as Grid;

        var currentNetworkAccess = Connectivity.Current.NetworkAccess;
        // Navigation needs all four: a Grid sender, internet access, a MediaElement as the grid's
        // first child, and a string URI as the tap parameter; otherwise the tap is ignored.
        if (grid is not null && currentNetworkAccess == NetworkAccess.Internet && grid.Children[0] is MediaElement mediaElement && e.Parameter is string sourceUri)
            await Shell.Current.Navigation.PushAsync(new MediaView(sourceUri, true, true, true));
    }

    public void ScrollToTop()
    {
        // The scroll is fired without awaiting. On WinUI the web view is shown again 50 ms later,
        // undoing ResetHowToWebView.
        sewingAssistantScroll.ScrollToAsync(0, 0, false);

        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Delay(50);
                webview.IsVisible = true;
            });
        }
    }

    public void ResetHowToWebView()
    {
        webview.IsVisible = false;
    }
    
    private async void button_Clicked(object sender, EventArgs e)
    {
        var currentNetworkAccess = Connectivity.Current.NetworkAccess;
        string sourceUri = (sender as Button).CommandParameter as string;
        // When offline on a non-compact viewport, the play button and thumbnail are swapped for
        // the offline panel; when offline on a compact viewport, nothing happens here.
        if (sender is not null && currentNetworkAccess == NetworkAccess.Internet && sourceUri is not null)
            await Shell.Current.Navigation.PushAsync(new MediaView(sourceUri, true, true, true));
        else if (currentNetworkAccess != NetworkAccess.Internet && DisplayUtility.ViewportSize is not ViewportSize.Compact)
        {
            NoInternetConnectionTablet.IsVisible = true;
            button.IsVisible = false;
            thumbnailTablet.IsVisible = false;
        }
    }

    private void SettingsCollection_SizeChanged(object sender, EventArgs e)
    {
        // show the coachmark for first use
        if (!_walkthroughPreference.SewingSettingsWalkthrough && DisplayUtility.ViewportSize is ViewportSize.Compact)
        {
            coachmark.CoachMarkIndex = 0;
            // The target Y is the stack's top plus the utilities title's bottom plus a 7-unit gap,
            // e.g. 100 + 240 + 7 = 347.
            _ = coachmark.FadeAndTranslate(0,
                verticalStack.Bounds.Y + utilitiesTitle.Bounds.Bottom + 7,
                true);
        }
    }

    private void coachmark_Dismissed(object sender, EventArgs e)
    {
        SewingCoachMarkDismissed?.Invoke(this, new EventArgs());
    }
    private void Grid_Loaded(object sender, EventArgs e)
    {
        // Sets the initial state of the offline panel; the connectivity handler below applies the
        // same toggle on later changes.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            NoInternetConnectionTablet.IsVisible = true;
            thumbnailTablet.IsVisible = false;
            button.IsVisible = false;
        }
        else
        {
            NoInternetConnectionTablet.IsVisible = false;
            thumbnailTablet.IsVisible = true;
            button.IsVisible = true;
        }
    }
    public void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        // The offline panel is shown when access is anything other than full internet, including
        // limited or local-only access.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            NoInternetConnectionTablet.IsVisible = true;
            thumbnailTablet.IsVisible = false;
            button.IsVisible = false;
        }
        else
        {
            NoInternetConnectionTablet.IsVisible = false;
            thumbnailTablet.IsVisible = true;
            button.IsVisible = true;
        }
    }
}
