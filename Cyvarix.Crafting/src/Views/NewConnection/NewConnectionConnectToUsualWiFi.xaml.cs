/*
 * Shows a Wi-Fi image chosen for the current platform, loaded from an embedded PNG resource
 * through the converter.
 */
using Cyvarix.Crafting.Converters;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionConnectToUsualWiFi : ContentView
{
	public NewConnectionConnectToUsualWiFi()
	{
		// Must run before the Source assignment below, which uses the wifi element.
		InitializeComponent();

		// The platform name is lowercased before matching, so "iOS" becomes "ios"; unmatched
		// platforms fall back to the Windows image.
		string imageName = DeviceInfo.Platform.ToString().ToLower() switch
		{
			"ios"          => "Cyvarix.Crafting.Assets.Images.my_wifi_ios.png",
			"android"      => "Cyvarix.Crafting.Assets.Images.my_wifi_android.png",
			"winui"        => "Cyvarix.Crafting.Assets.Images.my_wifi_win.png",
			"maccatalyst"  => "Cyvarix.Crafting.Assets.Images.my_wifi_macos_1.png",
			_              => "Cyvarix.Crafting.Assets.Images.my_wifi_win.png"
		};

		var imageSource = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName(imageName);
		wifi.Source = imageSource;
    }
}
