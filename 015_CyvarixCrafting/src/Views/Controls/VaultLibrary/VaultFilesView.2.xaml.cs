using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views.VaultLibrary;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.Crafting;
using quasaBex.Crafting.Document;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    public VaultFilesView()
    {
        InitializeComponent();
    }

    private async void ScrollControl_Scrolled(object? sender, ScrolledEventArgs e)
    {
        // Fires once the viewport is within 250 units of the bottom; every Scrolled event in that
        // zone requests more, so repeated requests while near the end come from here.
        if (ScrollControl.ContentSize.Height - ScrollControl.Height
            - ScrollControl.ScrollY < 250)
        {
            // The cast assumes the ScrollView's parent is bound to ListOfVaultFilesViewModel; any
            // other context throws.
            ListOfVaultFilesViewModel viewModel =
                (ListOfVaultFilesViewModel)this.ScrollControl.Parent.BindingContext;

            await viewModel.AddSkyChunksOfFiles(3);
        }
    }
}
