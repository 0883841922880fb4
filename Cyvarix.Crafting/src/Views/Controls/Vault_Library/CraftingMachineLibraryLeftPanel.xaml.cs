/*
 * A MAUI Grid panel whose content is declared in XAML.
 */
using Microsoft.Maui.Controls;
namespace Cyvarix.Crafting.Views.Controls.Vault_Library;

public partial class CraftingMachineLibraryLeftPanel : Grid
{
    public CraftingMachineLibraryLeftPanel()
    {
        // Builds the XAML-declared child elements.
        InitializeComponent();
    }
}
