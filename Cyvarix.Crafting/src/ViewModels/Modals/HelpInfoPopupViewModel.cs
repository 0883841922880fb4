/*
 * Backs a help-info popup whose OK command closes it. The constructor is protected, so instances
 * come from GenerateVM, which uses the shared popup service. GeneratePopup applies optional
 * properties before pushing the page. CanCloseDialog always allows closing.
 */
using Cyvarix.Crafting.Views.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class HelpInfoPopupViewModel : ViewModelPopupBase
{
    public ICommand OkButtonCommand { get; set; }

    protected HelpInfoPopupViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
        OkButtonCommand = new Command(OnOkClicked);
    }

    void OnOkClicked(object obj)
    {
        SafeCloseModal<HelpInfoPopup>();
    }

    public bool CanCloseDialog()
    {
        return true;
    }

    public static HelpInfoPopupViewModel GenerateVM()
    {
        return new HelpInfoPopupViewModel(PreBakedMopupService.GetInstance());
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await GeneratePopup<HelpInfoPopup>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : PopupPage, IGenericViewModel<HelpInfoPopupViewModel>, new()
    {
        // Properties are applied before the push so the page binds to them from the start.
        InitialiseOptionalProperties(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<HelpInfoPopupViewModel, TPopupPage, Dictionary<string, object>>(this);
    }
}
