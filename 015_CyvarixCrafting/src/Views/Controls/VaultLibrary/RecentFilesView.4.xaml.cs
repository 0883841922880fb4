using Cyvarix.Crafting.App.Messages.Vault;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using CommunityToolkit.Maui.Behaviors; 
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
    /// <summary>
    /// Partial class joined with the XAML markup that declares the card layout.
    /// </summary>
    public RecentFilesView()
    {
        // Must run first; it builds the XAML-declared children before any use.
        InitializeComponent();
    }
}
