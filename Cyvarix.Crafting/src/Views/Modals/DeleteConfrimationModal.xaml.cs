/*
 * Keeps its view model in BindingContext, exposed both as a typed property and through explicit
 * interface methods, so generic popup code can read or replace it.
 */
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;
public partial class DeleteConfrimationModal : IGenericViewModel<DeleteConfirmationViewModel>
{
    public DeleteConfrimationModal()
    {
        InitializeComponent();
    }

    #region IGenericViewModel implementation

    /// <summary>
    /// The view model associated with this popup page
    /// </summary>
    public DeleteConfirmationViewModel ViewModel { get => BindingContext as DeleteConfirmationViewModel; set => BindingContext = value; }

    DeleteConfirmationViewModel IGenericViewModel<DeleteConfirmationViewModel>.GetViewModel()
    {
        // Yields null whenever BindingContext holds anything other than this view model type,
        // because the property uses an as cast.
        return ViewModel;
    }

    void IGenericViewModel<DeleteConfirmationViewModel>.SetViewModel(DeleteConfirmationViewModel viewModel)
    {
        // Assigning through the property replaces BindingContext, so XAML bindings resolve against
        // the new view model.
        ViewModel = viewModel;
    }
    #endregion
}
