/*
 * Shows a page whose injected view model is cached whenever the binding context changes and
 * initialized again each time the page appears.
 */
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;

namespace Cyvarix.Crafting.Views;

public partial class SendDesignPopupPage : ContentPage
{
    private SendDesignPopupPageViewModel _viewModel;

    public SendDesignPopupPage(SendDesignPopupPageViewModel vm)
	{
		InitializeComponent();
		// Assigning the binding context triggers OnBindingContextChanged, which caches the view
		// model that OnAppearing needs.
		BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as SendDesignPopupPageViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.Initialize();
    }
}
