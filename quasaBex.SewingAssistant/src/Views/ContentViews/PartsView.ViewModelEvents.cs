/*
 * Keeps the parts list in step with a CMProjectCategoryViewModel. When the binding context
 * changes, the handlers move from the old view model to the new one. List changes and data loads
 * rebuild the collection, while a selection change updates just the matching card.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class PartsView : ContentView
{
    /// <summary>
    /// Remembers the subscribed view model so its handlers can be removed when the context changes.
    /// </summary>
    private CMProjectCategoryViewModel? _viewModel;

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        // Detaching first stops a replaced view model from still calling into this view.
        if (_viewModel is not null)
        {
            _viewModel.PartsListChanged -= VM_PartsListChanged;
            _viewModel.PartIsSelectedChanged -= VM_PartIsSelectedChanged;
            _viewModel.DataLoaded -= VM_DataLoaded;
        }

        _viewModel = BindingContext as CMProjectCategoryViewModel;

        if (_viewModel is not null)
        {
            _viewModel.PartsListChanged += VM_PartsListChanged;
            _viewModel.PartIsSelectedChanged += VM_PartIsSelectedChanged;
            _viewModel.DataLoaded += VM_DataLoaded;
        }
    }

    private void VM_PartIsSelectedChanged(object? sender, PartModifiedEventArgs e)
    {
        if(e.Part is null || partsCollectionView is null) return;

        // The card is found by using e.Id as its element name; if no card matches, nothing
        // changes.
        if(e.Id is not null && partsCollectionView.FindByName<NumberedtemCard>(e.Id) is NumberedtemCard card)
        {
            card.IsSelected = e.Part.IsSelected;
        }
    }

    private async void VM_PartsListChanged(object? sender, PartModifiedEventArgs e)
    {
        if (_viewModel is null) return;

        await LoadSelections();
    }
    #region Data Loading

    private async void VM_DataLoaded(object? sender, EventArgs e)
    {
        await LoadSelections();
    }

    private async Task LoadSelections()
    {
        // If there is no view model, no selected category or no parts, the items and empty view
        // are cleared.
        if(_viewModel is null || _viewModel.SelectedProjectCategory is null || _viewModel.Parts.Count == 0)
        {
            if(partsCollectionView is not null)
            {
                partsGrid.Count = 3;
                partsCollectionView.ItemsSource = null;
                partsCollectionView.EmptyView = null;
            }
            return;
        }

        partsGrid.Count = 3;
        // Sync selection states from viewmodel
        foreach (var part in _viewModel.Parts)
        {
            // Each part's IsSelected is copied from SelectedParts before binding, so cards show
            // the current selection.
            part.IsSelected = _viewModel.SelectedParts.Contains(part);
        }


        partsCollectionView.ItemsSource =  _viewModel.Parts;

    }
    #endregion
}
