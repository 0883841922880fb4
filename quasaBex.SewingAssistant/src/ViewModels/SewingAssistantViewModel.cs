/*
 * Drives a sewing settings screen where the user picks a fabric and then a technique for a
 * machine, and sees the accessory settings, video and steps for that pair. Fabric lists come from
 * LoadFabrics or LoadFabricsByTechnique, which also record the machine id later used for technique
 * details. Picking a fabric resets the technique and fills Techniques, and picking a technique
 * loads its details and parses the accessory settings from JSON. Repository calls start from the
 * constructor and property setters without being awaited, so results reach the bound collections
 * and properties when they complete. Most load failures are swallowed; only technique detail
 * lookups show a message through SewingError.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class SewingAssistantViewModel : ViewModelBase
{
    private readonly IMachineRepository _machineRepository;
    private readonly IFabricRepository _fabricRepository;
    private readonly ITechniqueRepository _techniqueRepository;
    private readonly ISettingsService _settingsService;
    private readonly IWalkthroughPreference _walkthroughPreference;
    private readonly ISewingWalkthrough _sewingWalkthrough;

    private SelectionData? _selectedFabric;
    private SelectionData? _selectedTechnique;
    private string? _sewingError;

    public SelectionData? SelectedFabric
    {
        get => _selectedFabric;
        set
        {
            // A new fabric resets everything downstream. Accessories and error are cleared, and
            // the technique is set to null through its own setter, so its detail lookup returns
            // early. The extra notifications refresh the bindings, and OnFabricSelected then
            // starts loading the technique list without being awaited.
            if (_selectedFabric != value)
            {
                _selectedFabric = value;
                OnPropertyChanged(nameof(SelectedFabric));
                AccessoriesSettings.Clear();
                SewingError = null;
                SelectedTechnique = null;

                OnPropertyChanged(nameof(SewingError));
                OnPropertyChanged(nameof(AccessoriesSettings));
                OnPropertyChanged(nameof(SelectedTechnique));
                OnFabricSelected();
            }
        }
    }

    public SelectionData? SelectedTechnique
    {
        get => _selectedTechnique;
        set
        {
            if (_selectedTechnique != value)
            {
                _selectedTechnique = value;
                OnPropertyChanged(nameof(SelectedTechnique));
                // The returned Task is not awaited, so the setter finishes before the details
                // arrive.
                OnTechniqueSelected();
            }
        }
    }

    public string? SewingError
    {
        get => _sewingError;
        set
        {
            if (_sewingError != value)
            {
                _sewingError = value;
                OnPropertyChanged(nameof(SewingError));
            }
        }
    }

    public Machine? SelectedMachine { get; set; }
    /// <summary>
    /// Set only by the two fabric loaders when they get a non-empty id. OnTechniqueSelected reads
    /// it, while OnFabricSelected uses the settings service's machine id instead.
    /// </summary>
    private string _currentMachineId = string.Empty;

    public ObservableRangeCollection<SewingData> AccessoriesSettings { get; set; } = [];
    public ObservableCollection<SelectionData> Fabrics { get; set; } = [];
    public ObservableCollection<SelectionData> Techniques { get; set; } = [];
    public List<CoachMarkItem> SewingCoachMarks { get; set; } = [];
    /// <summary>
    /// The toolkit's source generator turns these fields into bindable Video, Step and
    /// IsCoachMarkVisible properties.
    /// </summary>
    [ObservableProperty] private string? video;
    [ObservableProperty] private string? step;
    [ObservableProperty] private bool isCoachMarkVisible;

    public SewingAssistantViewModel(
        INavigationService navigationService, 
        ISettingsService settingsService,
        IMachineRepository machineRepository, 
        IFabricRepository fabricRepository, 
        ITechniqueRepository techniqueRepository, 
        IAnalytics analytics, 
        IWalkthroughPreference walkthroughPreference, 
        ISewingWalkthrough sewingWalkthrough)
        : base(analytics, navigationService)
    {
        _machineRepository = machineRepository;
        _techniqueRepository = techniqueRepository;
        _fabricRepository = fabricRepository;
        _settingsService = settingsService;
        _walkthroughPreference = walkthroughPreference;
        _sewingWalkthrough = sewingWalkthrough;
        SewingCoachMarks.Add(sewingWalkthrough.SewingSettingsWalkthroughItem);
        // The coach mark shows only on compact viewports and only until CoachMarkDismissed stores
        // true in the preference.
        IsCoachMarkVisible = walkthroughPreference.SewingSettingsWalkthrough == false
                             && DisplayUtility.ViewportSize == ViewportSize.Compact;
        Video = null;
        Step = null;
        // Not awaited, so SelectedMachine stays null until the lookup completes. It stays null for
        // good if the id is empty or the lookup throws.
        InitializeAsync(settingsService.SelectedMachineId);
    }

    private async Task InitializeAsync(string? machineId)
    {
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                SelectedMachine = await _machineRepository.GetMachineByID(machineId);
            }
            catch (Exception)
            {

            }
        }
    }
            
    /// <summary>
    /// Replaces Fabrics with the machine's fabrics and returns the resulting count. With an empty
    /// id nothing changes and the previous count is returned. If the repository throws, the
    /// exception is swallowed and the count is whatever the list holds at that point.
    /// </summary>
    public async Task<int> LoadFabrics(string machineId)
    {
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                _currentMachineId = machineId;
                SewingError = null;
                var data = await _fabricRepository.GetFabricsByMachineID(machineId);
                Fabrics.Clear();
                foreach (var item in data)
                {
                    Fabrics.Add(new SelectionData
                    {
                        ID = item.ID,
                        Title = item.Name,
                        Image = item.Image,
                        Description = item.Desc
                    });
                }
            }
            catch (Exception)
            {

            }
        }

        return Fabrics.Count;
    }

    public async Task<int> LoadFabricsByTechnique(string machineId, Technique technique)
    {
        if (!string.IsNullOrEmpty(machineId) && technique != null)
        {
            try
            {
                _currentMachineId = machineId;
                SewingError = null;
                // Clearing the fabric first runs the setter's reset, so the technique, accessory
                // settings and error from an earlier pick are dropped before the new list loads.
                SelectedFabric = null;
                var data =
                    await _fabricRepository.GetFabricsByMachineIDAndTechniqueiD(
                        machineId,
                        technique.ID);
                Fabrics.Clear();
                foreach (var item in data)
                {
                    Fabrics.Add(new SelectionData
                    {
                        ID = item.ID,
                        Title = item.Name,
                        Image = item.Image,
                        Description = item.Desc
                    });
                }
                Video = null;
                Step = null;
            }
            catch (Exception)
            {

            }
        }

        return Fabrics.Count;
    }

    /// <summary>
    /// Needs both a fabric and a technique. The machine id comes from the last fabric loader call
    /// that had an id, so it is empty if none ran.
    /// </summary>
    private async Task OnTechniqueSelected()
    {
        if (_selectedTechnique != null && _selectedFabric != null)
        {
            try
            {
                var techniqueDetails = await _techniqueRepository.GetTechniqueDetailsByMachineIDFabricIDAndTechniqueID(_currentMachineId, _selectedFabric.ID, _selectedTechnique.ID);
                // Throwing sends the missing-details case into the outer catch, which clears the
                // results and shows this message through SewingError.
                if (techniqueDetails == null)
                    throw new InvalidOperationException("Technique details not found.");
                SewingError = null;
                try
                {
                    // Backslashes are stripped before parsing, so an escaped payload such as
                    // {\"a\":1} becomes {"a":1}. A parse error is swallowed here, leaving
                    // AccessoriesSettings as it was while the video and steps still load.
                    var items = JsonConvert.DeserializeObject<List<SewingData>>(techniqueDetails.AccessorySetting.Replace("\\", ""));
                    if (items != null)
                        AccessoriesSettings.ReplaceRange(items);
                    else
                        AccessoriesSettings.Clear();
                }
                catch (Exception)
                {

                }
                Video = techniqueDetails.Video;
                Step = techniqueDetails.Steps;
            }
            catch (Exception ex)
            {
                AccessoriesSettings.Clear();
                Video = null;
                Step = null;
                SewingError = ex.Message;
            }
            // Raised on both the success and failure paths so the list and error bindings refresh
            // after the await.
            OnPropertyChanged(nameof(AccessoriesSettings));
            OnPropertyChanged(nameof(SewingError));
        }
    }

    /// <summary>
    /// Generates CoachMarkDismissedCommand. Storing the preference keeps the constructor from
    /// showing the coach mark again.
    /// </summary>
    [RelayCommand]
    public void CoachMarkDismissed()
    {
        _walkthroughPreference.SewingSettingsWalkthrough = true;
        IsCoachMarkVisible = false;
    }

    /// <summary>
    /// Fills Techniques for the chosen fabric, using the settings service's machine id. The fabric
    /// setter does not wait for it, and the old lists stay visible until the repository answers.
    /// With no fabric or machine id the method does nothing, so Techniques keeps its previous
    /// entries.
    /// </summary>
    private async void OnFabricSelected()
    {
        if (_settingsService.SelectedMachineId != null
            && _selectedFabric != null)
        {
            var data = await _techniqueRepository.GetTechniqueByMachineIDAndFabricID(_settingsService.SelectedMachineId, _selectedFabric.ID);
            Techniques.Clear();
            AccessoriesSettings.Clear();
            Video = null;
            Step = null;

            foreach (var item in data)
            {
                Techniques.Add(new SelectionData
                     {
                         ID = item.ID,
                         Title = item.Name,
                         Image = item.Image,
                         Description = item.Description
                     });
            }
        }
    }

    /// <summary>
    /// Builds a new Command on each read. The parameter must be a string URL, which opens in a
    /// pushed MediaView; any other parameter is ignored.
    /// </summary>
    public ICommand GoToFullScreen
    {
        get
        {
            return new Command(async (source) =>
            {
                if (source is string url)
                {
                    await Shell.Current.Navigation.PushAsync(new Views.MediaView(url, true, false, true));
                }
            });
        }
    }

    public void ClearSewingAsssitantData()
    {
        // If a fabric was set, clearing it already resets the technique and error through the
        // setter. The following assignments cover the case where it was already null.
        SelectedFabric = null;
        SelectedTechnique = null;
        SewingError = null;
        Video = null;
        Step = null;
    }

    public void TriggerFabricSelectionEvent(string selectedFabric, string machineName)
    {
        // Logs the fabric pick, with the fabric and machine names as event parameters.
        Analytics.TrackEvent("sewing_learning_center_sewing_fabric", new Dictionary<string, object>
            {
                { "fabric_name", selectedFabric },
                { "machine_name", machineName },
            });
    }

    public void TriggerTechniqueSelectionEvent(string selectedTechnique, string fabricName, string machineName)
    {
        // Logs the technique pick, with the technique, fabric and machine names as event
        // parameters.
        Analytics.TrackEvent("sewing_learning_center_sewing_technique", new Dictionary<string, object>
            {
                { "technique_name", selectedTechnique },
                { "fabric_name", fabricName },
                { "machine_name", machineName },
            });
    }

}
