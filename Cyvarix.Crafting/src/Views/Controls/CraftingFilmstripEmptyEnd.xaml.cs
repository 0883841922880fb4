/*
 * Data template for the filmstrip's empty end item. Its paint handler forwards each paint event to
 * the shared filmstrip thumbnail renderer.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using SkiaSharp.Views.Maui;
using CraftingDocumentNS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Cyvarix.Crafting.ViewModels;



namespace Cyvarix.Crafting.Views.Controls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CraftingFilmstripEmptyEnd : DataTemplate {
		public CraftingFilmstripEmptyEnd ()
		{
			// Loads the template's compiled XAML.
			InitializeComponent ();
		}
		void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
		{
			CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
		}
	}
}
