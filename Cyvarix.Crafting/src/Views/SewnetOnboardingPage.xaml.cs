/*
 * Drives an onboarding carousel whose indicator items are styled by position: each position change
 * marks the current item, earlier items as visited and later ones as unvisited. The page locks
 * portrait orientation while shown and resets it on leave. It re-scrolls the carousel when display
 * info changes and toggles grid visibility on resize for iOS and Mac Catalyst.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.SewingAssistant.Services;
using DateTime = System.DateTime;

namespace Cyvarix.Crafting.Views;

public partial class SewnetOnboardingPage : ContentPage
{
    /// <summary>
    /// Filled once in the constructor and indexed by indicator position, so it needs one Grid per
    /// indicator item in visual-tree order.
    /// </summary>
    private List<Grid> indicatorGrids;


    public SewnetOnboardingPage(SewnetOnboardingViewModel sewnetOnboardingViewModel)
    {
        InitializeComponent();
        BindingContext = sewnetOnboardingViewModel;
        indicatorGrids = IndicatorView.GetVisualTreeDescendants()
                                .OfType<Grid>()
                                .ToList();
        setIndicatorStates();

        DeviceDisplay.MainDisplayInfoChanged += (_, _) =>
        {
            // Scrolls back to the view model's Position so the current item stays visible after
            // the display changes.
            onboardingCarousal.ScrollTo(sewnetOnboardingViewModel.Position, position: ScrollToPosition.MakeVisible, animate: true);
        };

        SizeChanged += async (_, _) =>
        {
            // The image in the carousel will not adjust to it's size on iOS 17
            if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                onboardingGrid.IsVisible = false;
                onboardingGrid.IsVisible = true;
            }
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        UtilityHelper.SetStatusBarColor(this, Colors.White, Color.FromArgb("#353535"));
        // Paired with ResetOrientation in OnDisappearing, so the portrait lock lasts only while
        // this page is shown.
        new MauiDeviceOrientationService().SetOrientationPortrait();
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        new MauiDeviceOrientationService().ResetOrientation();
    }

    void onboardingCarousal_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        setIndicatorStates();
    }

    void setIndicatorStates()
    {
        // Example: at Position 2 of Count 5, item 2 becomes Current, items 0–1 Visited, and items
        // 4 and 3 Unvisited.
        VisualStateManager.GoToState(indicatorGrids[IndicatorView.Position], "Current");

        for (int i = 0; i < IndicatorView.Position; i++)
        {
            VisualStateManager.GoToState(indicatorGrids[i], "Visited");
        }

        for (int i = IndicatorView.Count - 1; i > IndicatorView.Position; i--)
        {
            VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
        }
    }
}
