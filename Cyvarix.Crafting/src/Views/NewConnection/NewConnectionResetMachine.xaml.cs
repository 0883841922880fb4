/*
 * Content view that builds its XAML, then sets the reset image source from a PNG resource.
 */
using Cyvarix.Crafting.Converters;
namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionResetMachine : ContentView
{

    public NewConnectionResetMachine()
    {
        InitializeComponent();
        // Must come after InitializeComponent, which creates reset.
        reset.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName("Cyvarix.Crafting.Assets.Images.reset.png");
    }

}
