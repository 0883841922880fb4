/*
 * Passes a tapped material type from the list to the prepare-project view model, then clears the
 * list's selection so the same row can be tapped again.
 */
using EmbroideryApp.Extensions;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectMaterialType : ContentView
{
    private PrepareProjectViewModel _viewModel => BindingContext as PrepareProjectViewModel;

    public PrepareProjectMaterialType()
    {
        InitializeComponent();
    }

    void MaterialTypeItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        ListView item = (ListView)sender;

        // Clearing the selection below raises this handler again with nothing selected, and
        // returning here ends that second pass.
        if (item.SelectedItem is null)
        {
            return;
        }

        item.SelectedItem = null;

        // The event arguments still hold the tapped item after the list's selection has been
        // cleared.
        var materialItem = (CraftingMaterialItem)e.SelectedItem;

        _viewModel?.OnMaterialTypeItemCommand(materialItem);
    }
}
