/*
 * Hosts two XAML-defined controls and clears focus from both of their entries in ParentViewTapped.
 */
using Cyvarix.Crafting.Extensions;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingMultiplyHorizontalView : ContentView
{
	public CraftingMultiplyHorizontalView()
	{
		// Creates the named controls that ParentViewTapped uses, so it must run before that method
		// is called.
		InitializeComponent();
	}

    public void ParentViewTapped()
    {
        horizontal_repeat_control.UnFocusEntry();
        horizontal_spacing_control.UnFocusEntry();
    }

}
