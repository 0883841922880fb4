namespace Cyvarix.Crafting.Views.Controls.Crafting
{
    using global::Microsoft.Maui.Controls;
    using global::Microsoft.Maui.Controls.Xaml;

    public partial class CraftingOutputPanel : ContentView
    {
        /// <summary>
        /// Returns the display name of the selected machine, with a flag that is true only when
        /// both the view model and its selected machine are non-null. With no machine chosen it
        /// returns (null, false), so the caller can tell a missing path apart from a machine whose
        /// name is null.
        /// </summary>
        static (string, bool) GetSelectedMachineDisplayName(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                var machine = viewModel.SelectedCraftingMachine;
                if (machine is not null)
                {
                    // A DisplayName that is itself null still returns true, because the path
                    // resolved and only the value is empty.
                    return (machine.DisplayName, true);
                }
            }
            return (default, false);
        }
        
        /// <summary>
        /// Gives the object at the start of the path, so changes on the view model can be watched
        /// for this binding.
        /// </summary>
        static object SelectedMachineDisplayNameRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Unlike the other root accessors, this one reads through the view model. It throws if the
        /// view model is null, so it must only run after that has been ruled out.
        /// </summary>
        static object SelectedMachineDisplayNameOwner(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel.SelectedCraftingMachine;
        
        /// <summary>
        /// The flag reports only that the view model was present. A null collection still comes
        /// back with true, so an empty or unset list is handled by the bound control, not here.
        /// </summary>
        static (System.Collections.Generic.ICollection<Cyvarix.Crafting.Services.CraftingMachinesItem>, bool) GetCraftingMachineItems(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachineItems, true);
            }
            // With no view model, both the collection and the flag fall to their defaults, which
            // gives (null, false).
            return default((System.Collections.Generic.ICollection<Cyvarix.Crafting.Services.CraftingMachinesItem>, bool));
        }
        
        static object CraftingMachineItemsRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Unlike GetSelectedMachineDisplayName, this returns true whenever the view model exists,
        /// even if no machine is selected. Callers get (null, true) in that case.
        /// </summary>
        static (Cyvarix.Crafting.Services.CraftingMachinesItem, bool) GetSelectedCraftingMachine(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.SelectedCraftingMachine, true);
            }
            return default((Cyvarix.Crafting.Services.CraftingMachinesItem, bool));
        }
        
        static object SelectedCraftingMachineRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the command run when the selected machine changes. A null command with the flag
        /// true means the view model exists but exposes no command.
        /// </summary>
        static (System.Windows.Input.ICommand, bool) GetSelectedCraftingMachineChanged(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.SelectedCraftingMachineChanged, true);
            }
            return default((System.Windows.Input.ICommand, bool));
        }
        
        static object SelectedCraftingMachineChangedRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// This and the other numbered MachinesListIsEmpty readers all read the same
        /// CraftingMachinesListIsEmpty property. Each has its own root so separate bindings can
        /// track it on their own. Keep the bodies identical, so every bound element sees the same
        /// empty state.
        /// </summary>
        static (bool, bool) GetMachinesListIsEmpty1(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            // A missing view model gives (false, false). The false flag marks the value as
            // unresolved, so it must not be read as "the list has items".
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty1Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty2(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty2Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the async command that sends the project, under the same null-view-model rule as
        /// the other command readers.
        /// </summary>
        static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand, bool) GetCraftingProject(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingProject, true);
            }
            return default((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand, bool));
        }
        
        static object CraftingProjectRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Reads the start button state. It is paired with SetStartButtonEnabled, so a two-way
        /// binding can write the state back.
        /// </summary>
        static (bool, bool) GetStartButtonEnabled(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.StartButtonEnabled, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Writes are dropped without a sound when the view model is null, so a control change made
        /// before the context is set never reaches the view model.
        /// </summary>
        static void SetStartButtonEnabled(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel, bool value)
        {
            if (viewModel is not null)
            {
                viewModel.StartButtonEnabled = value;
            }
        }
        
        static object StartButtonEnabledRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty3(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty3Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty4(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty4Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the async command behind the connection setup button.
        /// </summary>
        static (CommunityToolkit.Mvvm.Input.IAsyncRelayCommand, bool) GetConnectionSetupButton(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.ConnectionSetupButton, true);
            }
            return default((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand, bool));
        }
        
        static object ConnectionSetupButtonRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Reads the grid element flag. It is paired with SetIsGridElementOutside for two-way
        /// binding.
        /// </summary>
        static (bool, bool) GetIsGridElementOutside(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.IsGridElementOutside, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// As with the other setters, a null view model makes this a no-op rather than an error.
        /// </summary>
        static void SetIsGridElementOutside(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel, bool value)
        {
            if (viewModel is not null)
            {
                viewModel.IsGridElementOutside = value;
            }
        }
        
        static object IsGridElementOutsideRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the cutting command. It is typed as a plain ICommand, not as the async command
        /// type used for the project and connection setup commands.
        /// </summary>
        static (System.Windows.Input.ICommand, bool) GetCuttingMachineButton(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CuttingMachineButton, true);
            }
            return default((System.Windows.Input.ICommand, bool));
        }
        
        static object CuttingMachineButtonRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty5(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty5Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty6(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty6Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the command that shows machine details.
        /// </summary>
        static (System.Windows.Input.ICommand, bool) GetMachineInformationCommand(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.MachineInformationCommand, true);
            }
            return default((System.Windows.Input.ICommand, bool));
        }
        
        static object MachineInformationCommandRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty7(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty7Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty8(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty8Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the firmware update command. Its visibility marker is read and written through
        /// the ShowRedDotUpdateButton accessors below.
        /// </summary>
        static (System.Windows.Input.ICommand, bool) GetUpdateFirmwareCommand(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.UpdateFirmwareCommand, true);
            }
            return default((System.Windows.Input.ICommand, bool));
        }
        
        static object UpdateFirmwareCommandRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Reads whether the update marker is shown, for a two-way binding paired with
        /// SetShowRedDotUpdateButton.
        /// </summary>
        static (bool, bool) GetShowRedDotUpdateButton(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.ShowRedDotUpdateButton, true);
            }
            return default((bool, bool));
        }
        
        /// <summary>
        /// Lets the bound view clear or set the update marker. Nothing is written when the view
        /// model is null.
        /// </summary>
        static void SetShowRedDotUpdateButton(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel, bool value)
        {
            if (viewModel is not null)
            {
                viewModel.ShowRedDotUpdateButton = value;
            }
        }
        
        static object ShowRedDotUpdateButtonRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty9(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty9Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        static (bool, bool) GetMachinesListIsEmpty10(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.CraftingMachinesListIsEmpty, true);
            }
            return default((bool, bool));
        }
        
        static object MachinesListIsEmpty10Root(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
        
        /// <summary>
        /// Returns the language selection command, under the same (null, false) fallback when the
        /// view model is null.
        /// </summary>
        static (System.Windows.Input.ICommand, bool) GetSelectLanguageCommand(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            if (viewModel is not null)
            {
                return (viewModel.SelectLanguageCommand, true);
            }
            return default((System.Windows.Input.ICommand, bool));
        }
        
        static object SelectLanguageCommandRoot(Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel viewModel) => viewModel;
    }
}
