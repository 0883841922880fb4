/*
 * Code-behind for a MAUI content view whose XAML layout is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.NewConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConnectionScanSuccessful : ContentView
    {
        public NewConnectionScanSuccessful()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
