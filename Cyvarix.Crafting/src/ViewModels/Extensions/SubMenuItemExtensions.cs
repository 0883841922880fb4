/*
 * Adds a fluent setter that sets a menu item's enabled flag and returns the same item for
 * chaining.
 */
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.ViewModels.Extensions;

public static class SubMenuItemExtensions
{
    public static SubMenuItem IsEnabled(this SubMenuItem smi, bool enabled)
    {
        smi.ItemEnabled = enabled;
        return smi;
    }
}
