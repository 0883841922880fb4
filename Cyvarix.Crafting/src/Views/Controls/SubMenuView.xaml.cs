/*
 * Frame subclass whose child elements come from its XAML, compiled at build time.
 */
namespace Cyvarix.Crafting.Views.Controls {
	
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class SubMenuView : global::Microsoft.Maui.Controls.Frame {
		
		public SubMenuView() {
			// Builds the XAML-declared content; without this call the frame shows nothing.
			this.InitializeComponent();
		}
	}
}
