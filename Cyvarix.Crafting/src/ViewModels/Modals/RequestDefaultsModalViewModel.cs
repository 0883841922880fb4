/*
 * Drives a modal that asks for default measurement units. The constructor preselects imperial or
 * metric from the UI culture's region suffix. The command updates two mutually exclusive flags,
 * and OK closes the modal with a result dictionary that marks defaults as defined and records the
 * chosen unit.
 */
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using System.Collections.Generic;
using System.Globalization;
using Cyvarix.Crafting.ViewModels.Extensions;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class RequestDefaultsModalViewModel : ViewModelPopupBase
{
    /// <summary>
    /// Each read builds a new command instance.
    /// </summary>
    public IRelayCommand OkButtonCommand =>
        new RelayCommand(() => { OnOkButton(); });

    public IRelayCommand SelectedMeasurementUnitCommand =>
        new RelayCommand<SelectedDefaultMeasurementUnitEnum>((selectedDefaultMeasurementUnitEnum) => { OnSelectedDefaultMeasurementUnit(selectedDefaultMeasurementUnitEnum); });

    /// <summary>
    /// OnSelectedDefaultMeasurementUnit sets both flags together, so after construction exactly one
    /// of them is true.
    /// </summary>
    private bool _isUnitMetricSelected;
    public bool IsUnitMetricSelected
    {
        get => _isUnitMetricSelected;
        private set => SetProperty(ref _isUnitMetricSelected, value);
    }

    private bool _isUnitImperialSelected;
    public bool IsUnitImperialSelected
    {
        get => _isUnitImperialSelected;
        private set => SetProperty(ref _isUnitImperialSelected, value);
    }

    public RequestDefaultsModalViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
        SetInitialDefaults();
    }

    private void SetInitialDefaults()
    {
        var cultureName = CultureInfo.CurrentUICulture.Name.ToLower();

        // Only the culture name's suffix matters. For example "en-US" gives US, "fr-CA" gives CA,
        // and "de-DE" or an empty name gives Other.
        switch (cultureName?.EndsWith("-us", true, CultureInfo.InvariantCulture) ?? false ? RegionTypes.US :
                cultureName?.EndsWith("-ca", true, CultureInfo.InvariantCulture) ?? false ? RegionTypes.CA : RegionTypes.Other)
        {
            case RegionTypes.US:
                {
                    OnSelectedDefaultMeasurementUnit(SelectedDefaultMeasurementUnitEnum.Imperial);
                    break;
                }
            // Canada shares the metric branch with every other region, so only US cultures start
            // on imperial.
            case RegionTypes.CA:
            default:
                {
                    OnSelectedDefaultMeasurementUnit(SelectedDefaultMeasurementUnitEnum.Metric);
                    break;
                }
        }
    }



    private void OnOkButton()
    {
        // The result always carries both defined flags as true. Units is "inch" when imperial is
        // selected and "mm" otherwise.
        SafeCloseModal<RequestDefaultsModal>(new Dictionary<string, object>
                    {
                        { ConstraintKeys.DefaultDefined, true },
                        { ConstraintKeys.CraftingDefaultDefined, true },
                        { "Units", IsUnitImperialSelected ? "inch" : "mm" }
                    });
    }

    private void OnSelectedDefaultMeasurementUnit(SelectedDefaultMeasurementUnitEnum selectedDefaultMeasurementUnitEnum)
    {
        // Both flags come from one enum value, so selecting one clears the other. A value that is
        // neither leaves both false.
        IsUnitMetricSelected = selectedDefaultMeasurementUnitEnum == SelectedDefaultMeasurementUnitEnum.Metric;
        IsUnitImperialSelected = selectedDefaultMeasurementUnitEnum == SelectedDefaultMeasurementUnitEnum.Imperial;
    }



    /// <summary>
    /// We are using the factory pattern here to create our ViewModel, so we can better control the lifecycle of the object
    /// </summary>
    /// <returns></returns>
    public static RequestDefaultsModalViewModel GenerateVM()
    {
        // Built with the shared PreBaked popup service, and the constructor preselects units.
        return new RequestDefaultsModalViewModel(PreBakedMopupService.GetInstance());
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await GeneratePopup<RequestDefaultsModal>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : PopupPage, IGenericViewModel<RequestDefaultsModalViewModel>, new()
    {
        // Optional properties are applied before the page is pushed.
        InitialiseOptionalProperties(optionalProperties);
        return await PreBakedMopupService.GetInstance().PushAsync<RequestDefaultsModalViewModel, TPopupPage, Dictionary<string, object>>(this);
    }
}
