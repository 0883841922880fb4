/*
 * Creates the button that serves as one zoom toolbar item. It gives the button its own name scope
 * and binds its Command to ZoomToolbarSelectedItemCommand, found through a relative source that
 * searches by the IZoomToolBarViewModel ancestor type.
 */
#nullable disable
namespace Cyvarix.Crafting.Views
{
	public partial class CraftingMachineCanvasPage : global::Microsoft.Maui.Controls.ContentPage
	{
		private sealed partial class ZoomToolbarItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var button = new global::Cyvarix.Crafting.Views.Controls.ToolbarButtonWithOverlay();
				// Each call makes a new button with its own name scope, so names in one item
				// cannot clash with another.
				global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(button, new global::Microsoft.Maui.Controls.Internals.NameScope());
				var relativeSource = new global::Microsoft.Maui.Controls.Xaml.RelativeSourceExtension
				{
					AncestorType = typeof(global::Cyvarix.Crafting.ViewModels.IZoomToolBarViewModel)
				};
				var binding = new global::Microsoft.Maui.Controls.Xaml.BindingExtension
				{
					// The relative source object becomes the binding's Source.
					Source = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.RelativeBindingSource>)relativeSource).ProvideValue(null),
					Path = "ZoomToolbarSelectedItemCommand"
				};
				button.SetBinding(
					global::Cyvarix.Crafting.Views.Controls.ToolbarButtonWithOverlay.CommandProperty,
					((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)binding).ProvideValue(null));
				return button;
			}
		}
	}
}
#nullable restore
