/*
 * Pairs a crafting usage value with its display text.
 */
using CraftingDocumentNS;

namespace Cyvarix.Crafting.ViewModels;

public class ImagePathTypeItem
{
    public CraftingDocumentNS.CraftingUsage Key { get; set; }
    public string Text { get; set; }

}
