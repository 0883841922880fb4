/*
 * Binds the injected view model, caches it on each binding-context change, and initializes it
 * whenever the page appears.
 */
using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views;

public partial class MachineStatusPage : ContentPage
{
    private MachineStatusPageViewModel? _viewModel;

    public MachineStatusPage(MachineStatusPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as MachineStatusPageViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first.
        await _viewModel!.InitializeAsync();
    }
}
