using Cyvarix.Crafting.Services.Data;
using Cyvarix.Crafting.Services.Dialog;
using Cyvarix.Crafting.Services.Vault;
using Cyvarix.Crafting.Shared.Contracts.Tags;
using Cyvarix.Crafting.ViewModels.Global;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views.Controls.ScrollViews;
using Cyvarix.Crafting.Views.Pages.ENANI;
using Microsoft.Maui.Platform;
using quasaBex.Crafting.Scripts;
using quasaBex.Crafting.Scripts.IO;
using quasaBex.SewingMachines.Communications;
using quasaBex.SewingMachines.Model;
using quasaBex.SewingMachines.MR6;
using quasaBex.SewingMachines.MR7;
using quasaBex.SewingMachines.MR8;
using quasaBex.SewingMachines.Simulation;
using quasaBex.SewingMachines.VE1;
using Newtonsoft.Json;
using SharpHook.Native;

using Windows.ApplicationModel;
using Windows.Graphics;
using Windows.Graphics.Printing;
using Windows.Media.Protection.PlayReady;
using Cyvarix.Crafting.ViewModels.Home;
using Cyvarix.Crafting.ViewModels.Bottom_Sheets.PageObjects;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Tags;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    /// <summary>
    /// Resolves to null whenever the BindingContext is not a CraftingMachineVaultPageViewModel,
    /// such as before a context is set, so every caller must handle null.
    /// </summary>
    CraftingMachineVaultPageViewModel? craftingMachineVaultPageViewModel => BindingContext as CraftingMachineVaultPageViewModel;
    /// <summary>
    /// Each step of this chain uses null propagation, so a missing view model gives null instead of
    /// throwing.
    /// </summary>
    TagsSubmenuViewModel? tagsSubmenuViewModel =>  craftingMachineVaultPageViewModel?.TagsSubmenuViewModel;
    /// <summary>
    /// Goes through TagsSubmenuViewModel again rather than the property above, and is null if any
    /// link is missing.
    /// </summary>
    TagsPageViewModel? tagsPageViewModel => craftingMachineVaultPageViewModel?.TagsSubmenuViewModel?.TagsPageViewModel;

    #region Intialization

    public VaultFilesView()
    {
        // Must run first so the XAML-defined controls exist before anything touches them.
        InitializeComponent();
    }

    #endregion
}
