/*
 * A MAUI grid for the left panel of the crafting home page. It records where its load-files and
 * manage-machines areas sit after each layout change, and it raises an event with those points
 * when a coach-mark message asks for step 0 or 1. It also shows or hides a firmware update
 * indicator in response to string messages and stores that flag in Preferences. Its binding
 * context comes from the app's dependency-injection services.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using EmbroideryApp.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Models;
using Microsoft.Extensions.DependencyInjection;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingHomeLeftPanel : Grid
{
  

    /// <summary>
    /// Preferences key that is written each time a show or hide message arrives.
    /// </summary>
    private const string UpdateIconStatusKey = "IsUpdateAvailable";
    /// <summary>
    /// Raised only for coach-mark indexes 0 and 1, with this panel as the sender.
    /// </summary>
    public event EventHandler<CoachMarksIndexChangedEventArgs> CraftingHomeLeftPanelCoachMarkIndexChanged;

    /// <summary>
    /// Anchor for coach mark 0. Both the wide and the minimized load-grid handlers write it, so the
    /// last one to fire wins. It stays 0 until a layout pass runs.
    /// </summary>
    private double sizeX = 0;
    private double sizeY = 0;

    /// <summary>
    /// Anchor for coach mark 1. The wide and the minimized manage-machines handlers both write it
    /// in the same way.
    /// </summary>
    private double manageMachinesBorgerX = 0;
    private double managemachinesBorderY = 0;
    public CraftingHomeLeftPanel()
    {
        InitializeComponent();
        otherAppsBtn.Clicked += OtherAppsBtn_Clicked;

        // Needs Application.Current.MainPage and its handler to exist when this control is
        // constructed.
        var viewModel = Application.Current.MainPage.Handler.MauiContext.Services.GetService<CraftingMachineHomePageViewModel>();
        this.BindingContext = viewModel;

        // Positions are captured in SizeChanged handlers because Bounds only hold real values
        // after layout.
        load_button_grid.SizeChanged += Load_button_grid_SizeChanged;
        load_grid_minimized.SizeChanged += Load_grid_tablets_SizeChanged;
        manage_machine_grid_minimized.SizeChanged += Manage_machine_grid_minimized_SizeChanged;
        manage_machines_grid.SizeChanged += Manage_machines_grid_SizeChanged;

        RegisterMessengers();
        WeakReferenceMessenger.Default.Register<CraftingHomeLeftPanel, string>(this, (recipient, message) =>
        {
            // Matching is case-insensitive, and any other string is ignored.
            switch (message.ToLowerInvariant())
            {
                case "showupdateicon":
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
            // The check stops a second registration of the same recipient, which the messenger
            // would reject.
            if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
            {
                WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                {
                    TriggerCoachMarkIndexChangedEvent(message.Index);
                });
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void Load_button_grid_SizeChanged(object sender, EventArgs e)
    {
        // Uses the right edge and top of the load button grid, measured in its parent's
        // coordinates.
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
        // Adds the tops of the nested containers to the border's centre to get a single Y. For
        // example, tops of 100 and 20 and a centre of 30 give 150.
        managemachinesBorderY = second_grid.Bounds.Top + manage_machines_grid.Bounds.Top + manage_machines_border.Bounds.Center.Y;
    }
    private void CalculateManageMachineCoachmarksForTablets()
    {
        manageMachinesBorgerX = manage_machines_border_minimized.Bounds.Right;
        // Adds the two tops, then subtracts invisible_grid's top margin.
        managemachinesBorderY = manage_machine_grid_minimized.Bounds.Top + manage_machines_border_minimized.Bounds.Top - invisible_grid.Margin.Top;
        var temp = temp_grid.Bounds.Top;
        System.Diagnostics.Debug.WriteLine($"manageMachines {manageMachinesBorgerX} , manageMachineY {managemachinesBorderY} tempY {temp}");
    }

    private void CalculateLoadFilesCoachmarksForTablets()
    {
        sizeX = load_grid_minimized.Bounds.Right;
        // Adds the label's offset inside the grid to the grid's own top.
        sizeY = load_grid_minimized.Bounds.Top + from_vault_label_minimized.Bounds.Top;
    }

    public void TriggerCoachMarkIndexChangedEvent(int index)
    {
        // Any index other than 0 or 1 raises nothing.
        switch (index)
        {
            case 0:
                CraftingHomeLeftPanelCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(sizeX, sizeY, false));
                break;
            case 1:
                CraftingHomeLeftPanelCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(manageMachinesBorgerX, managemachinesBorderY, false));
                break;

        }
    }

    private void SaveUpdateIconStatus(bool isUpdateAvailable)
    {
        // Preferences keeps this value across app sessions.
        Preferences.Set(UpdateIconStatusKey, isUpdateAvailable);
    }

    private void OtherAppsBtn_Clicked(object sender, EventArgs e)
    {

    }

    private void OtherAppsFrame_Tapped(object sender, TappedEventArgs e)
    {

    }
}
