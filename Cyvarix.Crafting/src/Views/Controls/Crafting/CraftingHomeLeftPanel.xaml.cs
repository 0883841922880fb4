/*
 * Shows the left panel of the crafting machine home page, bound to a
 * CraftingMachineHomePageViewModel taken from the app's services. As its grids are laid out, it
 * records on-screen positions for two coach marks, from the full-size grids or from their
 * minimized tablet versions. When a CoachMarksMessenger message arrives, it raises
 * CraftingHomeLeftPanelCoachMarkIndexChanged with the stored position for that index. String
 * messages show or hide the firmware update indicator and save that state in Preferences.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System;

namespace Cyvarix.Crafting.Views.Controls.Crafting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CraftingHomeLeftPanel : Grid
    {
        /// <summary>
        /// Preferences key that holds the indicator's last shown or hidden state as a bool.
        /// </summary>
        private const string UpdateIconStatusKey = "IsUpdateAvailable";
        /// <summary>
        /// Position for coach mark index 0, written by whichever load grid changed size last.
        /// </summary>
        private double sizeX;
        private double sizeY;
        /// <summary>
        /// Position for coach mark index 1, written by the full-size or the minimized manage
        /// machines handler, whichever ran last.
        /// </summary>
        private double manageMachinesBorgerX;
        private double managemachinesBorderY;

        /// <summary>
        /// Raised only for indexes 0 and 1; until a SizeChanged handler has run, the coordinates it
        /// sends are 0.
        /// </summary>
        public event EventHandler<CoachMarksIndexChangedEventArgs> CraftingHomeLeftPanelCoachMarkIndexChanged;

        public CraftingHomeLeftPanel()
        {
            InitializeComponent();
            otherAppsBtn.Clicked += OtherAppsBtn_Clicked;

            // Needs Application.Current.MainPage to already have a handler when the panel is
            // built; GetService returns null if the view model isn't registered.
            var viewmodel = Application.Current.MainPage.Handler.MauiContext.Services.GetService<CraftingMachineHomePageViewModel>();
            BindingContext = viewmodel;
            
            // Bounds are only meaningful after layout, so positions are recomputed on each
            // SizeChanged rather than in the constructor.
            load_button_grid.SizeChanged += Load_button_grid_SizeChanged;
            load_grid_minimized.SizeChanged += Load_grid_tablets_SizeChanged;
            manage_machine_grid_minimized.SizeChanged += Manage_machine_grid_minimized_SizeChanged;
            manage_machines_grid.SizeChanged += Manage_machines_grid_SizeChanged;

            RegisterMessengers();
            // Matching ignores case, so "ShowUpdateIcon" also works; other strings do nothing.
            WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
            {
                switch (message.ToLowerInvariant())
                {
                    case "showupdateicon":
                        // The indicator and its overlay always change together, and the new state
                        // is saved each time.
                        FirmwareUpdateIndicator.IsVisible = true;
                        FirmwareUpdateIndicatorOverlay.IsVisible = true;
                        SaveUpdateIconStatus(true);
                        break;
                    case "hideupdateicon":
                        FirmwareUpdateIndicator.IsVisible = false;
                        FirmwareUpdateIndicatorOverlay.IsVisible = false;
                        SaveUpdateIconStatus(false);
                        break;
                }
            });
        }

        private void RegisterMessengers()
        {
            try
            {
                // WeakReferenceMessenger throws if one recipient registers twice for the same
                // message type, so the check guards a repeated call; any exception here is caught
                // and ignored.
                if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
                {
                    WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                    {
                        TriggerCoachMarkIndexChangedEvent(message.Index);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private void Load_button_grid_SizeChanged(object sender, EventArgs e)
        {
            // Bounds are relative to the parent: a Rect of (20, 100, 200, 50) gives sizeX 220 and
            // sizeY 100.
            sizeX = load_button_grid.Bounds.Right;
            sizeY = load_button_grid.Bounds.Top;
        }

        private void Load_grid_tablets_SizeChanged(object sender, EventArgs e)
        {
            CalculateLoadFilesCoachmarksForTablets();
        }
        private void Manage_machines_grid_SizeChanged(object sender, EventArgs e)
        {
            CalculateManageMachineCoachmarks();
        }

        private void Manage_machine_grid_minimized_SizeChanged(object sender, EventArgs e)
        {
            CalculateManageMachineCoachmarksForTablets();
        }

        private void CalculateManageMachineCoachmarks()
        {
            manageMachinesBorgerX = manage_machines_border.Bounds.Right;
            // Parent offsets are added because each Bounds is relative to its container, e.g. 40 +
            // 10 + a border at Y 5 with height 30 (center 20) gives 70.
            managemachinesBorderY = second_grid.Bounds.Top + manage_machines_grid.Bounds.Top + manage_machines_border.Bounds.Center.Y;
        }

        private void CalculateManageMachineCoachmarksForTablets()
        {
            manageMachinesBorgerX = manage_machines_border_minimized.Bounds.Right;
            // The tablet Y adds the border's top to the grid's top and subtracts invisible_grid's
            // top margin.
            managemachinesBorderY = manage_machine_grid_minimized.Bounds.Top + manage_machines_border_minimized.Bounds.Top - invisible_grid.Margin.Top;
            var test = temp_grid.Bounds.Top;
        }

        private void CalculateLoadFilesCoachmarksForTablets()
        {
            sizeX = load_grid_minimized.Bounds.Right;
            // The label's top is relative to load_grid_minimized, so the grid's top is added to
            // it.
            sizeY = load_grid_minimized.Bounds.Top + from_vault_label_minimized.Bounds.Top;
        }

        public void TriggerCoachMarkIndexChangedEvent(int index)
        {
            // Index 0 gets the load position and index 1 the manage machines position; any other
            // index raises nothing.
            switch (index)
            {
                case 0:
                    CraftingHomeLeftPanelCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(sizeX, sizeY, false));
                    break;
                case 1:
                    CraftingHomeLeftPanelCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(manageMachinesBorgerX, managemachinesBorderY, false));
                    break;
                default:
                    break;
            }
        }

        // Method to save the updated icon status
        private void SaveUpdateIconStatus(bool isUpdateAvailable)
        {
            Preferences.Set(UpdateIconStatusKey, isUpdateAvailable);
        }

        private void OtherAppsBtn_Clicked(object sender, EventArgs e)
        {
        }
        private void OtherAppsFrame_Tapped(object sender, TappedEventArgs e)
        {

        }
    }
}
