/*
 * Code-behind for a MAUI content view whose XAML is compiled at build time.
 */
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace EmbroideryApp.Views.NewConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnectionSaveMachine : ContentView
{
    public NewConnectionSaveMachine()
    {
        // Creates the controls declared in the paired XAML; without this call the view stays
        // empty.
        InitializeComponent();
    }
}
