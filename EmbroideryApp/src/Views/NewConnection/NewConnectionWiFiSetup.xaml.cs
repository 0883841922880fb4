/*
 * MAUI content view whose layout comes from compiled XAML, with no behaviour of its own.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace EmbroideryApp.Views.NewConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConnectionWiFiSetup : global::Microsoft.Maui.Controls.ContentView
    {
        
        public NewConnectionWiFiSetup()
        {
            // Builds the XAML-defined elements; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
