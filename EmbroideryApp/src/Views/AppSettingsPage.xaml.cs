/*
 * Settings page that makes its injected view model the binding context, forwards the unit
 * control's millimeter and inch taps to it, and signals it whenever the page appears.
 */
using EmbroideryApp.Toolkit;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views;

public partial class AppSettingsPage : ContentPage
{
	AppSettingsPageViewModel _viewModel;
    public AppSettingsPage(AppSettingsPageViewModel vm)
    {
        InitializeComponent();   

        BindingContext = vm;
        _viewModel = vm;
        // This must follow InitializeComponent, which creates the Embroidery_Unit control from
        // XAML.
        InitializeEventHandlers();
    }


    [Obsolete]
    private void InitializeEventHandlers()
    {
        Embroidery_Unit.MillimeterTapped += (sender, args) => _viewModel.TriggerMillimeterTappedEvent();
        Embroidery_Unit.InchesTapped += (sender, args) => _viewModel.TriggerInchesTappedEvent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This runs on every appearance, not only after construction.
        _viewModel.TriggerAppSettingsViewEvent();
    }
}
