/*
 * View model for a list of tips and FAQs for the selected sewing machine. The constructor stores
 * its services and starts looking up the selected machine. It also fills the coach marks unless
 * the tips walkthrough is already marked as seen. LoadFAQs fetches the FAQs for a machine ID,
 * keeps them locally and hands them to the FAQ service, then reruns the search for the current
 * Query. PerformSearch refills the visible list and sets the current FAQ according to the layout.
 * In a non-compact layout the current item is highlighted in place; in a compact layout, tapping
 * an item opens a details page instead.
 */
using quasaBex.SewingAssistant.Views;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class FAQViewModel : ViewModelBase
{
    [ObservableProperty] private bool isContentAvailable;
    [ObservableProperty] private string query;
    [ObservableProperty] private string username;
    [ObservableProperty] private FAQ currentFAQ;
    private readonly IFAQService _FAQService;
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    private readonly IMachineRepository _machineRepository;
    private readonly ISewingWalkthrough _sewingWalkthrough;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public Machine SelectedMachine { get; set; }

    /// <summary>
    /// Dismissing the coach marks records the walkthrough as seen, so the constructor skips loading
    /// them the next time this view model is built.
    /// </summary>
    public ICommand CoachMarkDismissed => new AsyncRelayCommand(CoachMarkDismiss);

    private Task CoachMarkDismiss()
    {
        _walkthroughPreference.TipsAndTricksWalkthrough = true;
        return Task.CompletedTask;
    }
    
    public ObservableRangeCollection<FAQ> FAQs { get; set; } = new ObservableRangeCollection<FAQ>();
    
    public List<FAQ> AllFAQs { get; set; } = new List<FAQ>();
    
    public ObservableRangeCollection<CoachMarkItem> CoachMarkItems { get; set; } = new();
    

    public FAQViewModel(
        INavigationService navigationService, 
        IMachineRepository machineRepository, 
        ISettingsService settingsService,
        IFAQService fAQService, 
        IAnalytics analytics,
        ISewingWalkthrough sewingWalkthrough,
        IWalkthroughPreference walkthroughPreference) : base(analytics,
        navigationService)
    {
        _FAQService = fAQService;
        _navigationService = navigationService;
        _settingsService = settingsService;
        _machineRepository = machineRepository;
        _sewingWalkthrough = sewingWalkthrough;
        _walkthroughPreference = walkthroughPreference;
        Query = "";
        
        // This call is not awaited, so SelectedMachine stays null until the lookup finishes; the
        // analytics calls guard against this with SelectedMachine?.Name.
        InitializeAsync(settingsService.SelectedMachineId);
        
        if (!_walkthroughPreference.TipsAndTricksWalkthrough)
        {
            CoachMarkItems.ReplaceRange(_sewingWalkthrough.TipsAndTricksWalkthroughItems);
        }
    }

    /// <summary>
    /// Runs after CurrentFAQ is set. It clears IsSelected on the old item and sets it on the new
    /// one, but only outside the compact layout, where the list and the details are shown side by
    /// side.
    /// </summary>
    partial void OnCurrentFAQChanged(FAQ oldValue, FAQ newValue)
    {
        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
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
    }

    private async Task InitializeAsync(string machineId)
    {
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                SelectedMachine = await _machineRepository.GetMachineByID(machineId);
            }
            catch (Exception exc)
            {
                // A failed lookup is only logged; SelectedMachine keeps its previous value, which
                // is null on first load.
                Console.WriteLine(exc.ToString());
            }
        }
    }

    public async Task<int> LoadFAQs(string machineId)
    {
            var result = await _FAQService.GetFAQByMachineID(machineId);
            AllFAQs = result;
            // The service receives the same list instance before the search below runs.
            _FAQService.FAQs = AllFAQs;
        
                // FAQSearchAsync queues the search on the main thread and returns at once. The
                // count returned below is therefore AllFAQs.Count, and FAQs may not be refilled
                // yet.
                await FAQSearchAsync(Query);
                
                Username =  _settingsService.UserName;
            

        return AllFAQs.Count;



    }

    [RelayCommand]
    private async Task TapFAQItemAsync(FAQ faq)
    {
        // The view event is skipped when no machine name is known, but the item is still selected.
        if (!string.IsNullOrEmpty(SelectedMachine?.Name))
        {
            TriggerTipsViewEvent(faq.Name, SelectedMachine.Name);
        }
        CurrentFAQ = faq;
        
        // In a compact layout the tapped item is passed under the key "faq" to the details page.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            var param = new Dictionary<string, object>()
            {
                { "faq", faq },
            };
            await _navigationService.NavigateAsync(nameof(FAQDetailsPage), param);
        }
    }

    [RelayCommand]
    private async Task FAQSearchAsync(string searchQuery)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
           await PerformSearch(searchQuery);
        });
    }

    public async Task PerformSearch(string searchQuery)
    {
        // An empty or whitespace query shows every loaded FAQ and sends no search event.
        if (string.IsNullOrWhiteSpace(searchQuery))
        {
            FAQs.Clear();
            FAQs.AddRange(AllFAQs);
        }
        else
        {
            if (!string.IsNullOrEmpty(SelectedMachine?.Name))
            {
                TriggerTipsSearchEvent(SelectedMachine.Name);
            }
            var results = await _FAQService.FAQSearch(searchQuery);
            FAQs.Clear();
            FAQs.AddRange(results);
        }

        // For example, a non-compact layout with three results makes the first result current,
        // which marks it selected through OnCurrentFAQChanged. No results hides the content and
        // clears the selection.
        if (FAQs != null && FAQs.Count > 0)
        {
            IsContentAvailable = true;

            if (DisplayUtility.ViewportSize != ViewportSize.Compact)
            {
                CurrentFAQ = FAQs.First();
            }
            else
            {
                CurrentFAQ = null;
            }
        }
        else
        {
            IsContentAvailable = false;
            CurrentFAQ = null;
        }
    }
    
    /// <summary>
    /// Sends the tip name with the machine name; TapFAQItemAsync calls this only when a machine
    /// name is known.
    /// </summary>
    public void TriggerTipsViewEvent(string tipsItem, string selectedMachine)
    {
        var analyticsData = new Dictionary<string, object>()
        {
            { "tip_name", tipsItem }, 
            { "machine_name", selectedMachine },
        };
            
        Analytics.TrackEvent("sewing_tips_and_tricks_item_viewed", analyticsData);
    }
    
    /// <summary>
    /// Only the machine name is sent; the search text itself is not included.
    /// </summary>
    public void TriggerTipsSearchEvent(string selectedMachine)
    {
        var analyticsData = new Dictionary<string, object>()
        {
            { "machine_name", selectedMachine },
        };
        
        Analytics.TrackEvent("tips_search", analyticsData);
    }
}
