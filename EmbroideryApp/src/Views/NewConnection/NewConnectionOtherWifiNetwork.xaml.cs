/*
 * Code-behind for a MAUI content view whose layout is defined in XAML.
 */
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.NewConnection
{
    public partial class NewConnectionOtherWifiNetwork : ContentView
    {
        public NewConnectionOtherWifiNetwork()
        {
            // Loads the XAML layout, so named controls exist only after this call.
            InitializeComponent();
        }
    }
}
