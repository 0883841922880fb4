/*
 * Shows a Wi-Fi image in the element named wifi, choosing an embedded PNG resource by the running
 * platform.
 */
using EmbroideryApp.Converters;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.New_Login;
using EmbroideryApp.Views.Subviews;

using HAL.Momento.Interfaces;

using The49.Maui.BottomSheet;


namespace EmbroideryApp.Views.NewConnection;

public partial class NewConnectionConnectToUsualWiFi : ContentView
{
    public NewConnectionConnectToUsualWiFi()
    {
        // Must run first, because it creates the wifi element that the end of the constructor
        // assigns to.
        InitializeComponent();
        string pngres;
        // Lowercasing lets the cases match platform names such as "iOS" or "WinUI".
        switch (DeviceInfo.Platform.ToString().ToLower())
        {
            case "ios":
                pngres = "EmbroideryApp.Assets.Images.my_wifi_ios.png";
                break;
            case "android":
                pngres = "EmbroideryApp.Assets.Images.my_wifi_android.png";
                break;
            case "winui":
                pngres = "EmbroideryApp.Assets.Images.my_wifi_win.png";
                break;
            case "maccatalyst":
                pngres = "EmbroideryApp.Assets.Images.my_wifi_macos_1.png";
                break;
            // Any platform not listed above gets the Windows image.
            default:
                pngres = "EmbroideryApp.Assets.Images.my_wifi_win.png";
                break;
        }
        ImageSource imageSource = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName(pngres);
        wifi.Source = imageSource;
    }
}
