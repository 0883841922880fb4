/*
 * Drives a picker popup. A caller creates the view model, for example through GenerateVM, then
 * awaits GeneratePopup, which pushes the popup page bound to this instance. When the user picks a
 * PickerItem, the Selected command closes the popup and passes a dictionary that holds the item
 * under the "Selected" key.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.HelpView.ViewModels;
using quasaBex.App.Shared.Views;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;

namespace quasaBex.App.Shared.ViewModels;

public partial class PickerDialogViewModel : ViewModelPopupBase
{
    #region Constructor

    public PickerDialogViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    #endregion

    #region Properties

    public ICollection<PickerItem> Items { get; private set; }

    #endregion

    #region Commands

    /// <summary>
    /// Each read of this property builds a new RelayCommand instance.
    /// </summary>
    public IRelayCommand Selected => new RelayCommand<PickerItem>(OnSelected);

    #endregion

    #region Methods

    private void OnSelected(PickerItem item)
    {
        var propertyDictionary = new Dictionary<string, object>
        {
            { "Selected", item }
        };

        SafeCloseModal<PickerDialog>(propertyDictionary);
    }

    #endregion

    #region Private Methods

    public static PickerDialogViewModel GenerateVM()
    {
        var preBakedPopupService = PreBakedMopupService.GetInstance();

        return new PickerDialogViewModel(preBakedPopupService);
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await GeneratePopup<PickerDialog>(propertyDictionary);
    }

    /// <summary>
    /// The optional properties are applied to this instance first; then TPopupPage is pushed with
    /// this view model through the shared PreBakedMopupService, and the method awaits the
    /// dictionary that PushAsync returns.
    /// </summary>
    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<PickerDialogViewModel>, new()
    {
        InitialiseOptionalProperties(optionalProperties);

        var instance = PreBakedMopupService.GetInstance();

        return await instance.PushAsync<PickerDialogViewModel, TPopupPage, Dictionary<string, object>>(this);
    }

    #endregion
}
