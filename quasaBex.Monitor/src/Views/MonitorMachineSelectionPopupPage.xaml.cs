/*
 * Shows a machine selection page bound to an injected view model, and has it initialize whenever
 * the page appears.
 */
using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views;

public partial class MonitorMachineSelectionPopupPage : ContentPage
{
    MonitorMachineSelectionPopupPageViewModel _viewModel;
    public MonitorMachineSelectionPopupPage(MonitorMachineSelectionPopupPageViewModel vm)
    {
        InitializeComponent();
        // Assigning BindingContext runs OnBindingContextChanged, which stores the view model in
        // _viewModel before OnAppearing needs it.
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as MonitorMachineSelectionPopupPageViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.InitializeAsync();
    }
}
