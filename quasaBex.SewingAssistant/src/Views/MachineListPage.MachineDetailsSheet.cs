using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Views.Controls;
using System;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views;

public partial class MachineListPage : BasePage, IDisposable
{
    #region Private Members

    /// <summary>
    /// Private backing field to hold the dao
    /// </summary>
    private MachineRepository? dao;

    /// <summary>
    /// Private backing field to Holds, if the event has aready been subscribed
    /// </summary>
    private bool hasSubscribedMachineItemTap;   
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the lazily instanziated dao
    /// </summary>
    public MachineRepository Dao => dao ?? (dao = new MachineRepository(new DatabaseConnection())); 
    #endregion

    #region Constructor

    /// <summary>
    /// Default Constructor
    /// </summary>
    public MachineListPage()
    {
        InitializeComponent();
    }
    #endregion

    #region Protected Overwritten Methods

    /// <inheritdoc />
    protected override void OnDisappearing()
    {
        // Removing the handler while the page is hidden means taps are not handled and the page is
        // not kept as a subscriber; the flag is cleared so the next appearing subscribes again.
        if (this.hasSubscribedMachineItemTap)
        {
            MachineItemCard.MachineItemTapped -= this.OnMachineItemCardMachineItemTapped;
            this.hasSubscribedMachineItemTap = false;
        }

        base.OnDisappearing();
    }
    #endregion

    #region Event Handling

    /// <summary>
    /// Handles a tapped machine item.
    /// </summary>
    private void OnMachineItemCardMachineItemTapped(object? sender, Machine? e)
    {        
        // Scroll first so the tapped item is in view behind the opened sheet.
        this.machineCollection.ScrollTo(e.ID);
        this.ShowMachineDetails(e);
    }
    #endregion

    #region Private Helper Methods

    private void OnCloseTapGesture_Tapped(object sender, TappedEventArgs e)
    {
        this.BottomSheetContainer.State = BottomSheetState.Hidden;
        this.EditMachineCardControl.ResetMachineName();
    }

    /// <summary>
    /// Shows the details for a Machine
    /// </summary>
    private async void ShowMachineDetails(Machine? machine)
    {
        // Reset before rebinding so an unsaved name from the previously shown machine does not
        // carry over.
        this.EditMachineCardControl.ResetMachineName();
        this.EditMachineCardControl.BindingContext = machine;
        await this.BottomSheetContainer.ShowAsync(this.EditMachineCardControl);
    }
    #endregion
}
