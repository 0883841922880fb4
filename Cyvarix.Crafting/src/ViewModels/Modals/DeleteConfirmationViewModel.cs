/*
 * Delete confirmation popup. GeneratePopup applies the caller's optional properties and pushes a
 * DeleteConfrimationModal bound to this instance, then awaits the dictionary it closes with.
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

public class DeleteConfirmationViewModel : ViewModelPopupBase
{
    public IRelayCommand OkButtonCommand => new RelayCommand(() => OnOkButton());
    public IRelayCommand CancelButtonCommand => new RelayCommand(() => OnCancelButton());
    public DeleteConfirmationViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    public static DeleteConfirmationViewModel GenerateVM() => new(PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<DeleteConfrimationModal>(propertyDictionary);
    }
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<DeleteConfirmationViewModel>, new()
    {
        // Applied before the push, so the page sees the values as soon as it appears.
        InitialiseOptionalProperties(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<DeleteConfirmationViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }

    private void OnOkButton()
    {
        // Confirming returns DefaultDefined = true, while cancelling returns an empty dictionary.
        // A caller therefore treats a missing key as "do not delete".
        this.SafeCloseModal<DeleteConfrimationModal>(new Dictionary<string, object>() { { "DefaultDefined", true } });
    }
    private void OnCancelButton()
    {
        this.SafeCloseModal<DeleteConfrimationModal>(new Dictionary<string, object>() { });
    }

}
