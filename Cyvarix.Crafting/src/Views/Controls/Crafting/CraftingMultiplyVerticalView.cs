/*
 * A compiled-XAML content view; a parent calls ParentViewTapped to run UnFocusEntry on the
 * vertical repeats and spacing controls.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
public partial class CraftingMultiplyVerticalView : ContentView
{
    public CraftingMultiplyVerticalView()
    {
        // Builds the XAML tree, which creates the named controls that ParentViewTapped uses.
        InitializeComponent();
    }

    public void ParentViewTapped()
    {
        vertical_repeats_control.UnFocusEntry();
        vertical_spacing_control.UnFocusEntry();
    }
}
