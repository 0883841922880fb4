/*
 * Binds the page to its license view model, keeps a typed reference to it, and initializes it each
 * time the page appears.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class LicensePage : ContentPage
{
	LicensePageViewModel _viewModel;

	public LicensePage(LicensePageViewModel vm)
	{

		InitializeComponent();
		BindingContext = vm;

    }

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// A binding context of any other type leaves this field null, so OnAppearing would then
		// throw.
		_viewModel = BindingContext as LicensePageViewModel;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		_viewModel.Initialize();

    }
}
