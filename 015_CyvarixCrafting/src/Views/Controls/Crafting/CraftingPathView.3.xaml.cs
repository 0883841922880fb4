using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingPathView
{
	public CraftingPathView()
	{
		// Builds the controls declared in this view's paired XAML file.
		InitializeComponent();
	}

    protected override async void OnParentSet()
    {
        base.OnParentSet();
    }
}
