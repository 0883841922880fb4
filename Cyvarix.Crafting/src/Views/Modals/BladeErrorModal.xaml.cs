/*
 * Popup page that keeps its view model in BindingContext, exposing it as a property and through
 * the explicit IGenericViewModel get and set methods.
 */
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

public partial class BladeErrorModal : PopupPage, IGenericViewModel<BladeErrorModalViewModel>
{
    public BladeErrorModal()
	{
		InitializeComponent();
	}

	public BladeErrorModalViewModel ViewModel
	{
		// Yields null when BindingContext is unset or holds another type, because the as cast does
		// not throw.
		get => BindingContext as BladeErrorModalViewModel;
		set => BindingContext = value;
	}

	BladeErrorModalViewModel IGenericViewModel<BladeErrorModalViewModel>.GetViewModel()
	{
		return ViewModel;
	}

	void IGenericViewModel<BladeErrorModalViewModel>.SetViewModel(BladeErrorModalViewModel viewModel)
	{
		ViewModel = viewModel;
	}
}
