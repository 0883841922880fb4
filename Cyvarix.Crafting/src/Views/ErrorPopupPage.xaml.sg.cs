/*
 * Exposes the popup page's BindingContext as a typed error view model, so callers can set or read
 * it through the generic view-model interface.
 */
namespace Cyvarix.Crafting.Views
{
	public partial class ErrorPopupPage : global::Mopups.Pages.PopupPage, global::Mopups.PreBaked.Interfaces.IGenericViewModel<Cyvarix.Crafting.ViewModels.ErrorPopupPageViewModel>
	{
		public ErrorPopupPage()
		{
			InitializeComponent();
		}

		public Cyvarix.Crafting.ViewModels.ErrorPopupPageViewModel ViewModel
		{
			// The as-cast yields null when the BindingContext is unset or holds another type.
			get => BindingContext as Cyvarix.Crafting.ViewModels.ErrorPopupPageViewModel; 
			set => BindingContext = value;
		}

		public void SetViewModel(Cyvarix.Crafting.ViewModels.ErrorPopupPageViewModel viewModel)
			=> ViewModel = viewModel;

		public Cyvarix.Crafting.ViewModels.ErrorPopupPageViewModel GetViewModel()
			=> ViewModel;
	}
}
