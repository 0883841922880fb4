/*
 * Content view that builds its XAML layout, then fills the power_on image element with a picture
 * loaded from a PNG resource.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.NewConnection;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnectionWifiStart : ContentView
{
    public NewConnectionWifiStart()
    {
        InitializeComponent();
        ImageSource powercableDark = Converters.ImageNameToImageSourceConverter.ImageSourceFromPngResourceName("Cyvarix.Crafting.Assets.Images.power_on.png");
        // This must come after InitializeComponent, which creates the power_on element.
        power_on.Source = powercableDark;
    }
}
