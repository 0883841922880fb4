/*
 * Code-behind for a XAML content view whose constructor builds its markup-defined layout.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionOtherWifiNetwork : ContentView
{
    public NewConnectionOtherWifiNetwork()
    {
        InitializeComponent();
    }
}
