/*
 * Popup page whose view model is stored only in its BindingContext, readable and settable through
 * the property or the explicit interface methods.
 */
using EmbroideryApp.Extensions;
using EmbroideryApp.ViewModels.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;

namespace EmbroideryApp.Views.Modals;
public partial class DeleteConfrimationModal : PopupPage, IGenericViewModel<DeleteConfirmationViewModel>
{
    public DeleteConfrimationModal()
    {
        InitializeComponent();
    }

    public DeleteConfirmationViewModel? ViewModel
    {
        // Yields null when BindingContext is unset or holds another type.
        get => BindingContext as DeleteConfirmationViewModel;
        set => BindingContext = value;
    }

    /// <summary>
    /// Explicit implementations, so callers reach these only through the interface.
    /// </summary>
    DeleteConfirmationViewModel? IGenericViewModel<DeleteConfirmationViewModel>.GetViewModel() => ViewModel;

    void IGenericViewModel<DeleteConfirmationViewModel>.SetViewModel(DeleteConfirmationViewModel? viewModel) => ViewModel = viewModel;
}
