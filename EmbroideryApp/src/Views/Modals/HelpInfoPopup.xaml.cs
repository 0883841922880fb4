/*
 * A popup page that keeps its view model in BindingContext and exposes it through a property and
 * the get and set methods of the generic view-model interface.
 */
namespace EmbroideryApp.Views.Modals;

public partial class HelpInfoPopup : Mopups.Pages.PopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<ViewModels.Modals.HelpInfoPopupViewModel>
{
    public HelpInfoPopup()
    {
        InitializeComponent();
    }

    public ViewModels.Modals.HelpInfoPopupViewModel ViewModel
    {
        // The as cast yields null when the binding context is unset or holds another type.
        get => BindingContext as ViewModels.Modals.HelpInfoPopupViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(ViewModels.Modals.HelpInfoPopupViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public ViewModels.Modals.HelpInfoPopupViewModel GetViewModel()
    {
        return ViewModel;
    }
}
