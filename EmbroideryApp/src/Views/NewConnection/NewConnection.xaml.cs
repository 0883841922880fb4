/*
 * Hosts the new-connection page: the injected view model becomes the binding context, a typed copy
 * is cached whenever that context changes, initialization runs on each appearance, and outside
 * Windows and Android the help view is sized to the main grid.
 */
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace EmbroideryApp.Views.NewConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnection : ContentPage
{
    private NewConnectionViewModel _viewModel;

    public NewConnection(NewConnectionViewModel vm)
    {
        InitializeComponent();
        // Assigning here raises OnBindingContextChanged, which fills _viewModel before OnAppearing
        // uses it.
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Becomes null if the context is not a NewConnectionViewModel.
        _viewModel = BindingContext as NewConnectionViewModel;
    }

    protected override void OnAppearing()
    {
        _viewModel.InitializeAsync();
        base.OnAppearing();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Runs on every size allocation, so the help view keeps matching the grid after resizes.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
            helpView.IsVisible = true;
        }
    }
}
