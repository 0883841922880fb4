/*
 * Pairs a pen type key with its width and display text.
 */
namespace Cyvarix.Crafting.ViewModels;

public class CraftingPathPenTypeItem
{
    public string Key { get; set; }
    public float PenWidth { get; set; }
    public string Text { get; set; }

}
