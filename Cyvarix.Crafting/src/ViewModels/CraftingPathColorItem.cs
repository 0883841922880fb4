/*
 * Pairs a guide color with its display text.
 */
using CraftingDocumentNS;

namespace Cyvarix.Crafting.ViewModels;

public class CraftingPathColorItem
{
    public CraftingDocumentNS.CraftingGuideColor Key { get; set; }
    public string Text { get; set; }

}
