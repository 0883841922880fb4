/*
 * Code-behind for a Grid whose content is defined in XAML compiled at build time.
 */
namespace Cyvarix.Crafting.Views.Controls.Vault_Library;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingMachineVaultLeftPanel : Grid
{
    #region Constructor
    public CraftingMachineVaultLeftPanel()
	{
		// Loads the XAML-declared children into this grid.
		InitializeComponent();
	}
    #endregion Constructor
}
