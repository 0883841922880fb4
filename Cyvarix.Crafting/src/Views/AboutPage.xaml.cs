using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Mopups.Pages;
using Mopups.Services;
using static System.Net.WebRequestMethods;
using Cyvarix.Crafting.ViewModels.Modals;
using Plugin.Maui.AppRating;
using Color = Microsoft.Maui.Graphics.Color;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// A page showing information about the app.
/// </summary>
public partial class AboutPage : Microsoft.Maui.Controls.ContentPage
{
	private AboutPageViewModel _viewModel;
	
	/// <summary>
	/// Create a new instance of this page.
	/// </summary>
	/// <param name="vm">The view model to be used.</param>
	public AboutPage(AboutPageViewModel vm)
	{
		InitializeComponent();
		// The same instance is kept in _viewModel so OnAppearing can call it without casting
		// BindingContext.
		BindingContext = vm;
		_viewModel = vm;
	}

	/// <summary>
	/// async void because OnAppearing is an override; an exception after the await cannot reach the
	/// caller.
	/// </summary>
	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// Fires on every appearance, before initialization, so the view event is raised even if
		// InitializeAsync fails.
		_viewModel.TriggerAboutPageViewEvent();

		await _viewModel.InitializeAsync();
	}
}
