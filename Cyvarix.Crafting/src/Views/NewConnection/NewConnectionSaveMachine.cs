/*
 * A MAUI content view whose XAML is compiled at build time; the constructor only loads that
 * markup.
 */
namespace Cyvarix.Crafting.Views.NewConnection
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class NewConnectionSaveMachine : global::Microsoft.Maui.Controls.ContentView
    {
        public NewConnectionSaveMachine()
        {
            // Builds the elements from the paired XAML, so named elements are null before this
            // call.
            InitializeComponent();
        }
    }
}
