/*
 * Confirmation popup with a caller-supplied title and message. GeneratePopup reads both from the
 * property dictionary through Initialize and then pushes a ConfirmationCustomPopup bound to this
 * instance. Both buttons close it with a Status entry, true for OK and false for Cancel, so the
 * awaited result always carries an explicit answer.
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
using quasaBex.App.Shared.Services;


namespace Cyvarix.Crafting.ViewModels.Modals;

public class CustomConfirmationPoupViewModel : ViewModelPopupBase
{
    public IRelayCommand OkButtonCommand => new RelayCommand(() => OnOkButton());
    public IRelayCommand CancelButtonCommand => new RelayCommand(() => OnCancelButton());
    public CustomConfirmationPoupViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    /// <summary>
    /// Backing field for Message, despite its name.
    /// </summary>
    string _name;
    public string Message
    {
        get => _name;
        private set => SetProperty(ref _name, value);
    }
    /// <summary>
    /// Backing field for Title, whose property is declared below Initialize.
    /// </summary>
    string _title;

    public static CustomConfirmationPoupViewModel GenerateVM() => new(PreBakedMopupService.GetInstance());

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await this.GeneratePopup<ConfirmationCustomPopup>(propertyDictionary);
    }
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<CustomConfirmationPoupViewModel>, new()
    {
        // Uses its own Initialize, not InitialiseOptionalProperties, so only the two keys read
        // there affect this popup.
        Initialize(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<CustomConfirmationPoupViewModel, TPopupPage, Dictionary<string, object>>(modalVM: this);
    }
    void Initialize(Dictionary<string, object> parameters)
    {
        // Message comes from the CommonDialogMessage key, the same key the other confirmation
        // popups use.
        Message = parameters.GetValue<string>("CommonDialogMessage");
        // The title key is the literal text "Title", taken from nameof.
        Title = parameters.GetValue<string>(nameof(Title));
    }
    public string Title
    {
        get => _title;
        private set => SetProperty(ref _title, value);
    }

    private void OnOkButton()
    {
        // Unlike the DefaultDefined popups, both outcomes put a Status key in the result.
        this.SafeCloseModal<ConfirmationCustomPopup>(new Dictionary<string, object>() { { "Status", true } });
    }

    private void OnCancelButton()
    {
        this.SafeCloseModal<ConfirmationCustomPopup>(new Dictionary<string, object>() { { "Status", false } });
    }
}
