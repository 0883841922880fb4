/*
 * Layout modes for multiplying a selection, with None as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum MultiplySelectionEnum
{
    None,
    Horizontal,
    Vertical,
    Tiles,
    FillMat,
}
