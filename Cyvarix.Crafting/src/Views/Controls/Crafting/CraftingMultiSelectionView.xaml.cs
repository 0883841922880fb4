/*
 * Forwards edits of the group-name input to the canvas page view model when editing ends, whether
 * by completing the entry or by leaving it.
 */
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Maui.Views;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingMultiSelectionView : ContentView
{
    /// <summary>
    /// Null when the BindingContext is any other type, so the handlers then do nothing.
    /// </summary>
    private CraftingMachineCanvasPageViewModel? _viewModel =>
        BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingMultiSelectionView()
    {
        InitializeComponent();
    }

    private void GroupNameCompleted(object sender, EventArgs e)
    {
        _viewModel?.OnGroupNameChanged();
    }

    private void GroupNameUnfocused(object sender, FocusEventArgs e)
    {
        // Completed and Unfocused can both fire for one edit, so OnGroupNameChanged may run twice.
        _viewModel?.OnGroupNameChanged();
        GroupNameInput.IsEnabled = false;
        GroupNameInput.IsEnabled = true;
    }
}
