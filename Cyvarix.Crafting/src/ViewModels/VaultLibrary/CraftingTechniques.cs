/*
 * A plain data holder with one settable string property, Icon.
 */
namespace Cyvarix.Crafting.ViewModels.VaultLibrary
{
    public class CraftingTechniques
    {
        public string Icon { get; set; }
    }
}
