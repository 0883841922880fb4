/*
 * Gives the quilt page's nested DeferredState class an explicit public constructor that takes no
 * arguments.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views
{
	public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
	{
		private sealed partial class DeferredState
		{
			public DeferredState()
			{
			}
		}
	}
}
