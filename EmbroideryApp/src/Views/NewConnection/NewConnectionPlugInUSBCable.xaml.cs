/*
 * Builds a view whose image comes from a PNG resource embedded in the assembly.
 */
using EmbroideryApp.Converters;

namespace EmbroideryApp.Views.NewConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnectionPlugInUSBCable : ContentView
{
	public NewConnectionPlugInUSBCable()
	{
		InitializeComponent();

		// This runs after InitializeComponent, which creates the plug_usb element from the XAML.
		plug_usb.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName("EmbroideryApp.Assets.Images.plug_usb.png");
	}
}
