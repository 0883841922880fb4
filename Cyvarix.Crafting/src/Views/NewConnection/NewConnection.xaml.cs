/*
 * Code-behind for a MAUI page that receives its view model through the constructor and caches it
 * whenever the binding context changes. It starts the view model's initialization each time the
 * page appears, and on platforms other than WinUI and Android it sizes a help view to the main
 * grid after layout.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnection : ContentPage
{
    private NewConnectionViewModel? _viewModel;

    public NewConnection(NewConnectionViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // OnAppearing relies on this being non-null, so the binding context must remain a
        // NewConnectionViewModel.
        _viewModel = BindingContext as NewConnectionViewModel;
    }

    protected override void OnAppearing()
    {
        // The result is not awaited, so base.OnAppearing runs without waiting for initialization
        // to finish.
        _viewModel!.InitializeAsync();

        base.OnAppearing();
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // This runs on every size allocation, so the help view keeps matching the grid when the
        // page resizes.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
            helpView.IsVisible = true;
        }
    }
}
