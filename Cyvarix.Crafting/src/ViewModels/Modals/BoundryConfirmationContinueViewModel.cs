/*
 * Confirm-or-cancel popup that shows a message read from the caller's property dictionary.
 * GeneratePopup copies the CommonDialogMessage entry into a bindable property and then pushes a
 * BoundryConfirmationContinueModal bound to this instance. OK and Cancel close the same popup with
 * different result dictionaries, so the caller's awaited result tells the two buttons apart.
 */
using System.Collections.Generic;
using Mopups.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.CSharp.Interfaces;
using Mopups.PreBaked.Services;
using Mopups.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.Views.Modals;
using System.Threading.Tasks;


namespace Cyvarix.Crafting.ViewModels.Modals;

public class BoundryConfirmationContinueViewModel : ViewModelPopupBase
{
    /// <summary>
    /// Backing field for CommonDialogMessage; it stays null unless the caller supplies the key.
    /// </summary>
    private string commonDialogMessage;
    public IRelayCommand OkButtonCommand => new RelayCommand(() => OnOkButton());
    public IRelayCommand CancelButtonCommand => new RelayCommand(() => OnCancelButton());
    public BoundryConfirmationContinueViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    public static BoundryConfirmationContinueViewModel GenerateVM() => new(PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<BoundryConfirmationContinueModal>(propertyDictionary);
    }
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<BoundryConfirmationContinueViewModel>, new()
    {
        InitialiseOptionalProperties(optionalProperties);
        // The key is optional, and without it the message keeps its earlier value. With "as
        // string", a value that is not a string sets the message to null instead of throwing.
        if (optionalProperties.ContainsKey("CommonDialogMessage"))
        {
            this.CommonDialogMessage = optionalProperties["CommonDialogMessage"] as string;
        }
        return await PreBakedMopupService.GetInstance().PushAsync<BoundryConfirmationContinueViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }
    private void OnOkButton()
    {
        // OK returns DefaultDefined = true, while Cancel returns an empty dictionary, so callers
        // must test for the key rather than read it directly.
        this.SafeCloseModal<BoundryConfirmationContinueModal>(new Dictionary<string, object>() { { "DefaultDefined", true } });
    }
    public string CommonDialogMessage
    {
        get => commonDialogMessage;
        set => SetProperty(ref commonDialogMessage, value);
    }

    private void OnCancelButton()
    {
        this.SafeCloseModal<BoundryConfirmationContinueModal>(new Dictionary<string, object>() { });
    }


}
