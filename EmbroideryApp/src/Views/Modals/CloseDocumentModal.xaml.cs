/*
 * Popup page storing its view model in BindingContext, exposed through a property and the getter
 * and setter of IGenericViewModel, and ignoring the back button.
 */
using EmbroideryApp.ViewModels.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;

namespace EmbroideryApp.Views.Modals;

public partial class CloseDocumentModal : PopupPage, IGenericViewModel<CloseDocumentModalViewModel>
{
	public CloseDocumentModal()
	{
		InitializeComponent();
	}

	public CloseDocumentModalViewModel? ViewModel
	{
		// Yields null when the binding context is unset or another type.
		get => BindingContext as CloseDocumentModalViewModel;
		set => BindingContext = value;
	}

	public void SetViewModel(CloseDocumentModalViewModel viewModel)
	{
		ViewModel = viewModel;
	}

	public CloseDocumentModalViewModel? GetViewModel()
	{
		return ViewModel;
	}

	protected override bool OnBackButtonPressed()
	{
		// Returning true marks the press handled, so it cannot dismiss the popup.
		return true;
	}
}
