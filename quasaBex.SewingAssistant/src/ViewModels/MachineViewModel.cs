/*
 * Drives the machine detail screen by loading the selected machine, deciding whether the new-user
 * setup guide shows, choosing learning center artwork by manufacturer, and sizing help cards to
 * the display. The constructor starts loading for the machine id held in settings without awaiting
 * it. It also subscribes to display changes so the card width follows rotation. The setup guide
 * stays visible while the machine's Selected value is below 2, and confirming its removal writes 2
 * back through the repository. Analytics events go through the base class tracker, and most of
 * them are exposed as generated commands.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Handlers;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views;
using Rect = Microsoft.Maui.Graphics.Rect;
using System.Collections.Generic;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

using System;
using System.Threading.Tasks;

using DeviceType = Microsoft.Maui.Devices.DeviceType;

using System.Linq;
using Microsoft.Maui.ApplicationModel;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class MachineViewModel : ViewModelBase
{
    private readonly IPageDialogService _dialog;
    private readonly IMachineRepository _machineRepository;
    private readonly ILearningRepository _learningRepository;
    private readonly IPartListRepository _partListRepository;
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    private readonly SAII18n _sAI18N;
    
    /// <summary>
    /// Selected values below this mark setup as not completed; SetupClosed writes exactly this
    /// value to mark it done.
    /// </summary>
    private const int SetupCompltedMinValue = 2;
    [ObservableProperty] private LearningCenterModel learningCenter;

    [ObservableProperty] private bool isLearningCenterVisible;

    /// <summary>
    /// Changing the machine also raises a change for SetupClosed, so bindings re-read it and get a
    /// new command whose can-execute check sees the current machine.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SetupClosed))]
    private Machine selectedMachine;

    [ObservableProperty] private bool _isSetupWizardVisible;
    [ObservableProperty] private bool _isHelpActionVisible;

    public ObservableRangeCollection<MachineAction> HelpActions { get; set; }

    /// <summary>
    /// The getter builds a new Command on every read. After the user confirms, the machine is
    /// stored with Selected = 2, the removal is tracked by name and the guide is hidden; declining
    /// changes nothing.
    /// </summary>
    public ICommand SetupClosed => new Command(async () =>
    {
        if (SelectedMachine != null)
        {
            if (await _dialog.DisplayAlertAsync("", "Are you sure you want to remove \"Machine Setup\"?\r\n\nPlease note you can still access it from the Learning Center", "Yes", "No"))
            {
                SelectedMachine.Selected = SetupCompltedMinValue;
                await _machineRepository.UpdateMachineSelectedStatus(SelectedMachine);
                TriggerNewUserSetupClosedEvent(SelectedMachine.Name);
                IsSetupWizardVisible = false;
            }
        }
    }, () => SelectedMachine != null);

    [ObservableProperty] private string newuserDescPart1 = " ";
    [ObservableProperty] private string newuserDescPart2 = " ";
    /// <summary>
    /// -1 means no fixed width (landscape or desktop); GetHelpCradWidth supplies a portrait width
    /// in device-independent units.
    /// </summary>
    [ObservableProperty] private double _helpCardWidth = -1;

    public MachineViewModel(
        INavigationService navigationService,
        IMachineRepository machineRepository, ISettingsService settingsService,
        ILearningRepository learningRepository, IPartListRepository partListRepository,
        IAnalytics analytics,
        IPageDialogService dialogService,
        SAII18n sAI18N)
        : base(analytics, navigationService)
    {
        _machineRepository = machineRepository;
        _learningRepository = learningRepository;
        _partListRepository = partListRepository;
        _navigationService = navigationService;
        _settingsService = settingsService;
        _sAI18N = sAI18N;
        _dialog = dialogService;
        this.HelpActions = new ObservableRangeCollection<MachineAction>();
        this.IsSetupWizardVisible = false;
        this.IsHelpActionVisible = false;
        // Assigns the backing field directly, so unlike the lines around it no property change is
        // raised here.
        this.isLearningCenterVisible = false;
        this.HelpCardWidth = GetHelpCradWidth();
        // Discarded task: the constructor returns before the machine is loaded, and
        // InitializeAsync catches its own exceptions.
        _ = InitializeAsync(settingsService.SelectedMachineId);
        
        Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
    }

    /// <summary>
    /// Landscape or desktop resets the width to -1 and portrait recomputes it; other orientations,
    /// such as square or unknown, keep the previous value.
    /// </summary>
    private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        var orientation = e.DisplayInfo.Orientation;
        if (orientation == DisplayOrientation.Landscape || Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            this.HelpCardWidth = -1;
            return;
        }
        if (orientation == DisplayOrientation.Portrait)
        {
            this.HelpCardWidth = GetHelpCradWidth();
        }
    }

    private double GetHelpCradWidth()
    {
        var orientation = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Orientation;
        if (orientation == DisplayOrientation.Landscape || Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            return -1;
        }

        // Subtracts a margin of 48 on compact viewports or 128 otherwise from each converted
        // screen side, then returns a third of the shorter side. Example: converted width 412 and
        // height 915 on a compact viewport give widthDp 364 and heightDp 867, so the result is 364
        // / 3 ≈ 121.3.
        var marginLR = DisplayUtility.ViewportSize == ViewportSize.Compact ? 48 : 128;
        var width = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Width;
        var height = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Height;
        var widthDp = DisplayUtility.PixelsToDp((float)width) - marginLR;
        var heightDp = DisplayUtility.PixelsToDp((float)height) - marginLR;
        if (heightDp < widthDp)
        {
            return heightDp / 3;
        }

        return widthDp / 3;
    }

    private async Task InitializeAsync(string machineId)
    {
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                // If any step throws, the empty catch discards the exception, so assignments made
                // before the failure stay and later ones keep their previous values.
                this.SelectedMachine = await _machineRepository.GetMachineByID(machineId);
                // The localized text is split around the [MACHINE] placeholder so the view can
                // place the machine name between the parts. Without a placeholder,
                // NewuserDescPart2 stays a single space, and any text after a second placeholder
                // is dropped.
                var data = _sAI18N.GetString2(LanguageKeys.sewing_assistant_new_user_desc).Split("[MACHINE]");
                NewuserDescPart1 = data[0];
                if (data.Count() > 1)
                {
                    NewuserDescPart2 = data[1];
                }
                LoadLearningCenterIcons();
                // Shows the guide only while setup is not completed; LoadMachineData also
                // applies the learning and part list rule.
                this.IsSetupWizardVisible = SelectedMachine?.Selected < SetupCompltedMinValue;
                this.IsHelpActionVisible = false;
            }
            catch (Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// Matches the exact manufacturer string. WinUI gets the file name with a .png extension, and
    /// other platforms get the bare resource name. Any other manufacturer, or a null machine,
    /// leaves LearningCenter as it was.
    /// </summary>
    private void LoadLearningCenterIcons()
    {
        switch (SelectedMachine?.Manufacturer)
        {
            case "Singer":
                var image = DeviceInfo.Platform == DevicePlatform.WinUI ? "singer_learningcenter.png" : "singer_learningcenter";
                this.LearningCenter = new LearningCenterModel
                {
                    Icon = FontIcons.Learn_24,
                    Image = image,
                    Title = SelectedMachine.LearningCenter
                };
                break;

            case "Husqvarna Viking":
                var image2 = DeviceInfo.Platform == DevicePlatform.WinUI ? "image_joyos.png" : "image_joyos";
                this.LearningCenter = new LearningCenterModel
                {
                    Icon = FontIcons.Joyos_24,
                    Image = image2,
                    Title = SelectedMachine.LearningCenter
                };
                break;

            case "Pfaff":
                var image3 = DeviceInfo.Platform == DevicePlatform.WinUI ? "creater_cue_image.png" : "creater_cue_image";
                this.LearningCenter = new LearningCenterModel
                {
                    Icon = FontIcons.Creator_cue_24,
                    Image = image3,
                    Title = SelectedMachine.LearningCenter
                };
                break;
        }
    }

    /// <summary>
    /// Returns 1 on success and 0 for an empty id or any exception. Unlike InitializeAsync, it
    /// shows the guide only if setup is incomplete and the machine has at least one learning or
    /// part list; for example, Selected 1 with none of either hides it. If no machine comes back,
    /// reading Selected throws and the result is 0.
    /// </summary>
    public async Task<int> LoadMachineData(string machineId)
    {
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                this.SelectedMachine = await _machineRepository.GetMachineByID(machineId);
                LoadLearningCenterIcons();
                var partLists = new List<PartList>();
                var learnings = new List<Learning>();
                partLists = await _partListRepository.GetPartListByMachineID(machineId);
                learnings = await _learningRepository.GetLearningByMachineID(machineId);
                bool welcomeVisible = false;
                    if((SelectedMachine.Selected < SetupCompltedMinValue) && (learnings.Count > 0 || partLists.Count > 0))
                    {
                        welcomeVisible = true;
                    }
                    this.IsSetupWizardVisible = welcomeVisible;

                
                return 1;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        return 0;
    }

    /// <summary>
    /// Generates NewUserWizardTappedCommand. The view event is always tracked, but the modal page
    /// opens only on compact viewports, and SelectedMachine must be non-null here.
    /// </summary>
    [RelayCommand]
    private async Task NewUserWizardTappedAsync()
    {
        TriggerNewUserViewEvent(SelectedMachine.Name);
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            await _navigationService.NavigateAsync("GetStartedModalPage");
        }
    }

    /// <summary>
    /// Generates TriggerHomeViewEventCommand, which takes the machine name as its parameter. The
    /// Trigger commands below follow the same pattern but send a page_view event with a fixed page
    /// name.
    /// </summary>
    [RelayCommand]
    public void TriggerHomeViewEvent(string machineName)
    {
        Analytics.TrackEvent("machine_detail_viewed", new Dictionary<string, object> { { "machine_name", machineName } });
    }

    [RelayCommand]
    public void TriggerLearningCenterViewEvent(string selectedMachine)
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "sewing_learning_center" }, { "machine_name", selectedMachine } });
    }

    [RelayCommand]
    public void TriggerJoyOsViewEvent(string selectedMachine)
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "sewing_joyos" }, { "machine_name", selectedMachine } });
    }

    [RelayCommand]
    public void TriggerCreatorCueViewEvent(string selectedMachine)
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "sewing_creator_que" }, { "machine_name", selectedMachine } });
    }

    [RelayCommand]
    public void TriggerNewUserViewEvent(string selectedMachine)
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "sewing_new_user" }, { "machine_name", selectedMachine } });
    }

    /// <summary>
    /// Not a command; SetupClosed calls it after the removal has been stored.
    /// </summary>
    public void TriggerNewUserSetupClosedEvent(string selectedMachine)
    {
        Analytics.TrackEvent("sewing_new_user_remove", new Dictionary<string, object> { { "machine_name", selectedMachine } });
    }
}
