/*
 * Code-behind for a XAML content view whose constructor builds the compiled markup.
 */
namespace EmbroideryApp.Views.NewConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConnectionWiFiSetUpMenu : ContentView
    {
        public NewConnectionWiFiSetUpMenu()
        {
            // Creates the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
