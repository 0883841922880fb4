/*
 * Dims the content behind a CustomBottomSheet by fading OverlayView in on appearing and out on
 * disappearing, passes taps to OnOverlayTapped subscribers and, when built with a sheet, turns the
 * back button into dismissing that sheet.
 */
using Microsoft.Maui.Animations;

namespace quasaBex.App.Shared.Views.Controls.BottomSheet;

public partial class BottomSheetOverlay : ContentPage
{
    /// <summary>
    /// Stays null after the parameterless constructor, so back presses then get the default
    /// handling.
    /// </summary>
    private readonly CustomBottomSheet _bottomSheet;

    public BottomSheetOverlay()
    {
        InitializeComponent();
    }

    public event EventHandler<EventArgs> OnOverlayTapped;

    internal BottomSheetOverlay(CustomBottomSheet bottomSheet)
    {
        InitializeComponent();
        _bottomSheet = bottomSheet;
    }

    protected override bool OnBackButtonPressed()
    {
        if (_bottomSheet != null)
        {
            // Runs the dismiss through the dispatcher so the synchronous override can return true
            // at once and consume the back press.
            _ = Dispatcher.Dispatch(async () => await _bottomSheet.DismissAndHideOverlayAsync());
            return true;
        }

        return base.OnBackButtonPressed();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await OverlayView.FadeTo(1, 250, Easing.CubicIn);
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        await OverlayView.FadeTo(0, 50, Easing.CubicOut);
    }

    private void OverlayTapped(object sender, TappedEventArgs e)
    {
        OnOverlayTapped?.Invoke(sender, e);
    }
}
