using quasaBex.App.Shared.Utility;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.SewingAssistant.Models;
using Newtonsoft.Json;
using NetworkConnection;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
#if WINDOWS
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific;
using WApplication = Microsoft.UI.Xaml.Application;
using WNavigationView = Microsoft.UI.Xaml.Controls.NavigationView;
#endif

namespace Cyvarix.Crafting.ViewModels
{
    public class CraftingFirmwareUpdatePopupViewModel : ViewModelBase
    {
        private enum FirmwareUpgradeStatus
        {
            Unchecked,
            UpgradeAvailable,
            UpgradeInProgress,
            UpgradeComplete,
            ErrorOccured,
        }

        public enum FirmwareUpdateStatus
        {
            None,
            FirmwareOnly,
            WifiOnly,
            Both,
        }
        public class LanguageItem
        {
            public string Key { get; set; }
            public string Text { get; set; }

            public LanguageItem(string key, string text)
            {
                Key = key;
                Text = text;
            }
        }

        private readonly INavigationService _navigation;
        private readonly II18n _i18n;
        private readonly IPreferences _preferences;
        private readonly IPageDialogService _dialog;
        private readonly ICraftingMachinesService _craftingMachinesService;
        private readonly IMomentoUsbFactory _usbFactory;
        private Action<(AppEnums.FirmwarePopupOtions, Dictionary<string, object?>?)> ClosePopupAction;

        public string MachineGetter { get; set; }

        private bool _IsInHelpMode;
        public bool IsInHelpMode
        {
            get { return _IsInHelpMode; }
            set
            {
                SetProperty(ref _IsInHelpMode, value);

                // Notify that HelpButtonBackgroundColor has changed
                RaisePropertyChanged(nameof(HelpButtonBackgroundColor));

                // Notify that HelpButtonIconColor has changed
                RaisePropertyChanged(nameof(HelpButtonIconColor));
            }
        }

        public static string FirmwareLanguageKey { get { return "FirmwareLanguageKey"; } }

        private bool _isFirmwareLanguageButtonClicked;
        public bool IsFirmwareUpdateLanguageClicked { get { return _isFirmwareLanguageButtonClicked; } set { SetProperty(ref _isFirmwareLanguageButtonClicked, value); } }

        private bool _isLangugeOptionVisible;
        public bool IsLangugeOptionVisible { get { return _isLangugeOptionVisible; } set { SetProperty(ref _isLangugeOptionVisible, value); } }

        private string _languageTitle;
        public string LanguageTitle { get { return _languageTitle; } set { SetProperty(ref _languageTitle, value); } }

        private bool _isSelectLangugeVisible;
        public bool IsSelectLangugeVisible { get { return _isSelectLangugeVisible; } set { SetProperty(ref _isSelectLangugeVisible, value); } }

        private bool _isFirmwareUpgradeNotAvailable;
        public bool IsFirmwareUpgradeNotAvailable { get { return _isFirmwareUpgradeNotAvailable; } set { SetProperty(ref _isFirmwareUpgradeNotAvailable, value); } }

        private bool _isUpgradeNeeded;
        public bool IsUpgradeNeeded { get { return _isUpgradeNeeded; } set { SetProperty(ref _isUpgradeNeeded, value); } }

        private bool _isFirmwareLanguageSelected;
        public bool IsFirmwareLanguageSelected { get { return _isFirmwareLanguageSelected; } set { SetProperty(ref _isFirmwareLanguageSelected, value); } }

        private string _informationText;
        public string InformationText { get { return _informationText; } set { SetProperty(ref _informationText, value); } }

        private ICollection<LanguageItem> _languageItems;
        public ICollection<LanguageItem> LanguageItems { get { return _languageItems; } set { SetProperty(ref _languageItems, value); } }

        private LanguageItem _languageItem;
        public LanguageItem SelectedLanguage { get { return _languageItem; } set { SetProperty(ref _languageItem, value); } }

        public ICollection<String> FirmwareLanguages;

        private String _currentSoftwareVersion;
        public String CurrentSoftwareVersion { get { return _currentSoftwareVersion; } set { SetProperty(ref _currentSoftwareVersion, value); } }

        private String _latestSoftwareVersion;
        public String LatestSoftwareVersion { get { return _latestSoftwareVersion; } set { SetProperty(ref _latestSoftwareVersion, value); } }

        private string _btnCancelText;
        public string BtnCancelText { get { return _btnCancelText; } set { SetProperty(ref _btnCancelText, value); } }

