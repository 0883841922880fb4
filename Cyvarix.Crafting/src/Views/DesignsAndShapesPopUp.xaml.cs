/*
 * Shows a popup page that initializes its view model, taken from the binding context, each time it
 * appears. On Mac Catalyst and Windows it then schedules a one-shot replacement of the shape grid
 * layout with one of the same span and orientation. Each size allocation passes the outer border
 * to a frame sizer and, except on Windows and Android, copies the border's size to the help view.
 */
using Cyvarix.Crafting.Views.Modals;

namespace Cyvarix.Crafting.Views;

public partial class DesignsAndShapesPopUp : ContentPage
{
    private ViewModels.DesignsAndShapesPopUpViewModel _viewModel;
    private FrameBasedDialogSizer _frameSizer = new FrameBasedDialogSizer();

    public DesignsAndShapesPopUp(ViewModels.DesignsAndShapesPopUpViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The as cast leaves _viewModel null when the context is another type, so the
        // InitializeAsync call in OnAppearing would then throw.
        _viewModel = BindingContext as ViewModels.DesignsAndShapesPopUpViewModel;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _viewModel.InitializeAsync();

        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            Action updateUI = null;
            if (shapeCollectionVw.ItemsLayout is GridItemsLayout gridLayout)
            {
                var span = gridLayout.Span;
                var orient = gridLayout.Orientation;

                updateUI = () => shapeCollectionVw.ItemsLayout = new GridItemsLayout(span, orient);
            }

            if (updateUI != null)
            {
                // Returning false stops the timer after one tick, so the grid layout is swapped
                // once, about 10 ms after the view model finishes initializing.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                {
                    MainThread.BeginInvokeOnMainThread(() => updateUI());
                    return false;
                });
            }
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        _frameSizer.OnSizeChangedWidth(outermostBorder, 666);
        _frameSizer.OnSizeChangedWidth(outermostBorder, 666);
        base.OnSizeAllocated(width, height);

        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = outermostBorder.Height;
            helpView.WidthRequest = outermostBorder.Width;
        }
    }
}
