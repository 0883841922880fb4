/*
 * Code-behind for a panel that derives from Grid; its constructor loads the layout and contents
 * declared in the paired XAML file.
 */
using CommunityToolkit.Maui.Views;
using EmbroideryApp.Services;
using EmbroideryApp.Toolbox;
using EmbroideryApp.Utilities;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.DialogViews;
using Momento.Sdk.Exceptions;
using quasaBex.Products.Momento.Momento;

namespace EmbroideryApp.Views.Controls.Vault_Library;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingMachineVaultLeftPanel : Grid
{
    public CraftingMachineVaultLeftPanel()
    {
        // InitializeComponent creates the elements declared in the XAML, and the Compile option
        // compiles that markup at build time.
        InitializeComponent();
    }
}