        public Dictionary<string, LanguageParams> Languages;
        private bool _showFirmwareUpdateConfirmButton;
        private string _btnApplyText;
        private bool _showFirmwareUpdateCancelButton;

        public string BtnApplyText { get { return _btnApplyText; } set { SetProperty(ref _btnApplyText, value); } }

        public bool ShowFirmwareUpdateConfirmButton
        {
            get
            {
                return _showFirmwareUpdateConfirmButton;
            }
            set
            {
                SetProperty(ref _showFirmwareUpdateConfirmButton, value);
            }
        }

        public bool ShowFirmwareUpdateCancelButton
        {
            get
            {
                return _showFirmwareUpdateCancelButton;
            }
            set
            {
                SetProperty(ref _showFirmwareUpdateCancelButton, value);
            }
        }

        public ICommand FirmwareCancelCommand => new Command(OnCancelFirmwareUpdate);
        public ICommand FirmwareLanguageCancelCommand => new Command(OnCancelLanguageFirmwareUpdate);
        public ICommand FirmwareUpdateConfirmCommand => new AsyncRelayCommand(FirmwareUpdateConfirmButtonCliked);
        public ICommand LanguageChangedCommand => new Command(OnLanguageChanged);
        public ICommand MachineLanguageUpdateCommand => new AsyncRelayCommand(FirmwareUpdateConfirmButtonCliked);
        public ICommand HelpCommand => new Command<object>(async helpViewID => await OnHelp(helpViewID));
        public ICommand HelpLanguageCmd => new Command<object>(async helpViewID => await OnHelpLanguageAction(helpViewID));
        public ICommand DirectHelpCommand => new Command<object>(async helpViewID => await OnDirectHelp(helpViewID));

        private (CraftingMachinesInfoStatus, Dictionary<CraftingMachinesInfoType, String>?)? _collectedMachineInfo;
        private Func<Task<CraftingMachinesItem>>? _machineGetter;
        public string TextOK => _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");

        public CraftingFirmwareUpdatePopupViewModel(INavigationService navigation,
            IPreferences preferences,
            IPageDialogService dialog,
           ICraftingMachinesService craftingMachinesService,
            II18n i18n, IMomentoUsbFactory usbFactory, IAnalytics analytics) : base(analytics)
        {
            _showFirmwareUpdateCancelButton = true;
            _filenamesExtracted = new List<string>();
            _openConnections = new List<ICutterConnection>();

            _navigation = navigation;
            _dialog = dialog;
            _preferences = preferences;
            _i18n = i18n;
            _craftingMachinesService = craftingMachinesService;
            _folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _folder = Path.Combine(_folder, "firmware-update");
            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }

