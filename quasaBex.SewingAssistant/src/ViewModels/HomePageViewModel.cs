using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views.ContentViews;
using quasaBex.SewingAssistant.Walkthrough;

namespace quasaBex.SewingAssistant.ViewModels;

/// <summary>
/// Carries a fabric picked in the fabric popup.
/// </summary>
public class FabricSelectedEventArgs(SelectionData selectedItem) : EventArgs
{
    public SelectionData SelectedItem { get; } = selectedItem;
}

/// <summary>
/// State of the machine home page: the selected machine, its tabs, the fabric bar and popup, the
/// sewing techniques shown for a fabric or category, and the my-machine coach marks.
/// </summary>
public partial class HomePageViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IMachineRepository _machineRepository;
    private readonly IFabricRepository _fabricRepository;
    private readonly Lazy<SewingTechniqueViewModel> _sewingTechniqueViewModel;
    private readonly ProjectGroupViewModel _projectGroupViewModel;
    private readonly IStringLocalization _stringLocalization;
    private readonly ISewingWalkthrough _sewingWalkthrough;
    private readonly IWalkthroughPreference _walkthroughPreference;
    private readonly IProjectJOSProvider _projectJOSProvider;
    private readonly IProjectInformationProvider _projectInformationProvider;
    /// <summary>
    /// The base marks are the fixed sequence rebuilt by ResetCoachMarkList. The added marks are
    /// extras. LoadCoachMarkItems shows the base marks first.
    /// </summary>
    private readonly List<CoachMarkItem> _baseCoachMarks = new();
    private readonly List<CoachMarkItem> _addedCoachMarks = new();

    [ObservableProperty] private Machine selectedMachine;
    [ObservableProperty] private TabModel selectedTab;
    [ObservableProperty] private SelectionData selectedFabric;
    [ObservableProperty] private string selectedFabricImage;
    [ObservableProperty] private bool isFabricSelected;
    [ObservableProperty] private bool isFabricPopupLoading;
    [ObservableProperty] private bool isLoading;

    public ObservableRangeCollection<TabModel> TabItems { get; set; } = new();
    public ObservableCollection<SelectionData> Fabrics { get; set; } = new();
    public ObservableRangeCollection<CoachMarkItem> CoachMarkItems { get; set; } = new();
    /// <summary>
    /// A null walkthrough list reads as empty. That empty list is new on each get, so additions to
    /// it are lost.
    /// </summary>
    public List<CoachMarkItem> SewingCoachMarkItems => _sewingWalkthrough.SewingCoachMarks ?? new();

    /// <summary>Font icon of each fabric id, shown in the fabric bar.</summary>
    public Dictionary<string, string> FabricIdImageLookup { get; } = new()
    {
        { "WovenLight", FontIcons.Fabric_woven_light_24 },
        { "WovenMedium", FontIcons.Fabric_woven_medium_24 },
        { "WovenHeavy", FontIcons.Fabric_woven_heavy_24 },
        { "WovenExtraHeavy", FontIcons.Fabric_woven_extra_heavy_24 },
        { "StretchLight", FontIcons.Fabric_stretch_light_24 },
        { "StretchMedium", FontIcons.Fabric_stretch_medium_24 },
        { "StretchHeavy", FontIcons.Fabric_stretch_heavy_24 },
        { "Vinyl", FontIcons.Fabric_vinyl_24 },
        { "Leather", FontIcons.Fabric_leather_24 },
    };

    /// <summary>Time of the last project category tap; project taps right after it are dropped.</summary>
    public DateTime LastTapTime_ProjectCategory { get; set; }

    public event EventHandler<FabricSelectedEventArgs> SewingFabricTabChanged;
    public event EventHandler<FabricSelectedEventArgs> SewingFabricTabChangedForMechanicalDevices;
    public event EventHandler<EventArgs> SewingFabricTabDismissed;
    public event EventHandler<EventArgs> SewingCoachMarkDismissed;

    /// <summary>
    /// Each get builds a new command.
    /// </summary>
    public ICommand CoachMarkDismissed => new RelayCommand(CoachMarkDismiss);

    public HomePageViewModel(INavigationService navigationService, IAnalytics analytics, ISettingsService settingsService,
        IMachineRepository machineRepository, IFabricRepository fabricRepository, Lazy<SewingTechniqueViewModel> sewingTechniqueViewModel,
        ProjectGroupViewModel projectGroupViewModel, IStringLocalization stringLocalization, ISewingWalkthrough sewingWalkthrough,
        IWalkthroughPreference walkthroughPreference, IProjectJOSProvider projectJOSProvider, IProjectInformationProvider projectInformationProvider) : base(analytics, navigationService)
    {
        _settingsService = settingsService;
        _machineRepository = machineRepository;
        _fabricRepository = fabricRepository;
        _sewingTechniqueViewModel = sewingTechniqueViewModel;
        _projectGroupViewModel = projectGroupViewModel;
        _stringLocalization = stringLocalization;
        _sewingWalkthrough = sewingWalkthrough;
        _walkthroughPreference = walkthroughPreference;
        _projectJOSProvider = projectJOSProvider;
        _projectInformationProvider = projectInformationProvider;
    }

    public async Task<int> LoadMachineData(string machineId)
    {
        // An empty id returns 0 without touching SelectedMachine, which keeps its old value.
        if (string.IsNullOrEmpty(machineId))
            return 0;
        SelectedMachine = await _machineRepository.GetMachineByID(machineId);
        // 1 when the machine was found, 0 otherwise.
        return SelectedMachine == null ? 0 : 1;
    }

    public async Task<int> LoadFabrics(string machineId)
    {
        var fabrics = await _fabricRepository.GetFabricsByMachineID(machineId);
        // Cleared after the await, so the old list stays until the new one has arrived.
        Fabrics.Clear();
        foreach (var fabric in fabrics)
        {
            // The lookup is case-sensitive. An id with no exact key gets a null image.
            FabricIdImageLookup.TryGetValue(fabric.ID, out var image);
            Fabrics.Add(new SelectionData { ID = fabric.ID, Title = fabric.Name, Description = fabric.Desc, Image = image });
        }
        return Fabrics.Count;
    }

    /// <summary>
    /// The technique view model is built on first use.
    /// </summary>
    public Task<int> LoadSewingCategories(string machineId) => _sewingTechniqueViewModel.Value.LoadCategories(machineId);

    /// <summary>Loads the techniques for a fabric, or for a category when no fabric is given.</summary>
    public Task<int> LoadTechniues(SelectionData fabric, CategoryDetail category)
        => _sewingTechniqueViewModel.Value.LoadProjects(_settingsService.SelectedMachineId, fabric, category);

    public void ClearTechniques() => _sewingTechniqueViewModel.Value.TechniqueDetails.Clear();

    /// <summary>
    /// Resets only the fabric pick. Fabrics and techniques stay loaded.
    /// </summary>
    public void ClearData()
    {
        SelectedFabric = null;
        SelectedFabricImage = null;
        IsFabricSelected = false;
    }

    /// <summary>
    /// The two popups differ only in which event a pick raises.
    /// </summary>
    public Task LoadFabricSelectionPopup() => ShowFabricPopup(SewingFabricTabChanged);

    public Task LoadFabricSelectionPopupforMechanicalDevices() => ShowFabricPopup(SewingFabricTabChangedForMechanicalDevices);

    /// <summary>
    /// Opens the fabric picker; a pick raises the given event, closing it without a pick raises
    /// SewingFabricTabDismissed.
    /// </summary>
    private async Task ShowFabricPopup(EventHandler<FabricSelectedEventArgs> selected)
    {
        IsFabricPopupLoading = true;
        // Set by a pick so that the later dismiss does not also raise SewingFabricTabDismissed.
        var picked = false;
        var sheet = new CommonSelectorBottomSheet
        {
            Title = _stringLocalization.GetTranslatedStringFromKey("fabric_popup_choose_fabric", null),
            ItemsSource = Fabrics,
        };
        // Preselects the current fabric. With none, the sheet keeps its own selection.
        if (SelectedFabric != null)
            sheet.SelectedItem = SelectedFabric;
        sheet.ItemSelected += async (s, e) =>
        {
            // Selection changes that leave nothing selected are ignored.
            if (e.CurrentSelection.FirstOrDefault() is SelectionData fabric)
            {
                // Set before the dismiss, so the Dismissed handler already sees the pick.
                picked = true;
                selected?.Invoke(this, new FabricSelectedEventArgs(fabric));
                await sheet.DismissAsync(true);
            }
        };
        sheet.Dismissed += (s, e) =>
        {
            if (!picked)
                SewingFabricTabDismissed?.Invoke(this, EventArgs.Empty);
        };
        await sheet.ShowAsync(true);
        IsFabricPopupLoading = false;
    }

    /// <summary>Sets the my-machine coach marks; the accessories step only when the machine has accessories.</summary>
    public void ResetCoachMarkList(bool hasAccessories)
    {
        // Rebuilt from scratch on every call, which also drops marks added by pages.
        _baseCoachMarks.Clear();
        _addedCoachMarks.Clear();
        // The order here is the order shown: my-machine tab, part 1, part 2 if the machine has
        // accessories, switch machine, delete machine.
        _baseCoachMarks.AddRange(new[] { _sewingWalkthrough.MyMachineWalkthroughTabMyMachine, _sewingWalkthrough.MyMachineWalkthroughTabPart1 });
        if (hasAccessories)
            _baseCoachMarks.Add(_sewingWalkthrough.MyMachineWalkthroughTabPart2);
        _baseCoachMarks.AddRange(new[] { _sewingWalkthrough.MyMachineWalkthroughSwitchMachine, _sewingWalkthrough.MyMachineWalkthroughDeleteMachine });
    }

    public void AddCoachMarkItems(CoachMarkItem item)
    {
        // Null items and items already in the list (by Equals) are skipped, so repeated calls add
        // each mark once.
        if (item != null && !_addedCoachMarks.Contains(item))
            _addedCoachMarks.Add(item);
    }

    /// <summary>
    /// Walkthrough entries may be null and are filtered out here.
    /// </summary>
    public void LoadCoachMarkItems() => CoachMarkItems.ReplaceRange(_baseCoachMarks.Concat(_addedCoachMarks).Where(c => c != null));

    private void CoachMarkDismiss()
    {
        // Each dismiss marks one walkthrough as seen, my-machine first and then sewing. Later
        // dismisses change nothing.
        if (!_walkthroughPreference.MyMachineWalkthrough)
        {
            _walkthroughPreference.MyMachineWalkthrough = true;
        }
        else if (!_walkthroughPreference.SewingWalkthrough)
        {
            _walkthroughPreference.SewingWalkthrough = true;
            // Only the sewing walkthrough's dismiss is announced.
            SewingCoachMarkDismissed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Opens a project in the project reader: its .jos (cached or downloaded) becomes the reader's current project.</summary>
    [RelayCommand]
    private async Task OpenProjectFile(Project project)
    {
        if (project == null)
            return;
        // Only the stream is used. The first tuple value is discarded.
        var (_, josStream) = await _projectJOSProvider.GetStreamOnJOSFile(project.ID, false);
        // Without a stream the tap does nothing and no page opens.
        if (josStream == null)
            return;
        // The reader's current project is set before the page is opened.
        _projectInformationProvider.SetCurrentProjectID(project.ID, josStream);
        await Navigation.NavigateAsync("ProjectReaderPage", new Dictionary<string, object>
        {
            { "SelectedMachine", project.Machine },
            { "ProjectTitle", project.Name },
            { "ProjectNumber", project.ID },
            { "SelectedFabric", SelectedFabric },
            { "ShowMachineSyncButton", _projectJOSProvider.IsMachineValid(project.Machine) },
        });
    }

    /// <summary>Opens the project at the index (wrapping) of the listed project group.</summary>
    public void OpenProjectFileAtIndex(int index)
    {
        var projects = _projectGroupViewModel.LearningDetails;
        // An empty group opens nothing.
        if (projects.Count > 0)
            OpenProjectFileCommand.Execute(projects[index % projects.Count]);
    }

    private void Track(string eventName, string machineName, params (string Key, object Value)[] extra)
    {
        // machine_name is always sent, even when it is null.
        var data = new Dictionary<string, object> { { "machine_name", machineName } };
        foreach (var (key, value) in extra)
            data[key] = value;
        Analytics.TrackEvent(eventName, data);
    }

    /// <summary>
    /// Page views share the page_view event and differ only in page_name.
    /// </summary>
    public void TriggerTipsAndTricksViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_tips_and_tricks"));
    public void TriggerLearningCenterTabClicked(string pageName, string machineName) => Track("page_view", machineName, ("page_name", pageName));
    public void TriggerUserManualViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_user_manual"));
    public void TriggerProductPageViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_product_page"));
    /// <summary>
    /// Takes the name from SelectedMachine, which is null when no machine is loaded.
    /// </summary>
    public void TriggeDesignBookletViewEvent() => Track("page_view", SelectedMachine?.Name, ("page_name", "sewing_design_booklet"));
    public void TriggerAccessoriesViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_accessories"));
    public void TriggerStitchesViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_stitches"));
    public void TriggerPartsViewEvent(string machineName) => Track("page_view", machineName, ("page_name", "sewing_parts"));
    /// <summary>
    /// Switch and delete are separate events that carry only machine_name.
    /// </summary>
    public void TriggerMachineSwitchEvent(string machineName) => Track("sewing_machine_switch", machineName);
    public void TriggerDeleteEvent(string machineName) => Track("sewing_machine_delete", machineName);
}
