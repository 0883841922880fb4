/*
 * Content view that builds its XAML, then sets the plug_usb image source from a PNG resource.
 */
using Cyvarix.Crafting.Converters;
namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionPlugInUSBCable : ContentView
{

	public NewConnectionPlugInUSBCable()
	{
		InitializeComponent();
        // Must come after InitializeComponent, which creates plug_usb.
        plug_usb.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName("Cyvarix.Crafting.Assets.Images.plug_usb.png");
    }
}
