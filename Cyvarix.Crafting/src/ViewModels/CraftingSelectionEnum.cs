/*
 * Classifies the current selection, with a CaptureMatGuide case beside the element kinds.
 */
namespace Cyvarix.Crafting.ViewModels;

public enum CraftingSelectionEnum
{
    None,
    Path,
    Image,
    Lettering,
    Multiple,
    CaptureMatGuide
}
