/*
 * Pairs a key with display text, both set by the constructor and still writable later.
 */
namespace Cyvarix.Crafting.ViewModels;

public class MaterialItem
{
    public string Key { get; set; }
    public string Text { get; set; }

    public MaterialItem(string key, string text)
    {
        Key = key;
        Text = text;
    }
}
