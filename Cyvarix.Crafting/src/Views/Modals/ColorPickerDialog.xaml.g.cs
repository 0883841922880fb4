namespace Cyvarix.Crafting.Views.Modals {
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views\\Modals\\ColorPickerDialog.xaml")]
	public partial class ColorPickerDialog : global::Mopups.Pages.PopupPage, global::Mopups.PreBaked.Interfaces.IGenericViewModel<global::Cyvarix.Crafting.ViewModels.Modals.ColorPickerDialogViewModel> {
		private static global::Microsoft.Maui.Controls.DataTemplate CreateColorSwatchTemplate() {
			return new global::Microsoft.Maui.Controls.DataTemplate(() => {
				var swatch = new global::Microsoft.Maui.Controls.Border();
				swatch.SetBinding(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, nameof(global::Cyvarix.Crafting.Models.ColorSwatchItem.BackgroundColor));
				var tap = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
				tap.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, ".");
				swatch.GestureRecognizers.Add(tap);
				return swatch;
			});
		}
	}
}
