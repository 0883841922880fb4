/*
 * Settings page that takes its view model from the constructor and keeps a typed copy whenever the
 * binding context changes; each time the page appears, it awaits the view model's initialization
 * and then raises its settings-view event.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class UserSettingsPage : ContentPage
{
    private UserSettingsPageViewModel _viewModel;

    public UserSettingsPage(UserSettingsPageViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        _viewModel = BindingContext as UserSettingsPageViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Awaiting here means the event below is raised only after InitializeAsync completes.
        await _viewModel.InitializeAsync();

        _viewModel.TriggerUserSettingsViewEvent();
    }
}
