/*
 * Passes taps in a material-type list to the page's view model, clearing the selection so every
 * tap counts.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.PrepareProject;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrepareProjectMaterialType : ContentView
{
    private ViewModels.PrepareProjectViewModel? _viewModel => BindingContext as ViewModels.PrepareProjectViewModel;
    public PrepareProjectMaterialType()
    {
        InitializeComponent();
    }
    private void MaterialTypeItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var view = (ListView)sender;
        if (view.SelectedItem == null)
            return;

        // Clearing lets the same row be tapped again; the re-entry this triggers sees null and
        // returns above, while e still holds the tapped item.
        view.SelectedItem = null;
        var selectedMaterialItem = (CraftingMaterialItem)e.SelectedItem;
        _viewModel?.OnMaterialTypeItemCommand(selectedMaterialItem);
    }
}
