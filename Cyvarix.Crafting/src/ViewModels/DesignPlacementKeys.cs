/*
 * Keys that name the machine and the selected hoop in design placement.
 */
using System.Collections.Concurrent;

namespace Cyvarix.Crafting.ViewModels;

public enum DesignPlacementKeys
{
    Machine,
    SelectedHoop
}
