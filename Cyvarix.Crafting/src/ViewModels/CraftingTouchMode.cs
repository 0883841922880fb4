/*
 * Canvas touch modes: default, pan, zoom to rectangle, or box select.
 */
namespace Cyvarix.Crafting.ViewModels;

internal enum CraftingTouchMode
{
    @default,
    pan,
    zoomToRectangle,
    boxSelect,
}
