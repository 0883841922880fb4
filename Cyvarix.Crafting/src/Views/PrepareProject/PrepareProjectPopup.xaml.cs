/*
 * Binds the popup to its view model, caches it whenever the binding context changes, runs its
 * initialization when the popup appears, and on some platforms sizes the help view to the main
 * frame.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectPopup
{
    private PrepareProjectViewModel _viewModel;

    public PrepareProjectPopup(PrepareProjectViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Setting BindingContext in the constructor triggers this, so the field is filled before
        // OnAppearing uses it.
        _viewModel = BindingContext as PrepareProjectViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.Initialize();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Each size allocation copies the frame's current size, so the help view tracks it after
        // resizes.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
    }
}
