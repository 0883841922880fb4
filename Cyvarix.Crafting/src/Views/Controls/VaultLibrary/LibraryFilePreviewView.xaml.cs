/*
 * Code-behind for a .NET MAUI ContentView, whose constructor builds the view from its XAML markup.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models.Vault;
using Microsoft.Maui.Controls;



namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilePreviewView : ContentView
{
    public LibraryFilePreviewView()
    {
        // Without this call the controls declared in the XAML are never created, so the view would
        // be empty.
        InitializeComponent();
    }
}
