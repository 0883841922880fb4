/*
 * Backs a stitch browser for one machine: LoadStitches fills SewingResources from the repository
 * and selects the first stitch, after which the next, previous and tap commands keep
 * SelectedItemIndex, SelectedResourceItem and IsLastItem in step and log a view event. The change
 * hook on SelectedResourceItem moves the IsSelected flag from the old choice to the new one.
 */
using quasaBex.App.Shared.Helpers;
using quasaBex.SewingAssistant.Models;
using quasaBex.App.Shared.Utility;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class StitchesViewModel : ViewModelBase
{
    /// <summary>
    /// Copy of SewingResources.Count taken after each successful load; the navigation bounds read
    /// this value instead of the collection.
    /// </summary>
    int itemsCount;
    public ObservableRangeCollection<ISewingResource> SewingResources { get; set; } = new ObservableRangeCollection<ISewingResource>();
    private readonly IStitchRepository _stitchRepositry;

    [ObservableProperty]
    bool isLastItem;

    [ObservableProperty]
    ISewingResource selectedResourceItem;

    [ObservableProperty]
    int selectedItemIndex;

    [ObservableProperty]
    string selectedMachineName;

    public StitchesViewModel(
        INavigationService navigationService,
        IStitchRepository stitchRepository,
        IAnalytics analytics) : base(analytics, navigationService)
    {
        _stitchRepositry = stitchRepository;
    }

    /// <summary>
    /// Resets the machine name, index and last-item flag before awaiting the repository; on a null
    /// or empty result it returns 0 without replacing SewingResources or itemsCount.
    /// </summary>
    public async Task<int> LoadStitches(string machineId, string machineName)
    {
        SelectedMachineName = machineName;
        SelectedItemIndex = 0;
        IsLastItem = false;

        var items = await _stitchRepositry.GetStitchByMachineID(machineId);

        if (items == null || !items.Any()) { return 0; }

        SewingResources.ReplaceRange(items);
        itemsCount = SewingResources.Count;

        var viewportSize = DisplayUtility.ViewportSize;

        // The first stitch is selected when there are stitches (DisplayUtility always knows a viewport size).
        if (itemsCount > 0)
        {
            SelectedResourceItem = SewingResources[0];
            SewingResources[0].IsSelected = true;
        }

        return itemsCount;
    }

    public void TriggerStitchesViewEvent(string selectedStitch)
    {
        if (!string.IsNullOrEmpty(SelectedMachineName))
        {
            Analytics.TrackEvent("sewing_stitches_item_viewed", new Dictionary<string, object>()
            {
                { "stitch_name", selectedStitch },
                { "machine_name", SelectedMachineName },
            });
        }
    }

    [RelayCommand]
    public void ShowNextResourceItem()
    {
        if (SelectedItemIndex < itemsCount - 1)
        {
            // The pre-increment writes the new index through the generated property and then reads
            // that item; with 3 items and index 1 it moves to 2 and IsLastItem becomes true.
            SelectedResourceItem = SewingResources[++SelectedItemIndex];
            IsLastItem = SelectedItemIndex == itemsCount - 1;
            TriggerStitchesViewEvent(SelectedResourceItem.Name);
        }
    }

    [RelayCommand]
    public void ShowPreviousResourceItem()
    {
        if (SelectedItemIndex > 0)
        {
            SelectedResourceItem = SewingResources[--SelectedItemIndex];
            // Stepping back from any index leaves at least one item after it, so the last-item
            // flag is always cleared.
            IsLastItem = false;
            TriggerStitchesViewEvent(SelectedResourceItem.Name);
        }
    }

    [RelayCommand]
    public void SewingResourceItemSelected(ISewingResource selectedSewingResource)
    {
        // Looks the item up by reference, since == on an interface type compares references; First
        // throws if the item is not in SewingResources.
        SelectedItemIndex = SewingResources
            .Select((item, index) => new { Accessory = item, Index = index })
            .First(item => item.Accessory == selectedSewingResource).Index;

        SelectedResourceItem = selectedSewingResource;

        IsLastItem = SelectedItemIndex == itemsCount - 1;

        TriggerStitchesViewEvent(SelectedResourceItem.Name);
    }

    partial void OnSelectedResourceItemChanged(ISewingResource oldValue, ISewingResource newValue)
    {
        if (oldValue is not null)
        {
            oldValue.IsSelected = false;
        }

        if (newValue is not null)
        {
            newValue.IsSelected = true;
        }
    }


}
