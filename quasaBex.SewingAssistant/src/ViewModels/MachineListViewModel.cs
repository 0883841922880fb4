/*
 * Loads machines that have not yet been chosen (Selected below 1), sorts them by a fixed brand
 * ranking and then by name, and shows them one page at a time, both as a flat list and as brand
 * groups. The constructor starts LoadDataAsync without awaiting it. LoadMachinesAsync fills the
 * first page, the LoadMore command appends further pages, and the shared startIndex records how
 * far paging has reached. Selecting a machine reveals the add button. AddMachineAsync saves the
 * choice, navigates away, then downloads the machine's PDFs. The walkthrough preference flags
 * decide which coach marks appear and are set as each one is dismissed.
 */
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace quasaBex.SewingAssistant.ViewModels;

    public partial class MachineListViewModel : ViewModelBase, INavigationParameterReceiver
    {

        private readonly IMachineRepository _machineRepo;
        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        private readonly IDataServices _dataServices;
        private readonly ISewingWalkthrough _sewingWalkthrough;
        private readonly IWalkthroughPreference _walkthroughPreference;
        private int coachMarkItemsCount;
        [ObservableProperty]
        private int _currentCoachMarkIndex;
        [ObservableProperty]
        Machine selectedMachine;
        [ObservableProperty]
        bool addButtonVisibility;
        public Machine QueriedMachine { get; set; }
        [ObservableProperty]
        string username;
        [ObservableProperty]
        bool isLoading;
        [ObservableProperty]
        bool isNavLoading;
        /// <summary>
        /// Rank used for sorting; a manufacturer missing from this map gets int.MaxValue, so it
        /// sorts after all three listed brands and then by name.
        /// </summary>
        public Dictionary<string, int> customOrder = new() { { "Husqvarna Viking", 1 }, { "Pfaff", 2 }, { "Singer", 3 } };
        private bool shouldNavigateBack = true;
        //Coachmark
        [ObservableProperty]
        bool isWalkthroughVisible;
        [ObservableProperty]
        bool _isTransparentLayoutVisible;
        /// <summary>
        /// Count of sorted machines already handed to the UI. LoadMachinesAsync, LoadMore and
        /// FilterMachineAsync all update it, and LoadMore stops once it reaches MachineList.Count.
        /// </summary>
        private int startIndex;
        public List<Machine> MachineList = new();
        public ObservableRangeCollection<MachineGroup> GroupedMachineData { get; set; } = new();
        public ObservableRangeCollection<Machine> MachineData { get; set; } = new();
        public ObservableRangeCollection<Machine> MachineDataVikings { get; set; } = new();
        public ObservableRangeCollection<CoachMarkItem> CoachMarkItems { get; set; } = new();
        /// <summary>
        /// Expression-bodied, so each read of this property creates a new command object; the same
        /// holds for CoachMarkDismissed.
        /// </summary>
        public ICommand Select => new AsyncRelayCommand<Machine>(SelectMachine);
        public ICommand CoachMarkDismissed => new AsyncRelayCommand(CoachMarkDismiss);
        /// <summary>
        /// Page size, set to 10 on extended viewports and 15 otherwise.
        /// </summary>
        private int machineCount = 10;
        public MachineListViewModel(
            IMachineRepository machineRepository, 
            INavigationService navigationService,
            ISettingsService settingsService, 
            IAnalytics analytics, 
            IDataServices dataServices, 
            ISewingWalkthrough sewingWalkthrough, 
            IWalkthroughPreference walkthroughPreference) : base(analytics, navigationService)
        {
            _machineRepo = machineRepository;
            _settingsService = settingsService;
            _navigationService = navigationService;
            _dataServices = dataServices;
            _sewingWalkthrough = sewingWalkthrough;
            _walkthroughPreference = walkthroughPreference;
            Username = _settingsService.UserName;
            LoadDataAsync();
            if (!_walkthroughPreference.AddMachineWalkthrough)
            {
                IsWalkthroughVisible = true;
                IsTransparentLayoutVisible = true;
            }
            if (DisplayUtility.ViewportSize == ViewportSize.Extended)
            {
                machineCount = 10;
            }
            else
            {
                machineCount = 15;
            }
            if (!_walkthroughPreference.AddMachineWalkthrough)
            {
                // First phase of the walkthrough: the first two walkthrough items are shown until
                // the first dismissal sets AddMachineWalkthrough.
                CoachMarkItems.ReplaceRange(_sewingWalkthrough.AddMachineWalkthroughItems.GetRange(0, 2));
            }
            else if (!_walkthroughPreference.AddMachineButtonWalkthrough)
            {
                // Second phase: only the item at index 2, which belongs to the add-machine button,
                // is shown until AddMachineButtonWalkthrough is set.
                CoachMarkItems.ReplaceRange(new List<CoachMarkItem>() { _sewingWalkthrough.AddMachineWalkthroughItems[2] });
            }
        }

        public async Task LoadDataAsync()
        {
            await LoadMachinesAsync();
            // Collection and loading flags feed the UI, so they are updated on the main thread;
            // non-extended viewports get a second page straight away.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (DisplayUtility.ViewportSize != ViewportSize.Extended)
                {
                    LoadMore.Execute(null);
                    IsLoading = false;
                }
                else
                {
                    IsLoading = false;
                }
            });
        }

        public async Task LoadMachinesAsync()
        {
            IsLoading = true;
            var machines = await _machineRepo.GetAll();
            MachineList = machines.Where(m => m.Selected < 1).ToList();
            // Ordering runs before the Viking rename below, so machines stored as "Viking" sort as
            // an unlisted brand.
            var brands = MachineList.OrderBy(m => customOrder.ContainsKey(m.Manufacturer) ? customOrder[m.Manufacturer] : int.MaxValue).ThenBy(m => m.Name);
            // Take never reaches past the end. With 23 machines, a page of 15 and startIndex 0,
            // this takes 15; the next LoadMore takes Min(15, 8) = 8.
            var machinesToDisplay = brands.Skip(startIndex).Take(Math.Min(machineCount, MachineList.Count - startIndex)).ToList();
            MachineData.ReplaceRange(machinesToDisplay);
            machinesToDisplay.Where(m => m.Manufacturer == "Viking").ToList().ForEach(m => m.Manufacturer = "Husqvarna Viking");
            var groupedMachinesToDisplay = new List<MachineGroup>();
            // Groups are only built for Singer, Husqvarna Viking and Pfaff, in that order;
            // machines of any other brand appear in MachineData but in no group.
            if (machinesToDisplay.Where(m => m.Manufacturer == "Singer").ToList().Count > 0)
                groupedMachinesToDisplay.Add(new MachineGroup("Singer", machinesToDisplay.Where(m => m.Manufacturer == "Singer").ToList()));
            if (machinesToDisplay.Where(m => m.Manufacturer == "Husqvarna Viking").ToList().Count > 0)
                groupedMachinesToDisplay.Add(new MachineGroup("Husqvarna Viking", machinesToDisplay.Where(m => m.Manufacturer == "Husqvarna Viking").ToList()));
            if (machinesToDisplay.Where(m => m.Manufacturer == "Pfaff").ToList().Count > 0)
                groupedMachinesToDisplay.Add(new MachineGroup("Pfaff", machinesToDisplay.Where(m => m.Manufacturer == "Pfaff").ToList()));
            GroupedMachineData.ReplaceRange(groupedMachinesToDisplay);
            // Advances by the number actually taken, so LoadMore continues from the first machine
            // not yet shown.
            startIndex += machinesToDisplay.Count;
        }
        public ICommand LoadMore => new Command(() =>
        {
            if (startIndex < MachineList.Count)
            {
                var brands = MachineList.OrderBy(m => customOrder.ContainsKey(m.Manufacturer) ? customOrder[m.Manufacturer] : int.MaxValue).ThenBy(m => m.Name);
                var machinesToDisplay = brands.Skip(startIndex).Take(Math.Min(machineCount, MachineList.Count - startIndex)).ToList();
                machinesToDisplay.Where(m => m.Manufacturer == "Viking").ToList().ForEach(m => m.Manufacturer = "Husqvarna Viking");
                var groupedMachinesToDisplay = new List<MachineGroup>();
                if (machinesToDisplay.Where(m => m.Manufacturer == "Singer").ToList().Count > 0)
                    groupedMachinesToDisplay.Add(new MachineGroup("Singer", machinesToDisplay.Where(m => m.Manufacturer == "Singer").ToList()));
                if (machinesToDisplay.Where(m => m.Manufacturer == "Husqvarna Viking").ToList().Count > 0)
                    groupedMachinesToDisplay.Add(new MachineGroup("Husqvarna Viking", machinesToDisplay.Where(m => m.Manufacturer == "Husqvarna Viking").ToList()));
                if (machinesToDisplay.Where(m => m.Manufacturer == "Pfaff").ToList().Count > 0)
                    groupedMachinesToDisplay.Add(new MachineGroup("Pfaff", machinesToDisplay.Where(m => m.Manufacturer == "Pfaff").ToList()));
                // AddRange appends new group objects, so a brand whose machines span two pages
                // appears as two separate groups with the same title.
                GroupedMachineData.AddRange(groupedMachinesToDisplay, NotifyCollectionChangedAction.Add);
                MachineData.AddRange(machinesToDisplay, NotifyCollectionChangedAction.Add);
                // Advances by the full page size, not the number taken. With 23 machines,
                // startIndex goes from 15 to 30 after the last page, which still stops further
                // loads.
                startIndex += machineCount;
            }
        });
        [RelayCommand]
        private async Task ScanQrCodeAsync()
        {
            Preferences.Set("MachineSetupCompleted", true);
            await _navigationService.NavigateAsync("QRScannerPage");
        }

        [RelayCommand]
        private Task SelectMachineAsync(Machine selectedMachine)
        {
            SelectedMachine = selectedMachine;
            // The add button only appears for machines not yet chosen (Selected == 0).
            if (selectedMachine.Selected == 0)
                AddButtonVisibility = true;
            else
                AddButtonVisibility = false;
            return Task.CompletedTask;
        }

        [RelayCommand]
        private async Task BackBtnPressedAsync()
        {
            await _navigationService.PopModalAsync();
        }

        [RelayCommand]
        private async Task<Task> FilterMachineAsync(string Brand)
        {
            if (Brand != "All")
            {
                var machinesToDisplay = MachineList.Where(m => m.Manufacturer == Brand);
                MachineData.Clear();
                MachineData.AddRange(machinesToDisplay, NotifyCollectionChangedAction.Add);
            }
            else
            {
                MachineData.Clear();
                MachineData.AddRange(MachineList, NotifyCollectionChangedAction.Add);
            }
            startIndex = MachineList.Count;
            return Task.CompletedTask;
        }
        /// <summary>
        /// The first dismissal closes the two-item intro; any later dismissal marks the add-button
        /// coach mark as seen.
        /// </summary>
        private Task CoachMarkDismiss()
        {
            IsWalkthroughVisible = false;
            IsTransparentLayoutVisible = false;
            if (!_walkthroughPreference.AddMachineWalkthrough)
            {
                _walkthroughPreference.AddMachineWalkthrough = true;
                return Task.CompletedTask;
            }
            _walkthroughPreference.AddMachineButtonWalkthrough = true;
            return Task.CompletedTask;

        }
        /// <summary>
        /// Until the add-button coach mark has been seen, selecting re-targets the coach marks to
        /// it. IsActive is set only on the picked machine, and the add button shows whatever its
        /// Selected value is.
        /// </summary>
        private Task SelectMachine(Machine? selectedMachine)
        {
            if (!_walkthroughPreference.AddMachineButtonWalkthrough)
                CoachMarkItems.ReplaceRange(new List<CoachMarkItem>() { _sewingWalkthrough.AddMachineWalkthroughItems[2] });
            foreach (var machine in MachineList)
            {
                machine.IsActive = (machine == selectedMachine);
            }
            SelectedMachine = selectedMachine;
            AddButtonVisibility = true;
            return Task.CompletedTask;
        }
        [RelayCommand]
        private async Task ReqMachineAsync()
        {
            await _navigationService.NavigateAsync("MachineFeedbackModelPage");
        }

        [RelayCommand]
        private async Task AddMachineAsync()
        {
            // Requires SelectedMachine to be set. Dereferencing it below throws if nothing was
            // picked.
            IsNavLoading = true;
            var navigationParameters = new Dictionary<string, object>();
            navigationParameters.Add("SelectedMachine", SelectedMachine);
            // Marks the machine chosen and saves it through the repository, so the Selected < 1
            // filter leaves it out on the next load.
            SelectedMachine.Selected = 1;
            await _machineRepo.UpdateMachineSelectedStatus(SelectedMachine);
            _settingsService.SelectedMachineId = SelectedMachine.ID;
            TriggerAddMachineEvent(SelectedMachine.Name);
            // Defaults to true. OnNavigatedTo can switch it so the app goes to HomePage instead of
            // popping back.
            if (shouldNavigateBack)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                await _navigationService.NavigateAsync("HomePage");
                // Removing the previous page keeps back navigation from returning to this list.
                _navigationService.RemovePreviousPage();
            }
            // Downloads run after navigation but are awaited, so the loading flag and the
            // selection below are only reset once they finish.
            await Task.Run(async () =>
            {
                NetworkAccess accessType = Connectivity.Current.NetworkAccess;
                bool fileExists = _dataServices.IsPdfFileExist(SelectedMachine.UserManual);
                // The user manual is fetched only when it has a file name, is not already stored,
                // and the device has internet access.
                if (!string.IsNullOrEmpty(SelectedMachine.UserManual) && !fileExists && accessType == NetworkAccess.Internet)
                {
                    await _dataServices.FetchPdfAsync(SelectedMachine.UserManual, SelectedMachine.UserManualUrl);
                }
                if (!string.IsNullOrEmpty(SelectedMachine.DesignBooklet))
                {
                    bool fileExists2 = _dataServices.IsPdfFileExist(SelectedMachine.DesignBooklet);
                    if (!fileExists2 && accessType == NetworkAccess.Internet)
                    {
                        // The design booklet URL is built from a fixed base address plus the
                        // booklet's file name.
                        await _dataServices.FetchPdfAsync(SelectedMachine.DesignBooklet, "https://cdn.sewing-assets.example/" + SelectedMachine.DesignBooklet);
                    }
                }
            });
            // Clears the selection and hides the add button so the view is in its unselected state
            // if shown again.
            SelectedMachine = null;
            AddButtonVisibility = false;
            IsNavLoading = false;
        }

        public void TriggerMachineListPageViewEvent()
        {
            // Records a page view under the "sewing_add_machine" page name.
            Analytics.TrackEvent("page_view", new Dictionary<string, object>
            {
                { "page_name", "sewing_add_machine" }
            });
        }

        public void TriggerAddMachineEvent(string selectedMachine)
        {
            // Reports the added machine by its display name; AddMachineAsync calls this before
            // navigating.
            Analytics.TrackEvent("sewing_machine_added", new Dictionary<string, object>
            {
                { "machine_name", selectedMachine }
            });
        }

        public void TriggerMachineSearchEvent()
        {
            // Sends the search event with no parameters.
            Analytics.TrackEvent("sewing_machine_searched", null);
        }

        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            if (parameters.ContainsKey("shouldNavigateBack"))
            {
                // The key is optional, and its value must be a bool or the cast throws.
                shouldNavigateBack = (bool)parameters["shouldNavigateBack"];
            }
        }
    }
