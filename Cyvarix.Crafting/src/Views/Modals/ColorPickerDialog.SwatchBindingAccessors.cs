/*
 * Static accessor functions for a color swatch item: two getters return a value paired with a
 * success flag, while the setter writes the background color and ignores a null item.
 */
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Views.Modals;

public partial class ColorPickerDialog : global::Mopups.Pages.PopupPage, global::Mopups.PreBaked.Interfaces.IGenericViewModel<global::Cyvarix.Crafting.ViewModels.Modals.ColorPickerDialogViewModel>
{
	private static class SwatchBindingAccessors
	{
		private static (Color, bool) GetBackgroundColor(ColorSwatchItem colorSwatchItem)
		{
			if (colorSwatchItem != null)
			{
				return (colorSwatchItem.BackgroundColor, true);
			}
			// A null item yields (null, false), so a caller can tell that no color was read.
			return default((Color, bool));
		}

		private static void SetBackgroundColor(ColorSwatchItem colorSwatchItem, Color color)
		{
			if (colorSwatchItem != null)
			{
				colorSwatchItem.BackgroundColor = color;
			}
		}

		private static object GetSource(ColorSwatchItem colorSwatchItem)
		{
			return colorSwatchItem;
		}

		private static (ColorSwatchItem, bool) GetSelf(ColorSwatchItem colorSwatchItem)
		{
			// The flag is true even when the item is null.
			return (colorSwatchItem, true);
		}
	}
}
