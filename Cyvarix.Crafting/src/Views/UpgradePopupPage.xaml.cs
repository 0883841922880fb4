/*
 * Shows a page bound to an upgrade view model, keeps a typed reference to it, and has it
 * initialize whenever the page appears.
 */
using Cyvarix.Crafting.ViewModels;
using Mopups.Pages;

namespace Cyvarix.Crafting.Views;

public partial class UpgradePopupPage : ContentPage
{
    private UpgradePopupPageViewModel _viewModel;
    public UpgradePopupPage(UpgradePopupPageViewModel vm)
    {
        InitializeComponent();

        // Setting BindingContext triggers OnBindingContextChanged, which fills _viewModel before
        // OnAppearing uses it.
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as UpgradePopupPageViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Runs on every appearance, not only the first.
        await _viewModel!.InitializeAsync();
    }
}