            _btnCancelText = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
            _btnApplyText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_now, "Update Now");

            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                _usbFactory = Microsoft.Maui.Controls.Application.Current?.Handler.MauiContext.Services.GetService<IMomentoUsbFactory>();
            }
            else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                _usbFactory = Microsoft.Maui.Controls.Application.Current?.Handler.MauiContext.Services.GetService<IMomentoUsbFactory>();
            }
        }

        public async void InitializeAsync(Dictionary<string, object?> parameters)
        {
            LanguageTitle = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_firmware_ug_select_language, "Select Language"), null);
            IsLangugeOptionVisible = false;
            IsSelectLangugeVisible = false;
            if (parameters.TryGetValue<Func<Task<CraftingMachinesItem>>>(nameof(MachineGetter), out var UGmachineGetter))
            {
                _machineGetter = UGmachineGetter;
            }
            var extraInfoLetter = "…";  // "\u2026" // "Ellipsis";
            InformationText = $"{_i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_please_wait, "Please Wait")}{extraInfoLetter}";
            if (_machineGetter != null)
            {
                // Get machine info
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var mm = await _machineGetter();
                    await CollectInfo(mm);
                });
            }
        }

        private int FindFirmwareUpdatePartCount()
        {
            var fileCnt = 0;
            if (MainFirmwareDownloadUrls != null)
            {
                fileCnt = MainFirmwareDownloadUrls.Count;
            }

            if (WifiFirmwareDownloadUrl != null)
            {
                fileCnt++;
            }

            return fileCnt;
        }

        private void OnLanguageChanged()
        {
            if (FirmwareLanguages != null && FirmwareLanguages.Count > 0 && FirmwareLanguages.Contains(SelectedLanguage.Text) && LatestSoftwareVersion == null && IsFirmwareLanguageSelected)
            {
                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_change_language, "To change your machine to this language, tap the settings icon in the top-right corner of the Momento LCD screen and select Language.");
                ShowFirmwareUpdateConfirmButton = false;
            }
            else
            {
                _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeAvailable;
                if (FirmwareLanguages != null && FirmwareLanguages.Count > 1 && FirmwareLanguages.Contains(SelectedLanguage.Text) && IsFirmwareLanguageSelected)
                {
                    InformationText = "";
                }
                else
                {
                    InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_available, "An update is available.");
                    _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeAvailable;
                }
                SetLanguageFirmwareUrl();
                UpdateInformationText();
                ShowFirmwareUpdateConfirmButton = true;
            }
        }

        private FirmwareUpdateStatus GetFirmwareUpdateStatus()
        {
            var hasFirmware = (MainFirmwareDownloadUrls != null) && MainFirmwareDownloadUrls.Count > 0;
            var hasWifi = WifiFirmwareDownloadUrl != null;
            if (hasFirmware && hasWifi)
            {
                return FirmwareUpdateStatus.Both;
            }
            else if (hasFirmware)
            {
                return FirmwareUpdateStatus.FirmwareOnly;
            }
            else if (hasWifi)
            {
                return FirmwareUpdateStatus.WifiOnly;
            }
            else
            {
                return FirmwareUpdateStatus.None;
            }
        }

        private async Task CollectInfo(CraftingMachinesItem? item)
        {
            _collectedMachineInfo = await _craftingMachinesService.CollectMachineInfo(item);
            var dict = _collectedMachineInfo?.Item2;
            if (dict != null && dict.Count > 0)
            {
                var kvp = dict.FirstOrDefault(o => o.Key == CraftingMachinesInfoType.machineLanguages);
                CurrentSoftwareVersion = dict.FirstOrDefault(s => s.Key == CraftingMachinesInfoType.softwareVersion).Value;

                if (kvp.Value != null)
                {
                    FirmwareLanguages = new List<String>();
                    foreach (var language in kvp.Value.Split(','))
                    {
                        if (language != "")
                        {
                            FirmwareLanguages.Add(language.Trim());
                        }
                    }
                }
            }
            if (_collectedMachineInfo == null)
            {
                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_failed_get_machine_info, "Failed to collect machine information.");
                return;
            }
            var (machineInfoStatus, dictionary) = _collectedMachineInfo.Value;
            if (machineInfoStatus == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_not_connected, "Not Connected");
                return;
            }

            InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_determine_version, "Determining firmware version");

            var wifiVersion = "";

            try
            {
                wifiVersion = dictionary[CraftingMachinesInfoType.wifiFirmwareVersion];
            }
            catch (Exception) { }

            var collectUpdatesStream = CheckForUpdates(dictionary[CraftingMachinesInfoType.softwareVersion],
                                                                dictionary[CraftingMachinesInfoType.hardwareVersion],
                                                                wifiVersion);
            await foreach (var stage in collectUpdatesStream)
            {
                switch (stage)
                {
                    case CraftingDownloaderStage.downloadNotNeeded:
                        if (IsFirmwareLanguageSelected && FirmwareLanguages != null && FirmwareLanguages.Contains(SelectedLanguage.Text))
                        {
                            SetInformationText();
                        }
                        else
                        {
                            InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_none_available, "No updates available. Your machine is up-to-date.");
                        }
                        IsLangugeOptionVisible = false;
                        ShowFirmwareUpdateConfirmButton = false;
                        break;
                    case CraftingDownloaderStage.errorCannotConnectToUrl:
                        InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_error, "An error has occurred. Please try again later.");
                        break;
                    case CraftingDownloaderStage.downloadNeeded:
                        _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeAvailable;
                        ShowFirmwareUpdateConfirmButton = true;
                        IsLangugeOptionVisible = !IsFirmwareUpgradeNotAvailable;
                        IsSelectLangugeVisible = true;
                        if(IsFirmwareLanguageSelected && FirmwareLanguages!= null && FirmwareLanguages.Contains(SelectedLanguage.Text))
                        {
                            SetInformationText();
                        } else
                        {
                            InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_available, "An update is available.");
                        }

                        var c = FindFirmwareUpdatePartCount();
                        if (c > 1)
                        {
                            InformationText += " " + _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applied_in_n_parts, "This will be applied in {0} parts.", c);
                        }
                        switch (GetFirmwareUpdateStatus())
                        {
                            case FirmwareUpdateStatus.FirmwareOnly:
                                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_available, "An update is available.");
                                break;
                            case FirmwareUpdateStatus.WifiOnly:
                                if (!IsFirmwareLanguageSelected)
                                {
                                    InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_wifi_board, "An update is available .This update is to the Wi-Fi module in your machine and will not change the current Firmware version number.");
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
        }

        private List<string> _filenamesExtracted;
        public string FormUrlForDownloadCheck(String? softwareVersion = null, String? hardwareVersion = null, String? wifiVersion = null)
        {
            var url = quasaBex.App.Shared.Utility.ServerAddress.Apply((DownloadQAService.DownloadQA) ? "https://download.example/qa/updatecheck/momento2/" : "https://download.example/updatecheck/momento2/");
            if (softwareVersion != null)
            {
                url += "?SVER=" + softwareVersion;
            }
            if (hardwareVersion != null)
            {
                url += "&HVER=" + hardwareVersion;
            }
            if (wifiVersion != null)
            {
                url += "&WVER=" + wifiVersion;
            }
            bool userFirmwareDev = _preferences.Get("language_dev_default_display", false);

            if (userFirmwareDev)
            {
                url += "&mode=dev";
            }

            return url;
        }
        List<String> MainFirmwareDownloadUrls;
        String WifiFirmwareDownloadUrl;

        private void Extract(Stream strmIn, String filename)
        {
            String filename2 = filename + ".bin";
            _filenamesExtracted.Add(filename2);
            using (var streamWriter = File.Create(Path.Combine(_folder, filename2)))
            {
                strmIn.Seek(0, SeekOrigin.Begin);
                strmIn.CopyTo(streamWriter);
            }
        }

        List<ICutterConnection> _openConnections;
        private CraftingFirmwareUpdatePopupViewModel.FirmwareUpgradeStatus _firmwareUpgradeStage;
        private string _folder;

        private async IAsyncEnumerable<CraftingDownloaderStage> CheckForUpdates(string softwareVersion, string hardwareVersion, string wifiVersion)
        {
            IsUpgradeNeeded = false;
            IsFirmwareUpgradeNotAvailable = false;
            using (var client = new HttpClient())
            {
                String url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);
                HttpResponseMessage response = null;

                CraftingDownloaderStage? updateAvailable = null;

                try
                {
                    updateAvailable = null;

                    response = await client.GetAsync(url);
                    response.LogIt();
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {

                        using (var memoryStream = new MemoryStream())
                        {
                            await response.Content.CopyToAsync(memoryStream);
                            var str = System.Text.Encoding.ASCII.GetString(memoryStream.ToArray());

                            DownloadCheckJsonObject myDeserializedObjList = JsonConvert.DeserializeObject<DownloadCheckJsonObject>(str);
                            Languages = myDeserializedObjList.languages;
                            LatestSoftwareVersion = myDeserializedObjList.version_numbers?.FirstOrDefault();
                            if (LatestSoftwareVersion == null && IsFirmwareLanguageSelected)
                            {
                                updateAvailable = CraftingDownloaderStage.downloadNotNeeded;
                            }
                            if (Languages != null && Languages.Count > 0)
                            {
                                IsLangugeOptionVisible = true;
                                IsSelectLangugeVisible = true;
                                LanguageItems = new List<LanguageItem>();
                                AddLanguages(Languages);
                                SetDefaultLanguage();

                                if (myDeserializedObjList.version_numbers == null && myDeserializedObjList.wifi_version_number == null)
                                {
                                    IsUpgradeNeeded = false;
                                }
                                else
                                {
                                    LatestSoftwareVersion = myDeserializedObjList.version_numbers?.FirstOrDefault();
                                    IsUpgradeNeeded = true;
                                }
                                if (!IsUpgradeNeeded && !IsFirmwareLanguageSelected)
                                {
                                    IsLangugeOptionVisible = false;
                                    updateAvailable = CraftingDownloaderStage.downloadNotNeeded;
                                }
                                if (SelectedLanguage != null)
                                {
                                    if (!IsFirmwareLanguageSelected && myDeserializedObjList.version_numbers == null)
                                    {
                                        IsFirmwareUpgradeNotAvailable = true;
                                    }
                                    if (myDeserializedObjList.wifi_version_number != null)
                                    {
                                        WifiFirmwareDownloadUrl = myDeserializedObjList.wifi_download_url;
                                    }
                                    SetLanguageFirmwareUrl();
                                }
                            }
                            else
                            {
                                MainFirmwareDownloadUrls = myDeserializedObjList.download_urls;
                                WifiFirmwareDownloadUrl = myDeserializedObjList.wifi_download_url;
                            }

                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    {
                        updateAvailable = CraftingDownloaderStage.downloadNotNeeded;
                    }
                    else
                    {
                        updateAvailable = CraftingDownloaderStage.errorCannotConnectToUrl;
                    }
                }
                catch (Exception ex)
                {
                    updateAvailable = CraftingDownloaderStage.errorCannotConnectToUrl;
                }

                if (updateAvailable == null)
                {
                    yield return CraftingDownloaderStage.downloadNeeded;
                }
                else
                {
                    yield return updateAvailable.Value;
                }
            }
        }

        public void SetLanguageFirmwareUrl()
        {
            MainFirmwareDownloadUrls = new List<string>();
            if (IsFirmwareUpgradeNotAvailable)
            {
                IsLangugeOptionVisible = false;
            }
            else
            {
                IsLangugeOptionVisible = true;
                var url = Languages.FirstOrDefault(item => item.Key == SelectedLanguage.Key).Value.url;
                MainFirmwareDownloadUrls.Add(url);
            }
        }

        public void SetDefaultLanguage()
        {
            if (FirmwareLanguages != null && FirmwareLanguages.Count > 0)
            {
                String selectedLanguageKey = FirmwareLanguages.FirstOrDefault();
                SelectedLanguage = LanguageItems.FirstOrDefault(item => item.Text == selectedLanguageKey);
            }
            else
            {
                SelectedLanguage = LanguageItems.FirstOrDefault();
            }
        }

        private async Task OnHelpLanguageAction(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            string id = HelpView.ID.helpid_craft_output_select_language.ToString("g");
            var key = HelpButtonDialogViewModel.IdUrlKey;
            await HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object?>() { { key, id } });
        }

        public void AddLanguages(Dictionary<string, LanguageParams> firmwareLanguages)
        {
            foreach (var l in firmwareLanguages)
            {
                var textEndOfKey = "(" + l.Key.ToUpperInvariant() + ")";
                var localeMissingIndex = l.Value.english_name.Replace(textEndOfKey.ToString(), "").ToLowerInvariant();
                var translatedName = _i18n.GetString2("crafting_firmware_ug_select_dropdown_" + localeMissingIndex.ToString(), "Language Name");
                var languageItem = new LanguageItem(l.Key, l.Value.english_name);
                if (translatedName != null && !translatedName.Contains("_"))
                {
                    languageItem = new LanguageItem(l.Key, translatedName);
                }
                LanguageItems.Add(languageItem);
            }
        }
        private void UpdateInformationText()
        {
            if (!IsFirmwareLanguageSelected && WifiFirmwareDownloadUrl != null)
            {
                if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
                {
                    var c = FindFirmwareUpdatePartCount();
                    if (c > 1)
                    {
                        InformationText += " " + _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applied_in_n_parts, "This will be applied in {0} parts.", c);
                    }
                }
                else
                {
                    InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_wifi_board, "An update is available .This update is to the Wi-Fi module in your machine and will not change the current Firmware version number.");
                }
            }
        }

        private async IAsyncEnumerable<CraftingDownloaderStage> DownloadUpdates()
        {
            using (var client = new HttpClient())
            {
                String? filename = null;
                HttpResponseMessage? response = null;
                bool isResponseReceived = false;
                bool hasCompletedDownloading = false;
                bool isSucceeded = false;
                int partsExtracted = 0;

                // Download

                int n = 1;
                foreach (var url in MainFirmwareDownloadUrls)
                {

                    filename = "firmware_part" + (n++);
                    try
                    {
                        isResponseReceived = false;
                        response = await client.GetAsync(url);
                        response.LogIt();
                        response.EnsureSuccessStatusCode();
                        isResponseReceived = true;
                    }
                    catch (Exception ex)
                    {
                    }

                    if (filename != null && isResponseReceived && response != null)
                    {
                        hasCompletedDownloading = true;
                        try
                        {
                            var responseStream = await response.Content.ReadAsStreamAsync();

                            Extract(responseStream, filename);
                            isSucceeded = true;
                            partsExtracted++;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    filename = null;
                }

                if (!hasCompletedDownloading)
                {
                    yield return CraftingDownloaderStage.errorCannotConnectToUrl;
                }
                if (!isSucceeded || partsExtracted < MainFirmwareDownloadUrls.Count)
                {
                    yield return CraftingDownloaderStage.downloadAndInstallFailed;
                }
                else
                {
                    yield return CraftingDownloaderStage.downloadAndInstallSucceeded;
                }
            }
        }

        private async Task<bool> SendFirmwareContentToCutter(string firmwareFilePath, ICutterConnection con, String machineDescription)
        {

            byte[]? fileBytes = null;

            try
            {
                fileBytes = File.ReadAllBytes(firmwareFilePath);
            }
            catch (Exception ex)
            {
                return false;
            }


            return await SendFirmwareBytesToCutter(fileBytes, con, machineDescription);
        }

        private async Task<bool> SendFirmwareBytesToCutter(byte[]? firmwareBytes, ICutterConnection con, String machineDescription)
        {
            if (firmwareBytes != null && firmwareBytes.Length > 0)
            {

                con.InstallDefaultLoggerIfDebug();

                int timeout = 2000000;

                if (!await con.SendBytes(firmwareBytes, timeout))
                {
                    _firmwareUpgradeStage = CraftingFirmwareUpdatePopupViewModel.FirmwareUpgradeStatus.ErrorOccured;
                    return false;
                }

            }
            return true;
        }
        private void CloseLastOpenConnection()
        {
            if (_openConnections.Count > 0)
            {
                var cutterConnection = _openConnections.Last();
                if (cutterConnection != null)
                {
                    cutterConnection.Close();
                }
                _openConnections.Remove(cutterConnection);
            }
        }

        private void CloseAllLastOpenConnection()
        {
            foreach (var conn in _openConnections)
            {
                try
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            try
            {
                if (_openConnections.Count > 0)
                {
                    _openConnections.RemoveRange(0, _openConnections.Count - 1);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async Task<bool> ApplyFirmwareUpdatesViaWiFi(string craftMathineIp, string filename)
        {
            CloseLastOpenConnection();

            string firmwareFilePath = Path.Combine(_folder, filename);

            ICutterConnection? con = await CutterConnectionFactory.MakeTCPIPConnection(craftMathineIp, 2000);
            _openConnections.Add(con);

            if (con == null)
            {
                return false;
            }

            if (!await SendFirmwareContentToCutter(firmwareFilePath, con, craftMathineIp)) return false;

            return true;
        }

        private async Task<bool> ApplyFirmwareUpdatesViaUSB(String filename)
        {
            string firmwareFilePath = Path.Combine(_folder, filename);

            ICutterConnection? con = await _usbFactory.CreateConnection();
            if (con == null)
            {
                return false;
            }

            if (!await SendFirmwareContentToCutter(firmwareFilePath, con, "usb")) return false;

            return true;
        }

        private String NewLine { get { return "\r\n"; } }

        private async Task<bool> ApplyMachineFirmwareUpdatesFileAsync(string filename, string? craftMachineIp)
        {
            ShowFirmwareUpdateCancelButton = false;

            bool isConnectionSuccessful = false;

            if (_nFirmwarePartsToApply > 1)
            {
                InformationText = _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applying_update_part_n_of_m, "Applying update part {0} of {1}",
                                        _iFirmwarePartsToApply.ToString(), _nFirmwarePartsToApply.ToString());
            }
            else
            {
                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_applying_update, "Applying update");
            }

            InformationText += NewLine + NewLine +
                              _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_2, "The update process may take a few minutes...") + NewLine + NewLine +
                              _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_sleep, "For best results, please keep your device ...");

            // Actually apply the machine updates

            if (craftMachineIp != null)
            {
                isConnectionSuccessful = await ApplyFirmwareUpdatesViaWiFi(craftMachineIp, filename);
            }
            else
            {
                isConnectionSuccessful = await ApplyFirmwareUpdatesViaUSB(filename);
            }
            return isConnectionSuccessful;
        }

        private async Task<bool> ApplyWiFiFirmware(string craftMachineIp, string WifiFirmwareDownloadUrl)
        {
            ShowFirmwareUpdateCancelButton = false;

            if (_nFirmwarePartsToApply > 1)
            {
                InformationText = _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applying_update_part_n_of_m, "Applying update part {0} of {1}",
                                        _iFirmwarePartsToApply.ToString(), _nFirmwarePartsToApply.ToString());
            }
            else
            {
                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_applying_update, "Applying update");
            }

            InformationText += NewLine + NewLine +
                              _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_1_updated, "The update process may take a minute...") + NewLine + NewLine +
                              _i18n.GetString2(LanguageKeys.crafting_firmware_ug_click_ok_after_reboot_updated, "Click OK once it has finished rebooting");

            ICutterConnection? con;

            if (craftMachineIp == null)
            {
                con = await _usbFactory.CreateConnection();
            }
            else
            {
                con = await CutterConnectionFactory.MakeTCPIPConnection(craftMachineIp, 2000);
            }

            if (con == null)
            {
                return false;
            }
            try
            {
                con.InstallDefaultLoggerIfDebug();
                await con.SendCommandNoResponseAsync(NetworkConnection.NetworkUtilities.CyreRaCommandNoReply.UpWiFi, WifiFirmwareDownloadUrl);
            }
            finally
            {
                con?.Close();
            }
            return true;
        }




        private int _nFirmwarePartsToApply;
        private int _iFirmwarePartsToApply;


        public async Task FirmwareUpdateConfirmButtonCliked()
        {
            IsSelectLangugeVisible = false;
            IsLangugeOptionVisible = false;
            var (machineInfoStatus, dict) = _collectedMachineInfo.Value;
            if (machineInfoStatus == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                return;
            }

            if (_firmwareUpgradeStage == FirmwareUpgradeStatus.UpgradeAvailable)
            {

                _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeInProgress;

                // Calculate total count of firmwares to apply
                _nFirmwarePartsToApply = FindFirmwareUpdatePartCount();
                _iFirmwarePartsToApply = 0;
                if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
                {
                    ShowFirmwareUpdateConfirmButton = false;
                    LanguageTitle = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_project_output_panel_update_firmware, "Update Firmware"), null); // Firmware Update
                    InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_downloading, "Downloading...");

                    var downloadFileStream = DownloadUpdates();
                    await foreach (var stage in downloadFileStream)
                    {
                        switch (stage)
                        {
                            case CraftingDownloaderStage.errorCannotConnectToUrl:

                                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_error, "An error has occurred. Please try again later.");

                                return;
                            case CraftingDownloaderStage.downloadAndInstallFailed:
                                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_error, "An error has occurred. Please try again later.");
                                return;
                            case CraftingDownloaderStage.downloadAndInstallSucceeded:
                                InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_installing, "Installing");

                                break;
                        }
                    }

                }
            }
            if (_firmwareUpgradeStage == FirmwareUpgradeStatus.UpgradeInProgress)
            {
                bool isConnectionSuccessful = false;

                DeviceDisplay.Current.KeepScreenOn = true;

                if (WifiFirmwareDownloadUrl != null && _iFirmwarePartsToApply == 0)
                {
                    if (dict.TryGetValue(CraftingMachinesInfoType.is_wifi, out var is_wifi) && is_wifi == "1")
                    {
                        var wifi_network_ip = dict[CraftingMachinesInfoType.best_ip_address];
                        if (!Utilities.ValidateIPv4(wifi_network_ip)) return;

                        _iFirmwarePartsToApply++;
                        ShowFirmwareUpdateConfirmButton = false;
                        isConnectionSuccessful = await ApplyWiFiFirmware(wifi_network_ip, WifiFirmwareDownloadUrl);
                        if (!isConnectionSuccessful) _iFirmwarePartsToApply--;
                        BtnApplyText = TextOK;
                        ShowFirmwareUpdateConfirmButton = true;
                    }

                    if (!isConnectionSuccessful && dict.TryGetValue(CraftingMachinesInfoType.is_usb, out var is_usb) && is_usb == "1")
                    {
                        _iFirmwarePartsToApply++;
                        ShowFirmwareUpdateConfirmButton = false;
                        isConnectionSuccessful = await ApplyWiFiFirmware(null, WifiFirmwareDownloadUrl);
                        BtnApplyText = TextOK;
                        ShowFirmwareUpdateConfirmButton = true;
                    }
                }
                else if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
                {
                    var filename = (WifiFirmwareDownloadUrl != null) ? _filenamesExtracted[_iFirmwarePartsToApply - 1] : _filenamesExtracted[_iFirmwarePartsToApply];
                    if (dict.TryGetValue(CraftingMachinesInfoType.is_wifi, out var is_wifi) && is_wifi == "1")
                    {
                        var wifi_network_ip = dict[CraftingMachinesInfoType.best_ip_address];
                        if (!Utilities.ValidateIPv4(wifi_network_ip)) return;

                        _iFirmwarePartsToApply++;
                        ShowFirmwareUpdateConfirmButton = false;
                        isConnectionSuccessful = await ApplyMachineFirmwareUpdatesFileAsync(filename, wifi_network_ip);
                        if (!isConnectionSuccessful) _iFirmwarePartsToApply--;
                        BtnApplyText = TextOK;
                        ShowFirmwareUpdateConfirmButton = true;
                    }

                    if (!isConnectionSuccessful && dict.TryGetValue(CraftingMachinesInfoType.is_usb, out var is_usb) && is_usb == "1")
                    {
                        _iFirmwarePartsToApply++;
                        ShowFirmwareUpdateConfirmButton = false;
                        isConnectionSuccessful = await ApplyMachineFirmwareUpdatesFileAsync(filename, null);
                        BtnApplyText = TextOK;
                        ShowFirmwareUpdateConfirmButton = true;
                    }
                }

                if (!isConnectionSuccessful)
                {
                    InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_error, "An error has occurred. Please try again later.");
                    _firmwareUpgradeStage = FirmwareUpgradeStatus.ErrorOccured;
                    return;
                }
                if (_iFirmwarePartsToApply < _nFirmwarePartsToApply)
                {
                    _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeInProgress;
                }
                else
                {
                    _firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeComplete;
                }
                return;
            }

            if (_firmwareUpgradeStage == FirmwareUpgradeStatus.UpgradeComplete)
            {
                MessagingCenter.Send<object, bool>(this, "UpgradeComplete", true);
                DeviceDisplay.Current.KeepScreenOn = false;
                IsSelectLangugeVisible = true;
                IsLangugeOptionVisible = true;
                if (!DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                {
                    CloseLastOpenConnection();
                }
                else
                {
                    CloseAllLastOpenConnection();
                }
                if (IsFirmwareUpdateLanguageClicked)
                {
                    ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.LanguageCancel, null));
                }
                else
                {
                    ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.FirmwareCancel, null));
                }
            }
            if (_firmwareUpgradeStage == FirmwareUpgradeStatus.ErrorOccured)
            {
                IsSelectLangugeVisible = false;
                IsLangugeOptionVisible = false;
                DeviceDisplay.Current.KeepScreenOn = false;
                CloseLastOpenConnection();
                if (IsFirmwareUpdateLanguageClicked)
                {
                    ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.LanguageCancel, null));
                }
                else
                {
                    ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.FirmwareCancel, null));
                }
            }
        }


        private void OnCancelLanguageFirmwareUpdate()
        {
            IsSelectLangugeVisible = false;
            IsLangugeOptionVisible = false;
            ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.LanguageCancel, null));
        }

        private void OnCancelFirmwareUpdate()
        {
            IsSelectLangugeVisible = false;
            IsLangugeOptionVisible = false;
            ClosePopupAction?.Invoke((AppEnums.FirmwarePopupOtions.FirmwareCancel, null));
        }

        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        public Microsoft.Maui.Graphics.Color HelpButtonBackgroundColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonIconColor;
                }
                else
                {
                    return AppColors.GetColor(nameof(AppColors.PanelBackground));
                }
            }
        }

        public Microsoft.Maui.Graphics.Color HelpButtonIconColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonActiveIconColor;
                }
                else
                {
                    return AppColors.PrimaryTextColor;
                }
            }
        }

        private async Task OnDirectHelp(object helpViewID)

        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            IsInHelpMode = true;
            string id = HelpView.ID.helpid_crafting_machine_crafting_firmware_update_popup.ToString("g");
            var key = HelpButtonDialogViewModel.IdUrlKey;
            await HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object?>() { { key, id } });
            IsInHelpMode = false;
        }
        protected async Task OnHelp(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            if (helpViewID is HelpView.ID _id)
            {
                string id = _id.ToString();
                await OnHelpWithID(id);
                IsInHelpMode = false;
            }
            else if (helpViewID is string id)
            {
                await OnHelpWithID(id);
                IsInHelpMode = false;
            }
        }
        private void SetInformationText()
        {
            InformationText = "";
        }

        public void InitialiseCloseAction(Action<(AppEnums.FirmwarePopupOtions, Dictionary<string, object?>?)> closeAction)
        {
            this.ClosePopupAction = closeAction; ;
        }

        private async Task OnHelpWithID(string sid3)
        {
            if (sid3?.Equals(nameof(AppEnums.NotAHelpViewID.not_a_helpid_toggle_help_mode)) ?? false)
            {
                ToggleHelpMode.Execute(null);
                return;
            }

            var key = HelpButtonDialogViewModel.IdUrlKey;
            await HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object?>() { { key, sid3 } });

        }
    }
}
