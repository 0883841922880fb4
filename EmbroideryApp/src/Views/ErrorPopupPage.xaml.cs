/*
 * Popup page that keeps its view model solely in BindingContext, so XAML bindings see whatever
 * SetViewModel supplies.
 */
using CommunityToolkit.Maui.Views;
using EmbroideryApp.ViewModels;
using Mopups.PreBaked.Interfaces;

namespace EmbroideryApp.Views;

public partial class ErrorPopupPage :  Mopups.Pages.PopupPage, IGenericViewModel<ErrorPopupPageViewModel>
{
	public ErrorPopupPageViewModel? ViewModel
	{
		// Returns null if BindingContext is unset or holds some other type.
		get => BindingContext as ErrorPopupPageViewModel;
		set
		{
			BindingContext = value;
		}
	}

	public void SetViewModel(ErrorPopupPageViewModel viewModel)
	{
		ViewModel = viewModel;
	}

	public ErrorPopupPageViewModel? GetViewModel()
	{
		return ViewModel;
	}
	public ErrorPopupPage()
	{
		InitializeComponent();
	}
}
