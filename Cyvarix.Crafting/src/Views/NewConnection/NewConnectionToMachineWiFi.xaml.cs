/*
 * Picks a platform-specific Wi-Fi picture by resource name when the view is built, and shows it in
 * the XAML's wifi image.
 */
using Cyvarix.Crafting.Converters;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionToMachineWiFi : ContentView
{
    public NewConnectionToMachineWiFi()
    {
        InitializeComponent();
        string resourceName;
        // Lowercasing lets the cases match whatever casing the platform name has, e.g. "WinUI"
        // becomes "winui".
        switch (DeviceInfo.Platform.ToString().ToLower())
        {
            case "ios":
                resourceName = "Cyvarix.Crafting.Assets.Images.wifi_ios.png";
                break;
            case "android":
                resourceName = "Cyvarix.Crafting.Assets.Images.wifi_android.png";
                break;
            case "winui":
                resourceName = "Cyvarix.Crafting.Assets.Images.wifi_win.png";
                break;
            case "maccatalyst":
                resourceName = "Cyvarix.Crafting.Assets.Images.machine_wifi_macos_2.png";
                break;
            // Unlisted platforms reuse the Windows picture, so resourceName is always assigned.
            default:
                resourceName = "Cyvarix.Crafting.Assets.Images.wifi_win.png";
                break;
        }
        // Must follow InitializeComponent, which creates the wifi element.
        ImageSource source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName(resourceName);
        wifi.Source = source;
    }
}
