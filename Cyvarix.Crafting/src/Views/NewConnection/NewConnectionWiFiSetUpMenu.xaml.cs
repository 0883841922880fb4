/*
 * Content view whose only behaviour is building its markup-defined layout on construction.
 */
namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionWiFiSetUpMenu : ContentView
{
    public NewConnectionWiFiSetUpMenu()
    {
        // Must run first, or named child elements stay unset.
        InitializeComponent();
    }
}
