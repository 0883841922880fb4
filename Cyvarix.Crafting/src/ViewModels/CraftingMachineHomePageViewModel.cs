using quasaBex.App.Shared.Utility;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using static Cyvarix.Crafting.Models.DownloadFirmware;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels
{
#if WINDOWS
    [WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Data.INotifyPropertyChanged")]
    [WinRT.WinRTExposedType(typeof(WinRT.Cyvarix_CraftingVtableClasses.Cyvarix_Crafting_ViewModels_Modals_CraftingFontDialogViewModelWinRTTypeDetails))]
#endif
    public class CraftingMachineHomePageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
    {
        private QuasaBexMessageHandler<CraftingMachineHomePageViewModel> _quasaBexMsgHandler;
        private readonly IPageDialogService _dialog;
        private readonly IPreferences _preferences;
        private readonly II18n _i18n;
        private readonly INavigationService _navigation;
        private readonly ICraftingLastUsedColors _lastUsedColors;
        private readonly ICraftingFontDownloaderService _fontDownloader;
        private readonly ICraftingFontProvider _craftingFontProvider;
        private readonly ICraftingSamplesOrShapesService _craftingSamplesShapesService;
        private readonly ILibSodium _libSodium;
        private readonly IMsnCryptKeys _msnCryptKeys;
        private readonly IRecentFilesService _recentFiles;
        private readonly IQuasaBexMessageReceiver _msnMsgRecvr;
        private readonly IPopupService _dialogService;
        private readonly IAppConnectivityService _appConnectivityService;
        private readonly IVaultSynchronizeService _vaultSynchronizeService;
        private readonly ICraftingMachinesService _craftingMachinesService;
        private readonly ICraftingWalkThroughService _craftingWalkThroughService;
        private readonly IProductUpsellJSONService _productUpsellService;
        public List<CoachMarkItem> CoachMarkItems { get; set; } = new List<CoachMarkItem>();
        private bool _isMenuExpanded;
        private string userId;
        private string emailId;
        public ICollection<ToolbarItems> TopLeftBarItemSource { get; } = MakeLeftPanelItems();
        private bool _showRedDotUpdateButton;
        private ProductList _productList;

        private CraftingEncryptionHelper EncryptionHlper { get; set; }

        public event EventHandler<EventArgs> TriggerCoachMarksEvent;

        public bool ShowRedDotUpdateButton1
        {
            get => _showRedDotUpdateButton;
            set => SetProperty(ref _showRedDotUpdateButton, value);
        }

        public ICommand CoachMarkDismissed
        {
            get => new AsyncRelayCommand(CoachMarkDismiss);
        }
        private bool _isUpgradeNeeded;
        public bool IsUpgradeNeeded
        {
            get => _isUpgradeNeeded;
            set => SetProperty(ref _isUpgradeNeeded, value);
        }
        private Dictionary<string, LanguageParams> Languages;
        private int _inRegisterDefaultsAsyncCounter;
        public bool IsHomeNavigationOverrideNeeded;
        private static bool _isMenuMessagesRegistered;
        private bool _loadingCanvasPage;
        public CraftingMachineHomePageViewModel(
            INavigationService navigation,
            IPageDialogService dialog,
            IPreferences preferences,
            II18n i18n,
            IAnalytics analytics,
            ICraftingLastUsedColors lastUsedColors,
            ICraftingFontDownloaderService fontDownloader,
            ICraftingFontProvider craftingFontProvider,
            ICraftingSamplesOrShapesService craftingSamplesShapesService,
          ILibSodium libSodium,
          IMsnCryptKeys msnCryptKeys,
          IRecentFilesService recentFiles,
          IQuasaBexMessageReceiver msnMsgRecvr,
          IPopupService popupService,
          IAppConnectivityService appConnectivityService,
          IVaultSynchronizeService vaultSynchronizeService,
          ICraftingMachinesService craftingMachinesService,
          IProductUpsellJSONService productUpsellJSONService,
          ICraftingWalkThroughService craftingWalkThroughService
          ) : base(analytics)
        {
            _navigation = navigation;
            _preferences = preferences;
            _i18n = i18n;
            _dialog = dialog;
            _lastUsedColors = lastUsedColors;
            _fontDownloader = fontDownloader;
            _craftingFontProvider = craftingFontProvider;
            _craftingSamplesShapesService = craftingSamplesShapesService;
            _libSodium = libSodium;
            _msnCryptKeys = msnCryptKeys;
            _recentFiles = recentFiles;
            _msnMsgRecvr = msnMsgRecvr;
            _dialogService = popupService;
            _appConnectivityService = appConnectivityService;
            _vaultSynchronizeService = vaultSynchronizeService;
            IsMenuExpanded = true;
            EncryptionHlper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
            _craftingMachinesService = craftingMachinesService;
            _productUpsellService = productUpsellJSONService;
            _craftingWalkThroughService = craftingWalkThroughService;
            IsMenuExpandedNeeded();
            // Started without awaiting; CheckAccessoryUsage awaits it again and returns early
            // while _productList is still null.
            LoadProductDataAsync();
            SetupQuasaBexMessageHandler();
            // The flag is cleared before the asynchronous check starts, so a stale "update
            // available" from an earlier session is not shown.
            _preferences.Set("IsUpdateAvailable", false);
            CheckForFirmwareUpdatesAsync();
            // Any string message "RefreshMachineSelection" re-runs the firmware check against the
            // newly selected machine.
            WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
            {
                if (message == "RefreshMachineSelection")
                {
                    CheckForFirmwareUpdatesAsync();
                }
            });

        }
        private async Task CheckForFirmwareUpdatesAsync()
        {
            ShowRedDotUpdateButton1 = false;
            // A USB-connected selection is used directly; any other connection first goes through
            // the IP reachability check.
            var machine = SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CraftingMachineConnectionType.usb 
                ? (await Task.FromResult(SelectedCraftingMachine)) 
                : (await VerifyCraftingProjectSendMachine(returnNullIfCannotConnect: false));
            await CollectInfo(machine);
        }
        private async Task LoadProductDataAsync()
        {
            if (_productList == null)
            {
                _productList = await _productUpsellService.GetProductDetailsAsync();
            }
        }
        private Task CoachMarkDismiss()
        {
            return Task.CompletedTask;
        }
        public List<CoachMarkItem> GetCoachmarksDataSource()
        {
            CoachMarkItems = _craftingWalkThroughService.GetHomePageCoachMarks();

            return CoachMarkItems;
        }

        private async Task CollectInfo(CraftingMachinesItem item)
        {
            if (item == null)
                return;

            (CraftingMachinesInfoStatus status, Dictionary<CraftingMachinesInfoType, string> info)? machineInfo =
                await _craftingMachinesService.CollectMachineInfo(item);
            if (!machineInfo.HasValue)
                return;

            var (status, info) = machineInfo.Value;
            // Any status other than errorCannotConnect continues to the update check, including
            // partial results.
            if (status == CraftingMachinesInfoStatus.errorCannotConnect)
                return;

            // The indexer throws if the service's info dictionary lacks any of these three keys.
            await foreach (var stage in CheckForUpdates(
                info[CraftingMachinesInfoType.softwareVersion],
                info[CraftingMachinesInfoType.hardwareVersion],
                info[CraftingMachinesInfoType.wifiFirmwareVersion]))
            {
                switch (stage)
                {
                    case CraftingDownloaderStage.downloadNotNeeded:
                        ShowRedDotUpdateButton1 = false;
                        WeakReferenceMessenger.Default.Send("hideUpdateIcon");
                        _preferences.Set("IsUpdateAvailable", false);
                        break;
                    case CraftingDownloaderStage.downloadNeeded:
                        ShowRedDotUpdateButton1 = true;
                        WeakReferenceMessenger.Default.Send("showUpdateIcon");
                        _preferences.Set("IsUpdateAvailable", true);
                        // A new subscription is added each time an update is found, so the
                        // UpgradeComplete handler can be registered several times for this
                        // instance.
                        MessagingCenter.Subscribe<object, bool>(this, "UpgradeComplete", (sender, args) =>
                        {
                            if (args)
                            {
                                ShowRedDotUpdateButton1 = false;
                            }
                        });
                        break;
                    case CraftingDownloaderStage.errorCannotConnectToUrl:
                        break;
                }
            }
        }

        private async IAsyncEnumerable<CraftingDownloaderStage> CheckForUpdates(string softwareVersion, string hardwareVersion, string wifiVersion)
        {
            IsUpgradeNeeded = false;
            using (var httpClient = new HttpClient())
            {
                var url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);
                CraftingDownloaderStage? stage = null;
                try
                {
                    var response = await httpClient.GetAsync(url);
                    response.LogIt();
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string json;
                        using (var memoryStream = new MemoryStream())
                        {
                            await response.Content.CopyToAsync(memoryStream);
                            // The body is decoded as ASCII, so any non-ASCII characters in the
                            // JSON become '?' before deserialization.
                            json = Encoding.ASCII.GetString(memoryStream.ToArray());
                        }

                        var downloadCheck = JsonConvert.DeserializeObject<DownloadCheckJsonObject>(json);
                        // An empty or missing languages map keeps the previously stored Languages.
                        if (downloadCheck.languages != null && downloadCheck.languages.Count > 0)
                        {
                            Languages = downloadCheck.languages;
                        }

                        // An update is reported when either the main firmware list or the wifi
                        // firmware entry is present; both must be null for downloadNotNeeded.
                        if (downloadCheck.version_numbers == null && downloadCheck.wifi_version_number == null)
                        {
                            stage = CraftingDownloaderStage.downloadNotNeeded;
                            IsUpgradeNeeded = false;
                        }
                        else
                        {
                            stage = CraftingDownloaderStage.downloadNeeded;
                            IsUpgradeNeeded = true;
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        stage = CraftingDownloaderStage.downloadNotNeeded;
                    }
                    else
                    {
                        stage = CraftingDownloaderStage.errorCannotConnectToUrl;
                    }
                }
                catch (Exception)
                {
                    stage = CraftingDownloaderStage.errorCannotConnectToUrl;
                }

                // Only one stage is ever yielded; if no branch set a stage, the caller receives
                // downloadNeeded.
                yield return stage ?? CraftingDownloaderStage.downloadNeeded;
            }
        }

        private string FormUrlForDownloadCheck(string softwareVersion = null, string hardwareVersion = null, string wifiVersion = null)
        {
            string url = quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadQAService.DownloadQA
                ? "https://download.example/qa/updatecheck/momento2/"
                : "https://download.example/updatecheck/momento2/");
            // Only SVER starts the query with '?'; HVER and WVER are appended with '&', so they
            // form a valid query only when a software version was given. Example: SVER=1.2 and
            // HVER=3 give "...momento2/?SVER=1.2&HVER=3".
            if (softwareVersion != null)
                url = url + "?SVER=" + softwareVersion;
            if (hardwareVersion != null)
                url = url + "&HVER=" + hardwareVersion;
            if (wifiVersion != null)
                url = url + "&WVER=" + wifiVersion;
            // The dev-language preference adds mode=dev to the update check.
            if (_preferences.Get("language_dev_default_display", false))
                url += "&mode=dev";
            return url;
        }

        private async Task<CraftingMachinesItem> VerifyCraftingProjectSendMachine(bool returnNullIfCannotConnect)
        {
            var machine = SelectedCraftingMachine;
            if (machine == null)
                return null;

            // The result of the reachability check is not used; the machine is returned whether or
            // not the host answered.
            await ReachableDevices.CheckHostIsCyreRaMachine(machine.LastKnownIPAddress, true);
            return machine;
        }

        public CraftingMachinesItem SelectedCraftingMachine
        {
            get
            {
                if (CraftingMachineItems.Count() == 0)
                    return null;

                // The default machine wins; without one the first machine in the service's order
                // is used. The list is rebuilt on each access because CraftingMachineItems copies
                // Machines.
                return CraftingMachineItems.FirstOrDefault(x => x.IsDefault) ?? CraftingMachineItems.First();
            }
        }

        public ICollection<CraftingMachinesItem> CraftingMachineItems => _craftingMachinesService.Machines.ToList();

        private void IsMenuExpandedNeeded()
        {
            IsMenuExpanded = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI);
        }

        public void InitializeVM()
        {
            // The font check is delayed by one second and then marshalled to the main thread
            // because it can show dialogs.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await UnzipCraftingFont();
                });
                return false;
            });

            switch (DeviceInfo.Idiom.ToString().ToLower())
            {
                case "tablet":
                    // A tablet narrower than 1000 dp starts with the menu collapsed. Example: 2000
                    // px at density 2 is 1000 dp, which keeps it expanded.
                    if (PixelsToDp((float)DeviceDisplay.MainDisplayInfo.Width) < 1000)
                    {
                        IsMenuExpanded = false;
                    }
                    return;
                case "desktop":
                    var pageWidth = Application.Current?.MainPage?.Width;
                    if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                    {
                        // A zero or unknown page width on Windows leaves the menu state from
                        // IsMenuExpandedNeeded.
                        if (pageWidth > 0 && pageWidth < 1120)
                        {
                            IsMenuExpanded = false;
                        }
                    }
                    else if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                    {
                        MessagingCenter.Send<object, ValueTuple<bool, int>>(this, "EnableTopMenu", new ValueTuple<bool, int>(false, 1));
                    }
                    return;
            }
        }

        public static int PixelsToDp(float pixelValue)
        {
            // Integer truncation: 1999 px at density 2 gives 999 dp.
            return (int)(pixelValue / DeviceDisplay.MainDisplayInfo.Density);
        }

        private async Task UnzipCraftingSamplesShapes()
        {
            await new DownloadCraftingSamplesShapes(_i18n, _dialog, _craftingSamplesShapesService).DownloadSamplesOrShapes();
        }

        private void UpdateCraftingFontsLicenses()
        {
            _craftingFontProvider.UpdateFontsSubscription().FireAndForgetSafeAsync();
        }

        private async Task UnzipCraftingFont()
        {
            string title = "Crafting Fonts";
            // Boxed markers compared by reference; Confirm returns one of these two exact objects,
            // so == Cancel works.
            object Ok = 1;
            object Cancel = 0;

            async Task Error(LanguageKeys message, string messageHint)
            {
                await _dialog.DisplayAlertAsync(title,
                       _i18n.GetString2(message, messageHint),
                       _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }
            async Task<object> Confirm(LanguageKeys message, string messageHint)
            {
                return await _dialog.DisplayAlertAsync(title,
                       _i18n.GetString2(message, messageHint),
                       _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"),
                       _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"))
                    ? Ok
                    : Cancel;
            }

            bool onAccountPage = false;
            await foreach (var stage in _fontDownloader.DownloadAndUpdate())
            {
                var mainPage = Application.Current.MainPage;
                // Re-evaluated for every stage so dialogs are suppressed while a login or
                // registration page is in front.
                onAccountPage = mainPage?.GetType().Name is "LoginPage" or "RegisterAccountPage";

                switch (stage)
                {
                    case CraftingDownloaderStage.downloadNeeded:
                        // On an account page the download goes ahead without asking.
                        if (!onAccountPage &&
                            await Confirm(LanguageKeys.crafting_download_font_request_message, "New crafting fonts are available. Download and install now?") == Cancel)
                        {
                            return;
                        }
                        break;
                    case CraftingDownloaderStage.downloadAndInstallSucceeded:
                        _craftingFontProvider.ReenumerateFonts();
                        return;
                    case CraftingDownloaderStage.downloadAndInstallFailed:
                        if (!onAccountPage)
                        {
                            await Error(LanguageKeys.crafting_error_cannot_download_samples_or_shapes, "Downloading of samples and shapes files failed. Please try again later.");
                        }
                        return;
                    // A connection error keeps the loop running and waits for the next stage from
                    // the downloader.
                    case CraftingDownloaderStage.errorCannotConnectToUrl:
                        break;
                    case CraftingDownloaderStage.downloadNotNeeded:
                        return;
                }
            }
        }

        public bool IsMenuExpanded
        {
            get => _isMenuExpanded;
            set => SetProperty(ref _isMenuExpanded, value);
        }

        public bool LoadingCanvasPage
        {
            get => _loadingCanvasPage;
            set => SetProperty(ref _loadingCanvasPage, value);
        }

        public ICommand TopLeftBarSelectedCommand
        {
            get => new Command<ToolbarItems>(OnLeftPanelSelectedCommand);
        }

        internal void OnInsertSelected()
        {
            OnInsertFromDeviceAsync().FireAndForgetSafeAsync();
        }

        private async void OnLeftPanelSelectedCommand(ToolbarItems item)
        {
            try
            {
                var itemClassId = item.ItemClassID;
                // Expand and collapse only toggle the menu and leave the active highlight
                // unchanged.
                if (itemClassId == "MenuExpand" || itemClassId == "MenuCollapse")
                {
                    IsMenuExpanded = !IsMenuExpanded;
                    return;
                }

                foreach (var toolbarItem in TopLeftBarItemSource)
                {
                    toolbarItem.IsActive = false;
                }
                item.IsActive = true;

                switch (itemClassId)
                {
                    case "quasaBexHome":
                        try
                        {
                            WeakReferenceMessenger.Default.Send("quasaBexHomeClicked");
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                var navigationStack = _navigation.GetNavigationStack();
                                // If the SewnetHomePage is directly below the current page, going
                                // back is used instead of pushing another copy.
                                if (navigationStack.ToList().FindLastIndex(p => p is SewnetHomePage) == navigationStack.Count - 2)
                                {
                                    await _navigation.NavigateAsync("..");
                                }
                                else
                                {
                                    await _navigation.NavigateAsync("SewnetHomePage");
                                }
                            });
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "LoadVault":
                        Analytics.TrackEvent("crafting_home_vault_open", null);
                        await _navigation.NavigateAsync("CraftingMachineVaultPage");
                        break;
                    case "LoadLibrary":
                        await _navigation.NavigateAsync("CraftingMachineLibraryPage");
                        break;
                    case "Open":
                        Analytics.TrackEvent("crafting_home_from_device_open", null);
                        // OnInsertFromDeviceAsync already tracks the event and selects recent
                        // files, so both happen twice on this path.
                        await OnInsertFromDeviceAsync();
                        SelectRecentFiles();
                        break;
                    case "Settings":
                        _preferences.Set("IsIntroductionVisible", false);
                        _navigation.NavigateAsync("SettingsPage");
                        break;
                    case "Machines":
                        _navigation.NavigateAsync("ManageMachines");
                        break;
                }
                // The highlight is cleared once the action finishes, so selection is only shown
                // while it runs.
                item.IsActive = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXception occured" + ex?.ToString());
                item.IsActive = false;
            }
        }

        public async Task LoadVaultAsync()
        {
            Analytics.TrackEvent("crafting_home_vault_open", null);
            await _navigation.NavigateAsync("CraftingMachineVaultPage");
        }

        public async Task LoadLibraryAsync()
        {
            await _navigation.NavigateAsync("CraftingMachineLibraryPage");
        }

        private async Task OnInsertFromDeviceAsync()
        {
            Analytics.TrackEvent("crafting_home_from_device_open", null);
            await Open();
            SelectRecentFiles();
        }

        public async Task GoToSettingsAsync()
        {
            _preferences.Set("IsIntroductionVisible", false);
            await _navigation.NavigateAsync("SettingsPage");
        }

        public async Task ManageMachinesAsync()
        {
            await _navigation.NavigateAsync("ManageMachines");
        }

        public async Task OnConnectionSetupButton()
        {
            await _navigation.NavigateAsync("NewConnection");
        }

        public MeasurementUnitsEnum MeasurementUnits
        {
            // Any stored value other than "mm" counts as imperial.
            get => _preferences.Get(nameof(CraftingUnitsKey), "mm") == "mm"
                ? MeasurementUnitsEnum.Metric
                : MeasurementUnitsEnum.Imperial;
        }

        private void SelectRecentFiles()
        {
            var projectId = _preferences.Get<string>("CraftingProjectID", null);
            _recentFiles.HasAutoSaveFile(projectId);
            // After opening, the Home entry becomes the only active toolbar item; if no Home entry
            // exists, highlights are left as they are.
            var homeItem = TopLeftBarItemSource.Where(p => p.ItemClassID == "Home").FirstOrDefault();
            if (homeItem == null)
                return;

            foreach (var toolbarItem in TopLeftBarItemSource)
            {
                toolbarItem.IsActive = false;
            }
            homeItem.IsActive = true;
        }

        private static ObservableCollection<ToolbarItems> MakeLeftPanelItems()
        {
            return new ObservableCollection<ToolbarItems>
            {
                new ToolbarItems() { ItemIcon = FontIcons.Chevron_right, ItemClassID = "MenuExpand", IsActive = true, ItemVisible = true },
                new ToolbarItems() { ItemIcon = FontIcons.Home, ItemClassID = "Home" },
                new ToolbarItems() { ItemIcon = FontIcons.Recent },
                new ToolbarItems() { ItemIcon = FontIcons.Load_device, ItemClassID = "Open" },
                new ToolbarItems() { ItemIcon = FontIcons.Load_vault, ItemClassID = "LoadVault" },
                new ToolbarItems() { ItemIcon = FontIcons.Design_catalog_44, ItemClassID = "LoadLibrary" },
                new ToolbarItems() { ItemIcon = FontIcons.Home, ItemClassID = "quasaBexHome" },
                new ToolbarItems() { ItemIcon = FontIcons.Chevron_left, ItemClassID = "MenuCollapse", IsActive = true, ItemVisible = true },
                new ToolbarItems() { ItemIcon = FontIcons.Settings, ItemClassID = "Settings", IsActive = false, ItemVisible = true },
                new ToolbarItems() { ItemIcon = FontIcons.Manage_machines, ItemClassID = "Machines", IsActive = false, ItemVisible = true },
                new ToolbarItems() { ItemIcon = FontIcons.Crafting_app_44, ItemClassID = "Crafting" }
            };
        }

        /// <summary>
        /// Also used as the preference key for units written by RequestDefaultsAsync.
        /// </summary>
        const string CraftingUnitsKey = "unit_Crafting";

        enum OpenResult
        {
            ok,
            error
        }

        private async Task<OpenResult> Open()
        {
            ECCMUtilities eccmU = new ECCMUtilities(_dialog, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);
            FileResult file;
            Task DisplayError(string messageKey = null)
            {
                if (messageKey == null)
                {
                    messageKey = _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm, "File is not in the ccm file format");
                }
                return _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_open_ccm_error, "Open CCM Error"),
                    _i18n.GetString(messageKey),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }

            file = null;
            // iOS and Android pass null, which leaves the picker without a type filter on those
            // platforms.
            var customFileType = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
            {DevicePlatform.MacCatalyst, new[] {"ccm", "png", "svg", "pdf", "jpg", "jpeg", "jfif", "jpe", "jif", "eccm"} },
            {DevicePlatform.iOS, null},
            {DevicePlatform.Android, null },
            {DevicePlatform.WinUI, new[] {"ccm", "png", "svg", "jpg", "jpeg", "pdf", "jfif", "jpe", "jif", "eccm" }} });
            PickOptions options = new PickOptions() { FileTypes = customFileType };
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                // The Mac top menu is disabled while the picker is open and re-enabled only on
                // cancel below.
                MessagingCenter.Send<object, ValueTuple<bool, int>>(this, "EnableTopMenu", new ValueTuple<bool, int>(false, 0));
            }
            try
            {
                file = await FilePicker.PickAsync(options);
            }
            catch
            {
                file = null;
            }
            if (file == null)
            {
                //picker cancelled or exception
                MessagingCenter.Send<object, ValueTuple<bool, int>>(this, "EnableTopMenu", new ValueTuple<bool, int>(false, 1));
                return OpenResult.error;
            }

            var filename = file.FileName;
            string folderPath = null;
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                folderPath = Path.GetDirectoryName(file.FullPath);
                // Some pickers return a directory path that still ends in the file name; it is
                // trimmed so folderPath names the containing folder.
                if (folderPath.EndsWith(filename))
                {
                    folderPath = folderPath.Substring(0, folderPath.Length - filename.Length);
                }
            }
            filename = Path.GetFileNameWithoutExtension(filename);
            // isPdf is computed but not read in this method.
            var isPdf = System.IO.Path.GetExtension(file.FullPath)
                .Replace(".", "")
                .ToUpperInvariant() == RecentFilesViewModel.DesignType.PDF.ToString();

            using var strm = await file.OpenReadAsync();
            {
                try
                {
                    OpenFileService openFileService = new OpenFileService(_navigation, _dialog, _lastUsedColors, _i18n);
                    string[] imageFileTypes = new[] { ".png", ".jpg", ".jpeg", ".jfif", ".pdf", ".jpe", ".jif" };
                    // Image types are recognised by extension alone, before any content sniffing;
                    // ccm, svg and eccm are detected from the stream contents.
                    if (imageFileTypes.Any(x => file.FullPath.ToLower().EndsWith(x)))
                    {
                        var fileType = imageFileTypes.First(x => file.FullPath.ToLower().EndsWith(x));
                        WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
                        // The short delay gives the navigation spinner time to show before heavy
                        // work begins on the UI thread.
                        await Task.Run(() => Task.Delay(250));
                        // On Mac a picked PDF is copied into app data first and the copy's path is
                        // given to the canvas.
                        if (file.FullPath.ToLower().EndsWith(".pdf") && DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                        {
                            var fileBytes = await File.ReadAllBytesAsync(file.FullPath);
                            var filePath = Path.Combine(FileSystem.Current.AppDataDirectory, filename + ".pdf");
                            await File.WriteAllBytesAsync(filePath, fileBytes);
                            await openFileService.OpenImageInCanvas(strm, filename, fileType, filePath);
                        }
                        else
                        {
                            await openFileService.OpenImageInCanvas(strm, filename, fileType, file.FullPath);
                        }
                        WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                        return OpenResult.ok;
                    }
                    switch (CraftingDocumentNS.DrawingFileDetection.DetectVectorFormat(strm, ECCMUtilities.CreateTarValidator()))
                    {
                        case CraftingDocumentNS.EVectorFormat.ccm:
                            {
                                return await HandleOpenCCM(strm, filename, folderPath, DisplayError);
                            }
                        case CraftingDocumentNS.EVectorFormat.svg:
                            {
                                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
                                await Task.Run(() => Task.Delay(250));
                                await openFileService.OpenSvgInCanvas(strm, filename);
                                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                                return OpenResult.ok;
                            }
                        case CraftingDocumentNS.EVectorFormat.eccm:
                            {
                                CraftingDocumentNS.ICraftingDocument craftingDocument =
                                             CraftingDocumentNS.CraftingDocument.Create();
                                if (await eccmU.HandleOpenECCM(strm, filename, craftingDocument) ==
                                    ECCMUtilities.HandleOpenECCMResult.ok)
                                {
                                    WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
                                    await Task.Run(() => Task.Delay(250));
                                    var parameters = new Dictionary<string, object>
                                    {
                                        { "SetNewProjectName", filename },
                                        { "CraftingDocument", craftingDocument },
                                        { "FolderPath", folderPath }
                                    };
                                    await _navigation.NavigateAsync(
                                        "CraftingMachineCanvasPage",
                                        parameters);
                                    WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                                    return OpenResult.ok;
                                }
                            }
                            // An ECCM that fails to open falls through to the final error result
                            // without another message, because HandleOpenECCM reports its own
                            // failure.
                            break;
                        default:
                            await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm_or_svg, "The selected file is not a compatible file format"));
                            return OpenResult.error;
                    }
                }
                catch (Exception)
                {
                    WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                    await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data"));
                    return OpenResult.error;
                }
            }
            return OpenResult.error;
        }

        private async Task<OpenResult> HandleOpenCCM(System.IO.Stream strm, string filename, string folderPath, Func<string?, Task> DisplayError)
        {
            CraftingDocumentNS.ICraftingDocument craftingDocument =
                CraftingDocumentNS.CraftingDocument.Create();
            try
            {
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });

                await Task.Run(() => Task.Delay(250));

                craftingDocument.OpenCCM(strm);

                // Elements that cannot be decrypted are dropped; the document still opens with
                // what remains.
                var allElementsDecrypted = craftingDocument.DecryptProtectedElements(EncryptionHlper);
                if (!allElementsDecrypted)
                {
                    // Off Mac the warning appears before navigation; on Mac it appears after the
                    // canvas page is pushed.
                    if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                    {
                        ShowEncryptionWarning();
                    }
                }

                // remember colors in CCM document
                foreach (var e in from x in craftingDocument.Elements
                                  where x is CraftingDocumentNS.ICraftingDocumentPathElement
                                  let rv = x as CraftingDocumentNS.ICraftingDocumentPathElement
                                  select rv.MaterialColor)
                {
                    _lastUsedColors.AddColor((e.r, e.g, e.b));
                }
                
                var parameters = new Dictionary<string, object>
                {
                    { "SetNewProjectName", filename },
                    { "CraftingDocument", craftingDocument }
                };
                await _navigation.NavigateAsync(
                    "CraftingMachineCanvasPage",
                    parameters);

                if (!allElementsDecrypted)
                {
                    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                    {
                        ShowEncryptionWarning();
                    }
                }
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                return OpenResult.ok;
            }
            catch (CraftingDocumentNS.CraftingDocumentOpenSaveException e) when (e.Cause == CraftingDocumentNS.CraftingDocumentOpenSaveException.ECause.newerVersion)
            {
                await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_newer_ccm, "File is a newer version of ccm which cannot be loaded"));
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
                return OpenResult.error;
            }
            catch (Exception)
            {
                await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data"));
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
            }

            return OpenResult.error;
        }

        private async void ShowEncryptionWarning()
        {
            await _dialog.DisplayAlertAsync(
                _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning"),
                _i18n.GetString2(LanguageKeys.crafting_project_decrypt_content_lost, "Unable to decrypt certain content. Encrypted content will not be imported."),
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK")
                );
        }

        /// <summary>
        /// Static handlers receive the view model inside the tuple, so the hook does not capture
        /// this instance in a closure.
        /// </summary>
        private static Task MsgQuasaBexDesignHandler((CraftingMachineHomePageViewModel, byte[], QuasaBexDataType, string) tuple)
        {
            tuple.Item1.HandleQuasaBexDesign(tuple.Item2, tuple.Item3, tuple.Item4);
            return Task.CompletedTask;
        }

        private static Task MsgQuasaBexLibFontHandler((CraftingMachineHomePageViewModel, int) tuple)
        {
            tuple.Item1.HandleQuasaBexLibraryFontPurchaseList();
            return Task.CompletedTask;
        }

        private static Task MsgQuasaBexCaptureRequestHandler((CraftingMachineHomePageViewModel, string) tuple)
        {
            tuple.Item1.HandleQuasaBexCaptureMatRequest(tuple.Item1, tuple.Item2);
            return Task.CompletedTask;
        }

        private static Task MsgQuasaBexBase64DesignHandler((CraftingMachineHomePageViewModel, byte[]) tuple)
        {
            // Base64 payloads are always treated as ccm with an empty file name.
            tuple.Item1.HandleQuasaBexDesign(tuple.Item2, QuasaBexDataType.ccm, "");
            return Task.CompletedTask;
        }

        private void SetupQuasaBexMessageHandler()
        {
            _quasaBexMsgHandler = new();
            _quasaBexMsgHandler.QuasaBexMessageReceiver = _msnMsgRecvr;
        }

        internal void HandleQuasaBexDesign(byte[] data, QuasaBexDataType dataType, string filename)
        {
            new QuasaBexFileOpener
            {
                I18n = _i18n,
                PageDialogService = _dialog,
                LibSodium = _libSodium,
                MsnCryptKeys = _msnCryptKeys,
                CraftingLastUsedColors = _lastUsedColors,
                HandleNavigation = async (document) =>
                {
                    await _navigation.NavigateAsync(
                        "CraftingMachineCanvasPage",
                        new Dictionary<string, object>
                        {
                            { "CraftingDocument", document }
                        }
                    );
                }
            }.HandleQuasaBexDesign(data, dataType, filename);
        }

        internal void HandleQuasaBexLibraryFontPurchaseList()
        {
            _craftingFontProvider.UpdateFontsSubscription().FireAndForgetSafeAsync();
        }

        internal async void HandleQuasaBexCaptureMatRequest(CraftingMachineHomePageViewModel vm, string _requesterId)
        {
            var navigationStack = Shell.Current.Navigation.NavigationStack.ToList();
            if (navigationStack.Any())
            {
                // The capture popup opens only while this home page is the top of the Shell stack;
                // otherwise the request is ignored.
                if (navigationStack.Last().GetType() == typeof(CraftingMachineHomePage))
                {
                    await Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await _navigation.NavigateAsync(
                                "CaptureAlertPopup",
                                new Dictionary<string, object> { { "KEY_CAPTURE", _requesterId } }
                            );
                        });
                    });
                }
            }
        }

        public Task OnNavigatedFrom(NavigationType navigationType)
        {
            // Unhook keys mirror the platform checks used when hooking in OnNavigatedTo, so
            // Android and desktop unhook only what they hooked.
            _quasaBexMsgHandler.UnhookQuasaBexDesignsMessages(nameof(CraftingMachineHomePageViewModel) + QuasaBexConstants.FILE);
            _quasaBexMsgHandler.UnhookQuasaBexLibFontMessages(nameof(CraftingMachineHomePageViewModel) + QuasaBexConstants.FONTS);
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                _quasaBexMsgHandler.UnhookQuasaBexImageCaptureMessages(nameof(CraftingMachineHomePageViewModel) + QuasaBexConstants.CAPTUREMAT);
            }

            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                _quasaBexMsgHandler.UnhookQuasaBexBase64DesignsMessages(nameof(CraftingMachineHomePageViewModel) + QuasaBexConstants.KEY_BASE64);
            }
            return Task.CompletedTask;
        }

        private async Task OnNewProjectWithWidthAndHeight(
            float widthInMm,
            float heightInMm)
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
                await Task.Run(() => Task.Delay(1000));
                var parameters = new Dictionary<string, object>
                    {
                        { "SetNewProjectName", _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled") },
                        { "NewProjectSize", new NewProjectSize() { WidthInMm = widthInMm, HeightInMm = heightInMm } }
                    };

                await _navigation.NavigateAsync(
                    "CraftingMachineCanvasPage",
                    parameters);

                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNewProjectWithWidthAndHeight " + e.Message);
            }
        }

        private Task ShowSpinnerAndRunTask(Func<Task<object>> f)
        {
            return Task.Run(async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(() => LoadingCanvasPage = true);
                await Task.Run(() => Task.Delay(250));
            }).ContinueWith(async task1 =>
            {
                try
                {
                    if (MainThread.IsMainThread)
                    {
                        await f();
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(f);
                    }

                    MainThread.BeginInvokeOnMainThread(() => LoadingCanvasPage = false);

                }
                catch
                {
                    MainThread.BeginInvokeOnMainThread(() => LoadingCanvasPage = false);
                }
            });

        }

        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            try
            {
                if (parameters == null)
                {
                    Console.WriteLine("Parameters are null.");
                    return;
                }
                // Only whether the key is present matters, not its value.
                if (!parameters.TryGetValue("DontHookQuasaBexMessagesInCraftingMachineHome", out object dontHookMsgs))
                {
                    _quasaBexMsgHandler.HookQuasaBexDesignsMessages(
                    this,
                    nameof(CraftingMachineHomePage),
                    parameters,
                    MsgQuasaBexDesignHandler);

                    _quasaBexMsgHandler.HookQuasaBexLibFontMessages(
                        this,
                        nameof(CraftingMachineHomePage),
                        parameters,
                        MsgQuasaBexLibFontHandler);

                    if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                    {
                        _quasaBexMsgHandler.HookQuasaBexImageCaptureMessages(
                            this,
                            nameof(CraftingMachineHomePage),
                            parameters,
                            MsgQuasaBexCaptureRequestHandler);
                    }

                    if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
                    {
                        _quasaBexMsgHandler.HookQuasaBexBase64DesignsMessages(
                            this,
                            nameof(CraftingMachineHomePage),
                            parameters,
                            MsgQuasaBexBase64DesignHandler);
                    }
                }
                if (!parameters.TryGetValue("NewProjectSize", out var newProjectSizeValue))
                {
                    Console.WriteLine("NewProjectSize not found. Attempting to check accessory usage.");
                    var locale = await LocaleService.GetCurrentLocaleAsync();
                     Console.WriteLine(locale);
                    // The accessory reminder runs only for these lowercase locale codes and only
                    // when no new project size was passed.
                    var supportedLocales = new HashSet<string> { "en-us", "en-ca",
                        "fr-ca" };
                    if (supportedLocales.Contains(locale)){
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            CheckAccessoryUsage(locale); 
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error in CheckAccessoryUsage: " + e.Message);
                        }
                    });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unhandled error in OnNavigatedTo: " + ex.Message);
            }
            WeakReferenceMessenger.Default.Send("LoadRecentFiles");

            // The icon shows the stored flag first and then updates once the live check below
            // finishes.
            if (_preferences.Get("IsUpdateAvailable", false))
            {
                WeakReferenceMessenger.Default.Send("showUpdateIcon");
            }
            else
            {
                WeakReferenceMessenger.Default.Send("hideUpdateIcon");
            }
            await CheckForFirmwareUpdatesAsync();
            // A NewProjectSize parameter goes straight to a blank canvas and skips the license
            // refresh, defaults prompt and recent-file selection.
            if (parameters.TryGetValue("NewProjectSize", out var newProjectSize))
            {
                await OnNewProjectWithWidthAndHeight(((NewProjectSize)newProjectSize).WidthInMm, ((NewProjectSize)newProjectSize).HeightInMm);
                return;
            }
            UpdateCraftingFontsLicenses();
            userId = _preferences.Get<string>("UserId", null);

            if (userId != null)
                emailId = _preferences.Get<string>(userId, null);

            // The defaults prompt appears only when no units are stored for the signed-in user and
            // no defaults were ever saved.
            if (emailId == null && _preferences.Get("CraftingDefaultDefined", false) == false)
                await RequestDefaultsAsync();

            SelectRecentFiles();

            BumpMeasurementUnits();
        }

        public void BumpMeasurementUnits()
        {
            OnPropertyChanged("MeasurementUnits");
        }
        private Task<bool> RequestDefaultsAsync()
        {
            // Keeps a second navigation from opening another defaults dialog while one is still
            // open; that caller gets false at once.
            if (_inRegisterDefaultsAsyncCounter > 0)
            {
                return Task.FromResult(false);
            }
            _inRegisterDefaultsAsyncCounter++;
            var tcs = new TaskCompletionSource<bool>();
            Task.Factory.StartNew(() =>
            {
                Dictionary<string, object> parameters = new();
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    bool taskCompletionResult = false;
                    var dialogResult = await RequestDefaultsModalViewModel.GenerateVM().GeneratePopup(parameters);
                    if (dialogResult != null)
                    {
                        TriggerCoachMarksEvent?.Invoke(this, EventArgs.Empty);
                        bool userDefined = dialogResult.GetValue<bool>("CraftingDefaultDefined");
                        string measurementsUnits = dialogResult.GetValue<string>("Units");
                        // One grid cell is 10 mm for metric and 12.7 mm (half an inch) for
                        // imperial.
                        float gridSizeInMm = measurementsUnits == "mm" ? 10 : 12.7f;
                        // Units and grid are saved only when the dialog confirms the user chose
                        // them; closing with a result still completes as true.
                        if (userDefined)
                        {
                            _preferences.Set(CraftingUnitsKey, measurementsUnits);
                            _preferences.Set("CraftingDefaultDefined", userDefined);
                            _preferences.Set(nameof(CraftingMachineCanvasPageViewModel.GridSizeInMm), gridSizeInMm);


                            if (userId != null)
                                _preferences.Set(userId, measurementsUnits);
                        }

                        taskCompletionResult = true;
                    }

                    // Both the result and the counter reset run on the main thread after the popup
                    // closes.
                    tcs.SetResult(taskCompletionResult);
                    _inRegisterDefaultsAsyncCounter -= 1;
                });
            });

            return tcs.Task;
        }
        private async Task HandleNavigationToSewnetHomePage()
        {
            var navigationStack = _navigation.GetNavigationStack();
            var indexOfSewnetHomePage = navigationStack.ToList().FindIndex(p => p is SewnetHomePage);
            if (indexOfSewnetHomePage >= 0)
            {
                // Removes pages so SewnetHomePage sits just below the current page before going
                // back. Example: a stack of 5 with SewnetHomePage at index 1 removes 2 pages.
                int pagesToRemove = navigationStack.Count - indexOfSewnetHomePage - 2;
                for (int i = 0; i < pagesToRemove; i++)
                {
                    _navigation.RemoveCurrentPage();
                }
                _navigation.GetNavigationStack();
                await _navigation.NavigateAsync("..");
            }
            else
            {
                await _navigation.NavigateAsync("SewnetHomePage");
            }
        }

        public bool DoesMeasurementPopShownAlready()
        {
            return _preferences.Get("CraftingDefaultDefined", false);
        }

        public void OnAppearing()
        {
            _preferences.Set<bool>("IsUpdateAvailable", false, null);
        }

        public void OnDisappearing()
        {
            if (Device.RuntimePlatform == "MacCatalyst")
            {
                MessagingCenter.Unsubscribe<object, string>(this, "SignoutAction");
                MessagingCenter.Send<object, ValueTuple<bool, int>>(this, "EnableTopMenu", new ValueTuple<bool, int>(false, 0));
            }
        }

        private async void CheckAccessoryUsage(string locale)
        {
            await LoadProductDataAsync();
            List<string> productIds = new List<string>();
            var accessoryDataService = new AccessoryDataService();
            var accessoryKeys = new List<string>
            {
                "12_12_standard", "12_24_standard", "24_24_standard",
                "12_12_fabric", "12_24_fabric", "24_24_fabric",
                "deepcut_blade", "basic_blade", "rotary_blade",
                "deboss_tool", "engraving_tool"
            };

            // Without product data no thresholds can be built, so no reminders are shown.
            if (_productList == null)
                return;

            var usageThresholds = new Dictionary<string, int>
            {
                { "12_12_standard", _productList.MatThreshold },
                { "12_24_standard", _productList.MatThreshold },
                { "24_24_standard", _productList.MatThreshold },
                { "12_12_fabric", _productList.MatThreshold },
                { "12_24_fabric", _productList.MatThreshold },
                { "24_24_fabric", _productList.MatThreshold },
                { "deepcut_blade", _productList.BasicBladeThreshold },
                { "basic_blade", _productList.BasicBladeThreshold },
                { "rotary_blade", _productList.RotaryBladeThreshold },
            { "deboss_tool", _productList.BasicBladeThreshold },
            { "engraving_tool", _productList.BasicBladeThreshold }
            };

            var accessoryUsage = new Dictionary<string, int>();
            var reminderCountdowns = new Dictionary<string, int>();

            foreach (var key in accessoryKeys)
            {
                accessoryUsage[key] = await accessoryDataService.GetAccessoryUsage(key);
                reminderCountdowns[key] = await accessoryDataService.GetAccessoryReminderCountdown(key);
            }

            foreach (var key in accessoryKeys)
            {
                // A reminder is offered only when usage reaches the threshold and that accessory's
                // countdown is exactly zero.
                if (accessoryUsage[key] >= usageThresholds[key] && reminderCountdowns[key] == 0)
                {
                    productIds.Add(key);
                }
            }

            if (productIds.Count > 0)
            {
                await ShowAccessoryPopups(productIds, accessoryDataService, locale);
            }
        }

        private async Task ShowAccessoryPopups(List<string> productIds, AccessoryDataService accessoryDataService,
            string locale)
        {
            // Popups are shown one after another; each waits for the previous one to close.
            foreach (var productId in productIds)
            {
                var viewModel = new AccessoryThresholdPopupViewModel(_navigation, this.Analytics, _productUpsellService, locale);
                var popupClosedTask = new TaskCompletionSource<bool>();
                var popupStartTime = DateTime.UtcNow;

                viewModel.OnPopupClosed += () =>
                {
                    // Duration is measured from just before the push, in whole seconds.
                    var popupDuration = (int)(DateTime.UtcNow - popupStartTime).TotalSeconds;
                    Analytics.TrackEvent("crafting_upsell_popup_duration", new Dictionary<string, object>
                                                                    {
                                                                        {"ProductID", productId },
                                                                        {"DurationSeconds", popupDuration }
                                                                    });
                    popupClosedTask.SetResult(true);
                };

                try
                {
                    await MainThread.InvokeOnMainThreadAsync(async () => {
                        await _navigation.PushModalAsync(new AccessoryThresholdPopup(viewModel), new Dictionary<string, object>
                                {
                                    { "ProductID", productId},
                                    { "Locale", locale}
                                });
                    });
                    // If the popup never raises OnPopupClosed, this wait does not finish and later
                    // popups are not shown.
                    await popupClosedTask.Task;

                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error showing popup for {productId}: {ex.Message}");
                }
            }
        }

    }
}
