/*
 * Modal view whose view model lives in BindingContext, so XAML bindings and the interface's get
 * and set methods share one object.
 */
using CommunityToolkit.Maui.Extensions;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

public partial class BoundryConfirmationContinueModal : IGenericViewModel<BoundryConfirmationContinueViewModel>
{
    public BoundryConfirmationContinueModal()
    {
        InitializeComponent();
    }

    public BoundryConfirmationContinueViewModel? ViewModel
    {
        // The as-cast gives null, not an exception, when BindingContext is unset or holds another
        // type.
        get => BindingContext as BoundryConfirmationContinueViewModel;
        set => BindingContext = value;
    }

    /// <summary>
    /// These route interface callers through the same BindingContext-backed property.
    /// </summary>
    BoundryConfirmationContinueViewModel IGenericViewModel<BoundryConfirmationContinueViewModel>.GetViewModel() => ViewModel;
    void IGenericViewModel<BoundryConfirmationContinueViewModel>.SetViewModel(BoundryConfirmationContinueViewModel viewModel) => ViewModel = viewModel;
}
