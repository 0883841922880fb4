using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Microsoft.Maui.Platform;
using Newtonsoft.Json;
using SharpHook.Native;

#if WINDOWS
using Windows.ApplicationModel;
using Windows.Graphics;
using Windows.Graphics.Printing;
using Windows.Media.Protection.PlayReady;
#endif
using Cyvarix.Crafting.ViewModels;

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

    #endregion
}
