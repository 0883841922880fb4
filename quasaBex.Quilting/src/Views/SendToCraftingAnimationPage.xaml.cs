/*
 * Slides a quilting panel and a crafting panel sideways over a wide background, then asks the view
 * model to navigate and flips its direction flag. Widths are in device-independent units: the
 * constructor sets one from display metrics, and OnSizeAllocated replaces it and starts a run
 * unless one is in progress. OnAppearing starts the reverse run once the forward one is done, and
 * _isAnimating keeps runs from overlapping.
 */
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels;

namespace quasaBex.Quilting.Views;

public partial class SendToCraftingAnimationPage : ContentPage
{
    private bool _isAnimating;
    private double _width;

    private readonly SendToCraftingAnimationPageViewModel ViewModel;

    public SendToCraftingAnimationPage(SendToCraftingAnimationPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = ViewModel = viewModel;
        // Pixel width over density gives units, e.g. 1080 px / 3 = 360.
        _width = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        SetViewBasedOnAvailableWidth();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (ViewModel.IsForwardAnimationComplete)
        {
            TransitionFlowLabel.Text = AppResources.returning_to_quilting;
            StartAnimations();
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (!_isAnimating)
        {
            _width = width;
            SetViewBasedOnAvailableWidth();
            StartAnimations();
        }
    }

    private void SetViewBasedOnAvailableWidth()
    {
        // Three widths wide so it can move between +width and -width, e.g. from 360 to -360, and
        // still cover the screen.
        BackgroundContentView.WidthRequest = _width * 3;
        CraftingInnerGrid.TranslationX = _width;
        BackgroundContentView.TranslationX = _width;
    }

    private async void StartAnimations()
    {
        if (_isAnimating)
        {
            return;
        }

        _isAnimating = true;

        var quiltingGridTranslateX = -_width;
        var craftingGridTranslateX = 0d;
        var backgroundTranslateX = -_width;

        // The return run sends crafting back to the right and quilting back to zero.
        if (ViewModel.IsForwardAnimationComplete)
        {
            quiltingGridTranslateX = 0d;
            craftingGridTranslateX = _width;
            backgroundTranslateX = _width;
        }

        await Task.Delay(1000);
        var quiltingGridAnimationTask = QuiltingInnerGrid.TranslateTo(quiltingGridTranslateX, 0, 2000, Easing.SinOut);
        var craftingGridAnimationTask = CraftingInnerGrid.TranslateTo(craftingGridTranslateX, 0, 2000, Easing.SinOut);
        var backgroundAnimationTask = BackgroundContentView.TranslateTo(backgroundTranslateX, 0, 2000, Easing.SinInOut);
        await Task.WhenAll(quiltingGridAnimationTask, craftingGridAnimationTask, backgroundAnimationTask);

        ViewModel.PerformNavigation();
        // Flipped after navigation so the next run goes the other way.
        ViewModel.IsForwardAnimationComplete = !ViewModel.IsForwardAnimationComplete;
        // Cleared only at the end, so size changes during a run leave the width and layout alone.
        _isAnimating = false;
    }
}
