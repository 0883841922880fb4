/*
 * Code-behind for a content view whose constructor only builds its XAML-declared content.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class BasicShapesTab : ContentView
{
    public BasicShapesTab()
    {
        InitializeComponent();
    }
}
