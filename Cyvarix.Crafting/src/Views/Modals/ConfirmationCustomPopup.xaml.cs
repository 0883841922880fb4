/*
 * Popup code-behind that keeps its view model in BindingContext, reachable through the ViewModel
 * property or the Mopups interface methods.
 */
using Cyvarix.Crafting.ViewModels.Modals;

using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

public partial class ConfirmationCustomPopup : IGenericViewModel<CustomConfirmationPoupViewModel>
{
    public ConfirmationCustomPopup()
    {
        InitializeComponent();
    }

    public CustomConfirmationPoupViewModel ViewModel
    {
        // The as cast yields null when BindingContext holds any other type, including before a
        // view model is set.
        get => BindingContext as CustomConfirmationPoupViewModel;
        set => BindingContext = value;
    }

    CustomConfirmationPoupViewModel IGenericViewModel<CustomConfirmationPoupViewModel>.GetViewModel() => ViewModel;
    void IGenericViewModel<CustomConfirmationPoupViewModel>.SetViewModel(CustomConfirmationPoupViewModel viewModel) => ViewModel = viewModel;
}
