/*
 * Drives a one-at-a-time accessory viewer for a single sewing machine. LoadAccessories fills
 * SewingResources from the repository and resets the position. The next, previous and
 * direct-selection commands then move SelectedItemIndex and SelectedResourceItem together and log
 * an analytics event for each item viewed. itemsCount caches the loaded count and bounds
 * navigation, so LoadAccessories must run before the commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class AccessoriesViewModel : ViewModelBase
{
    /// <summary>
    /// Set only when a load returns items; a null or empty result returns 0 before ReplaceRange, so
    /// the collection and this count keep their previous values.
    /// </summary>
    private int itemsCount;
    private readonly IAccessoryRepository _accessoryRepository;

    [ObservableProperty]
    private bool isLastItem;

    [ObservableProperty]
    private int selectedItemIndex;

    [ObservableProperty]
    private ISewingResource? selectedResourceItem;

    [ObservableProperty]
    private string selectedMachineName;

    #region Constructor

    public AccessoriesViewModel(INavigationService navigationService, IAccessoryRepository accessoryRepository, IAnalytics analytics): base(analytics, navigationService)
    {
        _accessoryRepository = accessoryRepository;
    }

    #endregion

    #region Public Methods

    public async Task<int> LoadAccessories(string machineId, string machineName)
    {
        SelectedMachineName = machineName;
        SelectedItemIndex = 0;
        IsLastItem = false;
  
        var sewingResources = await _accessoryRepository.GetAccessoryByMachineID(machineId);

        if (sewingResources == null || !sewingResources.Any())
        {
            return 0;
        }

        SewingResources.ReplaceRange(sewingResources);

        itemsCount = SewingResources.Count;
        if (itemsCount > 0)
        {
            var viewportState = quasaBex.App.Shared.Utility.DisplayUtility.ViewportSize;
            // Compact viewports get no preselected item. Larger ones clear every flag and then
            // select the first item.
            if (!viewportState.Equals(quasaBex.App.Shared.Utility.ViewportSize.Compact))
            {
                foreach (var item in SewingResources)
                {
                    item.IsSelected = false;
                }

                // Set directly because if SewingResources[0] already is SelectedResourceItem, the
                // assignment below raises no change hook and the flag just cleared would stay
                // false.
                SewingResources[0].IsSelected = true;
                SelectedResourceItem = SewingResources[0];
            }
        }

        return itemsCount;
    }

    [RelayCommand]
    public void TriggerAccessoryViewEvent(string selectedStitch)
    {
        // No event is sent until a load has supplied a machine name.
        if (!string.IsNullOrEmpty(SelectedMachineName))
        {
            Analytics.TrackEvent("sewing_accessories_item_viewed", new Dictionary<string, object>()
            {
                {"accessory_name", selectedStitch},
                {"machine_name", SelectedMachineName}
            });
        }
    }

    [RelayCommand]
    public void ShowNextResourceItem()
    {
        // With 3 items, index 1 moves to 2 and IsLastItem becomes true; at index 2 the call does
        // nothing.
        if (SelectedItemIndex < itemsCount - 1)
        {
            SelectedResourceItem = SewingResources[++SelectedItemIndex];
            IsLastItem = SelectedItemIndex == itemsCount - 1;
            TriggerAccessoryViewEvent(SelectedResourceItem.Name);
        }
    }

    [RelayCommand]
    public void ShowPreviousResourceItem()
    {
        if (SelectedItemIndex > 0)
        {
            SelectedResourceItem = SewingResources[--SelectedItemIndex];
            IsLastItem = false;
            TriggerAccessoryViewEvent(SelectedResourceItem.Name);
        }
    }

    [RelayCommand]
    public void SewingResourceItemSelected(ISewingResource selectedSewingResource)
    {
        // Finds the position by reference comparison; First throws InvalidOperationException if
        // the item is not in SewingResources.
        SelectedItemIndex = SewingResources.Select((item, index) => new { Accessory = item, Index = index })
            .First(item => item.Accessory == selectedSewingResource)
            .Index;

        SelectedResourceItem = selectedSewingResource;
        IsLastItem = SelectedItemIndex == itemsCount - 1;

        TriggerAccessoryViewEvent(SelectedResourceItem.Name);
    }

    #endregion

    #region EventHandling

    /// <summary>
    /// Generated hook runs only when the reference changes, moving the IsSelected flag from the old
    /// item to the new one.
    /// </summary>
    partial void OnSelectedResourceItemChanged(ISewingResource? oldValue, ISewingResource? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }
        if (newValue != null)
        {
            newValue.IsSelected = true;
        }
    }

    #endregion

    #region Properties

    public ObservableRangeCollection<ISewingResource> SewingResources
    {
        get;
        set;
    } = new();

    #endregion

}
