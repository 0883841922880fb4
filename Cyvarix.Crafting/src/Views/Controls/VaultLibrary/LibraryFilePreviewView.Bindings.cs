/*
 * Creates the MAUI bindings used by the file preview control. The two command bindings use a bare
 * property name, so they resolve against the control's binding context. Each file-detail binding
 * goes through a shared helper that prefixes the path with the selected-file property, and nameof
 * keeps every path matched to a real member at compile time.
 */
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Microsoft.Maui.Controls;
namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;
public partial class LibraryFilePreviewView : Microsoft.Maui.Controls.ContentView
{
    /// <summary>
    /// Unlike the detail bindings below, this path has no selected-file prefix.
    /// </summary>
    static Binding CreateClosePreviewCommandBinding()
    {
        return new Binding(nameof(CraftingMachineLibraryPageViewModel.ClosePreviewCommand));
    }
    static Binding CreateOpenInCanvasCommandBinding()
    {
        return new Binding(nameof(CraftingMachineLibraryPageViewModel.OpenInCanvasCommand));
    }
    static Binding CreateTitleBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.Title));
    }
    static Binding CreateImageSourceBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.ImageSourceOrURI));
    }
    static Binding CreateSkuBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.Sku));
    }
    static Binding CreateHeightBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.HeightMm));
    }
    static Binding CreateWidthBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.WidthMm));
    }
    static Binding CreateTechniquesBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.Techniques));
    }
    static Binding CreateLayersNumberBinding()
    {
        return CreateSelectedFileBinding(nameof(LibraryFileModel.LayersNumber));
    }
    /// <summary>
    /// Joins the two names into a dotted path; for example, passing Sku yields "SelectedFile.Sku".
    /// </summary>
    static Binding CreateSelectedFileBinding(string propertyName)
    {
        return new Binding($"{nameof(CraftingMachineLibraryPageViewModel.SelectedFile)}.{propertyName}");
    }
}
