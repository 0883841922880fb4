/*
 * MAUI page code-behind that binds its constructor-supplied view model, caches it, and asks it to
 * initialize each time the page appears.
 */
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace EmbroideryApp.Views;

public partial class LicensePage : ContentPage
{
    private LicensePageViewModel _viewModel;

    public LicensePage(LicensePageViewModel vm)
    {
        InitializeComponent();
        // Assigning the context triggers OnBindingContextChanged, which fills _viewModel before
        // OnAppearing uses it.
        this.BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        _viewModel = BindingContext as LicensePageViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _viewModel.Initialize();
    }
}
