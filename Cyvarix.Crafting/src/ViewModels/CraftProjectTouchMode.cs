/*
 * Touch modes are default or box select; the @ lets the keyword default serve as a name.
 */
namespace Cyvarix.Crafting.ViewModels;

internal enum CraftProjectTouchMode
{
    @default,
    boxSelect,
}
