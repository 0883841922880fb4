/*
 * Code-behind for a content view whose constructor only loads its XAML-declared layout.
 */
using EmbroideryApp.Resources.Languages;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.NewConnection;

public partial class NewConnectionScanUnsuccessful : ContentView
{
    public NewConnectionScanUnsuccessful()
    {
        InitializeComponent();
    }
}
