/*
 * Gives the choices offered when a document is closed. Each button closes the CloseDocumentModal
 * with a CloseDocument entry that holds one SelectedActionForCloseProject value, and the caller
 * acts on that value. On WinUI, two handlers also update the IQuitConfirmationService found in the
 * current MAUI service provider. That service carries the unsaved-changes flag and the
 * window-close flag shared with the application's quit handling.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Mopups.Interfaces;
using Mopups.PreBaked.CSharp.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using Mopups.Services;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Modals;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class CloseDocumentModalViewModel : ViewModelPopupBase
{
    public CloseDocumentModalViewModel(IPreBakedMopupService popupService) : base(popupService)
    {

    }

    /// <summary>
    /// Each command property is expression-bodied, so every read builds a new Command around the
    /// same handler.
    /// </summary>
    public ICommand BtnCloseWithoutSaving => new Command(OnCloseWithoutSaving);

    public ICommand BtnSave => new Command(OnSave);

    public ICommand BtnOk => new Command(OnOkAction);

    public ICommand BtnSaveWithNewName => new Command(OnSaveWithNewName);

    public ICommand BtnCancel => new Command(OnCancel);

    /// <summary>
    /// The popup is closed first, and only then is the quit state updated.
    /// </summary>
    private void OnCloseWithoutSaving()
    {
        this.SafeCloseModal<CloseDocumentModal>(new Dictionary<string, object>() { { "CloseDocument", SelectedActionForCloseProject.CloseWithoutSaving } });
        // The quit-service bookkeeping runs only on the Windows desktop platform.
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            // Every step is null-conditional, so a missing handler, context or registration leaves
            // quitService null and the block is skipped.
            var quitService = Application.Current.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>();
            if (quitService != null)
            {
                // Clearing the flag records that the discarded changes no longer count as unsaved.
                quitService.HasUnsavedChanges = false;
                // If this dialog came from the user closing the window, the application quits now
                // that nothing is left to save.
                if (quitService.CheckIfUserPressedCloseButton)
                {
                    Application.Current.Quit();
                }
            }
        }
    }

    private void OnSave()
    {
        this.SafeCloseModal<CloseDocumentModal>(new Dictionary<string, object>() { { "CloseDocument", SelectedActionForCloseProject.Save } });
    }

    private void OnSaveWithNewName()
    {
        this.SafeCloseModal<CloseDocumentModal>(new Dictionary<string, object>() { { "CloseDocument", SelectedActionForCloseProject.SaveWithNewName } });
    }

    /// <summary>
    /// Cancelling clears the window-close flag on WinUI, so a later Close Without Saving from some
    /// other route does not quit the application.
    /// </summary>
    private void OnCancel(object obj) {
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            var quitService = Application.Current.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>();
            if (quitService != null)
            {
                quitService.CheckIfUserPressedCloseButton = false;
            }
        }
        this.SafeCloseModal<CloseDocumentModal>(new Dictionary<string, object>() { { "CloseDocument", SelectedActionForCloseProject.None } });
    }
    
    private void OnOkAction()
    {
        // Returns Close, an action kept separate from Save, SaveWithNewName, CloseWithoutSaving
        // and None.
        this.SafeCloseModal<CloseDocumentModal>(new Dictionary<string, object>() { { "CloseDocument", SelectedActionForCloseProject.Close } });
    }

    /// <summary>
    /// Closing is never refused, and OnDialogClosed does nothing.
    /// </summary>
    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public static CloseDocumentModalViewModel GenerateVM() => new(PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<CloseDocumentModal>(propertyDictionary);
    }
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<CloseDocumentModalViewModel>, new()
    {
        InitialiseOptionalProperties(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<CloseDocumentModalViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }
}
