/*
 * View model for a one-button error popup. A caller builds it with GenerateVM and passes a
 * property dictionary to GeneratePopup, which pushes a BladeErrorModal page bound to this instance
 * and awaits the dictionary the popup hands back when it closes.
 */
using System.Collections.Generic;
using Mopups.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.CSharp.Interfaces;
using Mopups.PreBaked.Services;
using Mopups.Services;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views.Modals;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Microsoft.Maui;

namespace Cyvarix.Crafting.ViewModels.Modals;

public  class BladeErrorModalViewModel : ViewModelPopupBase
{
    public IRelayCommand OkButtonCommand => new RelayCommand(() => OnOkButton());

    public BladeErrorModalViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    /// <summary>
    /// Takes the PreBakedMopupService singleton directly, so a caller needs no service provider to
    /// build the view model.
    /// </summary>
    public static BladeErrorModalViewModel GenerateVM() => new(PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<BladeErrorModal>(propertyDictionary);
    }
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<BladeErrorModalViewModel>, new()
    {
        // Runs before the push, so the optional values are already on this instance when the page
        // is shown.
        InitialiseOptionalProperties(optionalProperties);   
        return await PreBakedMopupService.GetInstance().PushAsync<BladeErrorModalViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }
    private void OnOkButton()
    {
        // OK closes the popup with DefaultDefined set to true in the result dictionary.
        this.SafeCloseModal<BladeErrorModal>(new Dictionary<string, object>() { { "DefaultDefined", true } });
    }
}
