/*
 * Hosts a close-document popup whose view model lives only in its BindingContext, so SetViewModel,
 * GetViewModel and the ViewModel property all read or write that one value.
 */
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls.Xaml;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CloseDocumentModal : IGenericViewModel<CloseDocumentModalViewModel>
{
	public CloseDocumentModal()
	{
		InitializeComponent();
	}
	
	public CloseDocumentModalViewModel ViewModel
	{
		// Yields null when the BindingContext is unset or holds another type.
		get => BindingContext as CloseDocumentModalViewModel;
		set { BindingContext = value; }
	}
	
	public void SetViewModel(CloseDocumentModalViewModel viewModel)
	{
		ViewModel = viewModel;
	}

	public CloseDocumentModalViewModel GetViewModel()
	{
		return ViewModel;
	}
	
	/// <summary>
	/// Returning true marks the back press as handled, so the hardware back button doesn't close
	/// this modal.
	/// </summary>
	protected override bool OnBackButtonPressed() => true;
}
