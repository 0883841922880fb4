/*
 * Shows a page whose view model comes through the constructor, keeps a typed reference to it, and
 * asks it to initialize every time the page appears.
 */
using EmbroideryApp.ViewModels;
using EmbroideryApp.Services;

namespace EmbroideryApp.Views;

public partial class SendDesignPopupPage : ContentPage
{
    private SendDesignPopupPageViewModel _viewModel;
    public SendDesignPopupPage(SendDesignPopupPageViewModel vm)
    {
        InitializeComponent();
        // Setting BindingContext raises OnBindingContextChanged, which fills _viewModel before
        // OnAppearing needs it.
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
        // Runs on each appearance, not only the first.
        _viewModel.Initialize();
    }
}
