namespace EmbroideryApp.Views.Controls.VaultLibrary;

/// <summary>
/// Preview content panel for the Library file view.
/// </summary>
public partial class LibraryFilePreviewView : ContentView
{
    public LibraryFilePreviewView()
    {
        // Loads the XAML-declared layout; named elements are null before this call.
        InitializeComponent();
    }
}
