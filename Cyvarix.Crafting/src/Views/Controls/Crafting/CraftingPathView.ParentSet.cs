/*
 * Overrides the path view's parent-set hook, which only runs the base handling.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingPathView
{
    protected override async void OnParentSet()
    {
        base.OnParentSet();
    }
}
