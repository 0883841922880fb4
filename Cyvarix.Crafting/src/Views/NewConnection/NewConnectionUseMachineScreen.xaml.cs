/*
 * Loads the view's markup, then points its wifi_momento image at an embedded PNG resource.
 */
using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Extensions;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionUseMachineScreen : ContentView
{
	public NewConnectionUseMachineScreen()
	{
		InitializeComponent();
		
		// Must follow InitializeComponent, which creates wifi_momento.
		wifi_momento.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName(
			"Cyvarix.Crafting.Assets.Images.wifi_momento.png");
		
	}
}
