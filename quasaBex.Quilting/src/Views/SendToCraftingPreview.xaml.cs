/*
 * Binds the page to its view model, copies the app's ThemeColor resource into it, and keeps its
 * CanvasDimension at 35% of the main display's width. The size is set at construction and again on
 * each LayoutChanged event.
 */
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using CommunityToolkit.Maui.Views;

namespace quasaBex.Quilting.Views;

public partial class SendToCraftingPreview : ContentPage
{
    private readonly SendToCraftingPreviewViewModel ViewModel;

    public SendToCraftingPreview(SendToCraftingPreviewViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = ViewModel = viewModel;

        // Becomes null when there is no current Application or the resource is not a Color.
        ViewModel.ThemeColor = Application.Current?.Resources["ThemeColor"] as Color;

        LayoutChanged += SendToCraftingPreview_LayoutChanged;
        AssignCanvasDimension();
    }

    private void SendToCraftingPreview_LayoutChanged(object sender, EventArgs e)
    {
        AssignCanvasDimension();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        if(ViewModel is not null)
            ViewModel.IsNavigated = false;

    }

    void SendToCraftingPreview_Unloaded(object sender, EventArgs e)
    {
        var res = ViewModel.IsNavigated;
    }

    private void AssignCanvasDimension()
    {
        // Pixel width divided by density gives device-independent units; for example, 1080 / 2.75
        // ≈ 392.7, times 0.35 ≈ 137.5.
        ViewModel.CanvasDimension = (DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density) * 0.35;
    }
}
