/*
 * Pairs a crafting path type with its display text.
 */
using CraftingDocumentNS;

namespace Cyvarix.Crafting.ViewModels;

public class CraftingPathTypeItem
{
    public CraftingDocumentNS.CraftingPathType Key { get; set; }
    public string Text { get; set; }

}
