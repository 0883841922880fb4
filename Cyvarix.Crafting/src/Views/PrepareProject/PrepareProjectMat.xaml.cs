/*
 * Code-behind for a content view whose constructor only builds the layout declared in its paired
 * XAML file.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectMat : ContentView
{
	public PrepareProjectMat()
	{
		InitializeComponent();
	}
}
