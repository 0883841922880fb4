/*
 * A content view whose constructor only loads its layout from the paired XAML markup.
 */
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingImageElement : ContentView
{
    public CraftingImageElement()
    {
        InitializeComponent();
    }
}
