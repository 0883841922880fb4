using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using System.Collections.Generic;
using quasaBex.App.Shared.Models;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using quasaBex.App.Shared.Models.Exceptions;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Controls;
using EmbroideryApp.Cutter;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.ViewModels.Embroidery.Panels.Output;
using quasaBex.App.Shared.ViewModels.Embroidery.Panels.Position;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics.Platform;
using NetworkConnection;
using Newtonsoft.Json;
using System.IO.Compression;

namespace EmbroideryApp.ViewModels
{
    public class CraftingFirmwareUpdatePopupViewModel : ViewModelBase
    {
		private readonly INavigationService _navigation;
		private readonly II18n _i18n;	
		private readonly IPreferences _preferences;
		private readonly IPageDialogService _dialog;
		private readonly ICraftingMachinesService _craftingMachinesService;
		private readonly IMomentoUsbFactory _usbFactory;
		private Action<(EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions, Dictionary<string, object>)> ClosePopupAction; 
		public string MachineGetter { get; set; } 
		public bool IsInHelpMode
		{
			get => _IsInHelpMode;
			set
			{
				SetProperty(ref _IsInHelpMode, value);
				RaisePropertyChanged(nameof(HelpButtonBackgroundColor));
				RaisePropertyChanged(nameof(HelpButtonIconColor));
			}
		}

		public static string FirmwareLanguageKey => "FirmwareLanguageKey";

		private bool _IsInHelpMode = false;
		private bool _isFirmwareLanguageButtonClicked = false;
		private bool _isLangugeOptionVisible = false;
		private string _languageTitle;
		private bool _isSelectLangugeVisible = false;
		private bool _isFirmwareUpgradeNotAvailable = false;
		private bool _isUpgradeNeeded = false;
		private bool _isFirmwareLanguageSelected = false;
		private string _informationText;
		private ICollection<LanguageItem> _languageItems;
		private LanguageItem _languageItem;
		public ICollection<string> FirmwareLanguages;
		private string _currentSoftwareVersion;
		private string _latestSoftwareVersion;
		private string _btnCancelText;
		public Dictionary<string, LanguageParams> Languages;
		private bool _showFirmwareUpdateConfirmButton = false;
		private string _btnApplyText;
		private bool _showFirmwareUpdateCancelButton = true;
		private Func<Task<CraftingMachinesItem>> _machineGetter;
		private (CraftingMachinesInfoStatus status, Dictionary<CraftingMachinesInfoType, string> dict)? _collectedMachineInfo;
		private string _folder;
		private List<string> _filenamesExtracted = new List<string>();
		private List<string> MainFirmwareDownloadUrls;
		private string WifiFirmwareDownloadUrl;
		private List<ICutterConnection> _openConnections = new();
		private FirmwareUpgradeStatus _firmwareUpgradeStage;
		private int _nFirmwarePartsToApply;
		private int _iFirmwarePartsToApply;

		public bool IsFirmwareUpdateLanguageClicked
		{
			get { return _isFirmwareLanguageButtonClicked; }
			set { SetProperty(ref _isFirmwareLanguageButtonClicked, value); }
		}
		public bool IsLangugeOptionVisible
		{
			get { return _isLangugeOptionVisible; }
			set { SetProperty(ref _isLangugeOptionVisible, value); }
		}

		public string LanguageTitle
		{
			get { return _languageTitle; }
			set { SetProperty(ref _languageTitle, value); }
		}

		public bool IsSelectLangugeVisible
		{
			get { return _isSelectLangugeVisible; }
			set { SetProperty(ref _isSelectLangugeVisible, value); }
		} 
		public bool IsFirmwareUpgradeNotAvailable
		{
			get { return _isFirmwareUpgradeNotAvailable; }
			set { SetProperty(ref _isFirmwareUpgradeNotAvailable, value); }
		}
		public bool IsUpgradeNeeded
		{
			get { return _isUpgradeNeeded; }
			set { SetProperty(ref _isUpgradeNeeded, value); }
		}
		public bool IsFirmwareLanguageSelected
		{
			get { return _isFirmwareLanguageSelected; }
			set { SetProperty(ref _isFirmwareLanguageSelected, value); }
		}

		public string InformationText
		{
			get { return _informationText; }
			set { SetProperty(ref _informationText, value); }
		}

		public ICollection<LanguageItem> LanguageItems
		{
			get { return _languageItems; }
			set { SetProperty(ref _languageItems, value); }
		}
		public LanguageItem SelectedLanguage
		{
			get { return _languageItem; }
			set { SetProperty(ref _languageItem, value); }
		}
		
		public string CurrentSoftwareVersion
		{
			get { return _currentSoftwareVersion; }
			set { SetProperty(ref _currentSoftwareVersion, value); }
		}
		public string LatestSoftwareVersion
		{
			get { return _latestSoftwareVersion; }
			set { SetProperty(ref _latestSoftwareVersion, value); }
		}

		public string BtnCancelText
		{
			get { return _btnCancelText; }
			set { SetProperty(ref _btnCancelText, value); }
		}

		public bool ShowFirmwareUpdateConfirmButton
		{
			get { return _showFirmwareUpdateConfirmButton; }
			set { SetProperty(ref _showFirmwareUpdateConfirmButton, value); }
		}
		public string BtnApplyText
		{
			get { return _btnApplyText; }
			set { SetProperty(ref _btnApplyText, value); }
		}
		public bool ShowFirmwareUpdateCancelButton
		{
			get { return _showFirmwareUpdateCancelButton; }
			set { SetProperty(ref _showFirmwareUpdateCancelButton, value); }
		}

		public ICommand FirmwareCancelCommand => new Command(OnCancelFirmwareUpdate);
		public ICommand FirmwareLanguageCancelCommand => new Command(OnCancelLanguageFirmwareUpdate);
		public ICommand FirmwareUpdateConfirmCommand => new AsyncRelayCommand(FirmwareUpdateConfirmButtonCliked);
		public ICommand LanguageChangedCommand => new Command(OnLanguageChanged);
		public ICommand MachineLanguageUpdateCommand => new AsyncRelayCommand(FirmwareUpdateConfirmButtonCliked);
		public ICommand HelpCommand => new Command(async (object helpViewID) => await OnHelp(helpViewID));

		public ICommand HelpLanguageCmd => new Command(async (object helpViewID) => await OnHelpLanguageAction(helpViewID));
		public ICommand DirectHelpCommand => new Command(async (object helpViewID) => await OnDirectHelp(helpViewID));

		public string TextOK => _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
		public CraftingFirmwareUpdatePopupViewModel(INavigationService navigation, IPreferences preferences, IPageDialogService dialog, ICraftingMachinesService craftingMachinesService, II18n i18n, IMomentoUsbFactory usbFactory, IAnalytics analytics) : base(analytics)
        {
	        _navigation = navigation;
	        _dialog = dialog;
	        _preferences = preferences;
	        _i18n = i18n;
	        _craftingMachinesService = craftingMachinesService;
	        _folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
	        _folder = Path.Combine(_folder, "firmware-update");
		    
			if(!Directory.Exists(_folder))
			{
				Directory.CreateDirectory(_folder);
			}
			   
		    _btnCancelText = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
		    _btnApplyText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_now, "Update Now");
		    
		    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
		    {
			    _usbFactory = Application.Current?.Handler.MauiContext.Services.GetService<IMomentoUsbFactory>();
		    }
        }

        // this one is called from the popup
        public async void InitializeAsync(Dictionary<string, object> parameters)
        {
	        LanguageTitle = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_firmware_ug_select_language, "Select Language"), null);
	        IsLangugeOptionVisible = false;
	        IsSelectLangugeVisible = false;

	        if (parameters.TryGetValue<Func<Task<CraftingMachinesItem>>>("MachineGetter", out var getterFunction))
	        {
		        _machineGetter = getterFunction;
	        }
	        
	        var dots = "…";
	        InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_please_wait, "Please Wait") + dots;
			
			if(_machineGetter != null)
			{
				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					var item = await _machineGetter();
					await CollectInfo(item);
				});
			}
        }
		private int FindFirmwareUpdatePartCount()
		{
			int iUpdate = 0;
			if (MainFirmwareDownloadUrls != null)
			{
				iUpdate = MainFirmwareDownloadUrls.Count;
			}
			if (WifiFirmwareDownloadUrl != null)
			{
				iUpdate++;
			}
			return iUpdate;
		}

		private void OnLanguageChanged()
		{
			if (((FirmwareLanguages != null && FirmwareLanguages.Count > 0) && FirmwareLanguages.Contains(SelectedLanguage.Text)) && (LatestSoftwareVersion == null) && IsFirmwareLanguageSelected == true)
			{
				InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_change_language, "To change your machine to this language, tap the settings icon in the top-right corner of the Momento LCD screen and select Language.");
				ShowFirmwareUpdateConfirmButton = false;
			}
			else
			{
				_firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeAvailable;

				if (FirmwareLanguages != null && FirmwareLanguages.Count > 1 && FirmwareLanguages.Contains(SelectedLanguage.Text) && IsFirmwareLanguageSelected == true)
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
			var hasFirmware = (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0);
			var hasWifi = (WifiFirmwareDownloadUrl != null);
			if (hasFirmware && hasWifi)
			{
				return FirmwareUpdateStatus.Both;
			}
			if (hasFirmware)
			{
				return FirmwareUpdateStatus.FirmwareOnly;
			}
			if (hasWifi)
			{
				return FirmwareUpdateStatus.WifiOnly;
			}
			return FirmwareUpdateStatus.None;
		}
		public enum FirmwareUpdateStatus
		{
			None,
			FirmwareOnly,
			WifiOnly,
			Both
		}

		private async Task CollectInfo(CraftingMachinesItem item)
		{
			// collect info from machine
			_collectedMachineInfo = await _craftingMachinesService.CollectMachineInfo(item);

			var machineInfo = _collectedMachineInfo?.dict;
			if (machineInfo != null && machineInfo.Count > 0)
			{
				// check languages supported
				var firmwareLanguages = machineInfo.FirstOrDefault(kvp => kvp.Key == CraftingMachinesInfoType.machineLanguages);
				CurrentSoftwareVersion = machineInfo.FirstOrDefault(kvp => kvp.Key == CraftingMachinesInfoType.softwareVersion).Value;

				if (firmwareLanguages.Value != null)
				{
					FirmwareLanguages = new List<string>();
					var langSplit = firmwareLanguages.Value.Split(',');
					foreach (var lang in langSplit)
					{
						if (lang != "")
							FirmwareLanguages.Add(lang.Trim());
					}
				}
			}

			if (_collectedMachineInfo == null)
			{
				InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_failed_get_machine_info, "Failed to collect machine information.");
				return;
			}

			var (collectInfoResult, dict) = _collectedMachineInfo.Value;

			if (collectInfoResult == CraftingMachinesInfoStatus.errorCannotConnect)
			{
				InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_not_connected, "Not Connected");
				return;
			}

			InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_determine_version, "Determining firmware version");
			// if above worked, then feed information into update checker

			string wifiVersion = "";
			try
			{
				wifiVersion = dict[CraftingMachinesInfoType.wifiFirmwareVersion];
			}
			catch (Exception ex) { }

			await foreach (var item2 in CheckForUpdates(dict[CraftingMachinesInfoType.softwareVersion], dict[CraftingMachinesInfoType.hardwareVersion], wifiVersion))
			{
				switch (item2)
				{
					case CraftingDownloaderStage.downloadNotNeeded:
						if (IsFirmwareLanguageSelected == true && FirmwareLanguages != null && FirmwareLanguages.Contains(SelectedLanguage.Text))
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
						if (_firmwareUpgradeStage == FirmwareUpgradeStatus.UpgradeAvailable)
						{
							ShowFirmwareUpdateConfirmButton = true;
							IsLangugeOptionVisible = !IsFirmwareUpgradeNotAvailable;
							IsSelectLangugeVisible = true;
							if (IsFirmwareLanguageSelected == true && FirmwareLanguages != null && FirmwareLanguages.Contains(SelectedLanguage.Text))
							{
								SetInformationText();
							}
							else
							{
								InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_available, "An update is available.");
							}
							var countUpdate = FindFirmwareUpdatePartCount();

							if (countUpdate > 1)
								InformationText += " " + _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applied_in_n_parts, "This will be applied in {0} parts.", countUpdate);

							var updateStatus = GetFirmwareUpdateStatus();

							switch (updateStatus)
							{
								case FirmwareUpdateStatus.FirmwareOnly:
								{
									InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_available, "An update is available.");
									break;
								}

								case FirmwareUpdateStatus.WifiOnly:
								{
									if (IsFirmwareLanguageSelected == false)
									{
										InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_wifi_board, "An update is available .This update is to the Wi-Fi module in your machine and will not change the current Firmware version number.");
									}
									break;
								}
							}
						}
						
						break;
				}
			}

		}
		public string FormUrlForDownloadCheck(string softwareVersion = null, string hardwareVersion = null, string wifiVersion = null)
		{
			string url = DownloadQAService.DownloadQA ? "https://updates.example/qa/updatecheck/momento2/" : "https://updates.example/updatecheck/momento2/";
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
			
#if DEBUG
			url += "&mode=dev";
#else
			if (_preferences.Get<bool>("language_dev_default_display", false))
				url += "&mode=dev";
#endif
			
			return url;
		}
		
		private void Extract(Stream strmIn, string filename)
		{
			var notarPath = filename + ".bin";
			
			_filenamesExtracted.Add(notarPath);
			
			using (var fileOut = File.Create(Path.Combine(this._folder, notarPath)))
			{
				strmIn.Seek(0, SeekOrigin.Begin);
				strmIn.CopyTo(fileOut);
			}
		}
		private async IAsyncEnumerable<CraftingDownloaderStage> CheckForUpdates(string softwareVersion, string hardwareVersion, string wifiVersion)
		{
			// default is to show disabled update button
			IsUpgradeNeeded = false;
			IsFirmwareUpgradeNotAvailable = false;

			using var httpClient = new HttpClient();

			// take to url
			string url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);
			
			// returns link download
			HttpResponseMessage response = null;
			CraftingDownloaderStage? returnSTage = null;
			try
			{
				response = await httpClient.GetAsync(url);
				
				LogItExtension.LogIt(response);
				// if link is available, trigger download of file
				if (response.StatusCode == HttpStatusCode.OK)
				{
					string json;
					using (var contentStream = new MemoryStream())
					{
						await response.Content.CopyToAsync(contentStream);
						// n.b. json is always ascii 
						json = Encoding.ASCII.GetString(contentStream.ToArray());
					}

					DownloadCheckJsonObject r = JsonConvert.DeserializeObject<DownloadCheckJsonObject>(json);

					Languages = r.languages;
					LatestSoftwareVersion = r.version_numbers?.FirstOrDefault(); // good enough for checks

					// no firmware update needed, but maybe they want to change to different language
					if ((LatestSoftwareVersion == null) & (IsFirmwareLanguageSelected == true))
					{
						returnSTage = CraftingDownloaderStage.downloadNotNeeded;
					}

					if (Languages != null && Languages.Count > 0)
					{
						IsLangugeOptionVisible = true;
						IsSelectLangugeVisible = true;
						LanguageItems = new List<LanguageItem>();
						AddLanguages(Languages);
						SetDefaultLanguage();

						if (r.version_numbers == null && r.wifi_version_number == null)
							IsUpgradeNeeded = false;
						else
						{
							LatestSoftwareVersion = r.version_numbers?.FirstOrDefault(); // good enough for checks
							IsUpgradeNeeded = true;
						}

						// if not upgrading or changing language, do nothing
						if (IsUpgradeNeeded == false && IsFirmwareLanguageSelected == false)
						{
							IsLangugeOptionVisible = false;
							returnSTage = CraftingDownloaderStage.downloadNotNeeded;  // so that buttons can be updated
						}
						if (SelectedLanguage != null)
						{
							if (IsFirmwareLanguageSelected == false && r.version_numbers == null)
							{
								IsFirmwareUpgradeNotAvailable = true;
							}
							if (r.wifi_version_number != null)
							{
								WifiFirmwareDownloadUrl = r.wifi_download_url;
							}
							SetLanguageFirmwareUrl();

						}
						
					}
					else
					{
						MainFirmwareDownloadUrls = r.download_urls;
						WifiFirmwareDownloadUrl = r.wifi_download_url;
					}

				}

				else
				{
					if (response.StatusCode == HttpStatusCode.NoContent)
					{
						returnSTage = CraftingDownloaderStage.downloadNotNeeded;
					}
					else
					{
						returnSTage = CraftingDownloaderStage.errorCannotConnectToUrl;
					}
				}
			}
			catch (Exception ex) { returnSTage = CraftingDownloaderStage.errorCannotConnectToUrl; }
			
			if (returnSTage != null)
			{
				yield return returnSTage.Value;
			}
			else
			{
				yield return CraftingDownloaderStage.downloadNeeded;
			}

			returnSTage = null;
		}
		public void SetLanguageFirmwareUrl()
		{
			MainFirmwareDownloadUrls = new List<string>();
			if (IsFirmwareUpgradeNotAvailable)
			{
				IsLangugeOptionVisible = false;
				return;
			}
			IsLangugeOptionVisible = true;
			var url = Languages.FirstOrDefault(item => item.Key == SelectedLanguage.Key).Value.url;
			MainFirmwareDownloadUrls.Add(url);
		}
		public void SetDefaultLanguage()
		{
			if (FirmwareLanguages != null && FirmwareLanguages.Count > 0)
			{
				var selectedLanguageKey = FirmwareLanguages.FirstOrDefault(); // Get the first English name
				SelectedLanguage = LanguageItems.FirstOrDefault(item => item.Text == selectedLanguageKey); // Obtain the language corresponding to the key
			}
			else
			{
				SelectedLanguage = LanguageItems.FirstOrDefault();
			}
		}

		private async Task OnHelpLanguageAction(object helpViewID)
		{
			if (ClickHandler.Instance.IsDoubleClick()) return;
			var sid = HelpView.ID.helpid_craft_output_select_language.ToString("g");
			await HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object>
			{
				{
					HelpButtonDialogViewModel.IdUrlKey, sid
				}
			});

		}
		public void AddLanguages(Dictionary<string, LanguageParams> firmwareLanguages)
		{
			foreach (var language in firmwareLanguages)
			{
				string LanguageKey = $"({language.Key.ToUpperInvariant()})";

				var LanguageName = _i18n.GetString2("crafting_firmware_ug_select_dropdown_" + language.Value.english_name.Replace(LanguageKey.ToString(), "").ToLowerInvariant(), "Language Name");
				LanguageItem languageObj = new LanguageItem(language.Key, language.Value.english_name);

				if (LanguageName != null && !LanguageName.Contains("_"))
				{
					languageObj = new LanguageItem(language.Key, LanguageName);
				}

				LanguageItems.Add(languageObj);
			}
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

		private void UpdateInformationText()
		{
			if (!IsFirmwareLanguageSelected && WifiFirmwareDownloadUrl != null)
			{
				if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
				{
					var countUpdate = FindFirmwareUpdatePartCount();
					if (countUpdate > 1)
						InformationText += " " + _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applied_in_n_parts, "This will be applied in {0} parts.", countUpdate);
				}
				else
				{
					InformationText = _i18n.GetString2(LanguageKeys.crafting_machine_info_label_wifi_board, "An update is available .This update is to the Wi-Fi module in your machine and will not change the current Firmware version number.");
				}
			}
		}
		private async IAsyncEnumerable<CraftingDownloaderStage> DownloadUpdates()
		{
			using var httpClient = new HttpClient();
			var successDownload = false;
			Stream contentStream = null;
			HttpResponseMessage response = null;
			var noPartDownloaded = true;
			var successExtract = false;
			int partsExtracted = 0;

			int count = 1;
			string fileName = null;

			foreach (var url in MainFirmwareDownloadUrls)
			{
				fileName = "firmware_part" + (count++).ToString();

				try
				{
					successDownload = false;

					if (contentStream == null)
					{
						// for some reason this can throw an 
						// ObjectDisposedException here after the app has returned from sleep, but while the firmware image is downloading
						// destreaming probably This happens even though failures are caught here 
						// for now, at least catch error!
						response = await httpClient.GetAsync(url);
						LogItExtension.LogIt(response);
						response.EnsureSuccessStatusCode();
					}

						
					successDownload = true;
				}
				catch(Exception ex) {}

				if (fileName != null && successDownload && (contentStream != null || response != null))
				{
					noPartDownloaded = false;
					try
					{
						var partStream = contentStream ?? await response.Content.ReadAsStreamAsync();

						Extract(partStream, fileName);
						
						successExtract = true;
						partsExtracted++;
					}
					catch(Exception ex)
					{
						
					}
				}
				fileName = null;
			}
			
			if (noPartDownloaded)
			{
				yield return CraftingDownloaderStage.errorCannotConnectToUrl;
			}
			if (successExtract == false || partsExtracted < MainFirmwareDownloadUrls.Count)
			{
				yield return CraftingDownloaderStage.downloadAndInstallFailed;
			}
			else
			{
				yield return CraftingDownloaderStage.downloadAndInstallSucceeded;
			}
		}

		private async Task<bool> SendFirmwareContentToCutter(string firmwareFilePath, ICutterConnection con, string machineDescription)
		{
			// send entire firmware file as it contains header 

			byte[] firmwareFullContent = null;
			try
			{
				firmwareFullContent = File.ReadAllBytes(firmwareFilePath);
			}
			catch (Exception ex)
			{
				return false;
			}

			return await SendFirmwareBytesToCutter(firmwareFullContent, con, machineDescription);
		}

		private async Task<bool> SendFirmwareBytesToCutter(byte[] firmwareBytes, ICutterConnection con, string machineDescription)
		{

			if (firmwareBytes is { Length: > 0 })
			{
				con.InstallDefaultLoggerIfDebug();

				int timeout = 2000000; // allow long time for firmware update!

				if (!await con.SendBytes(firmwareBytes, timeout))
				{
					_firmwareUpgradeStage = FirmwareUpgradeStatus.ErrorOccured;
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

				cutterConnection?.Close();
				_openConnections.Remove(cutterConnection);
			}

		}

		private void CloseAllLastOpenConnection()
		{
			foreach (var connection in _openConnections)
			{
				try
				{
					connection?.Close();
				}
				catch(Exception ex)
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
			catch (Exception exx)
			{
				
			}
		}
		
		
		private async Task<bool> ApplyFirmwareUpdatesViaWiFi(string craftMathineIp, string filename)
		{
			CloseLastOpenConnection();

			var firmwareFilePath = Path.Combine(this._folder, filename);


			var connection = await CutterConnectionFactory.MakeTCPIPConnection(craftMathineIp, 2000);
			
			_openConnections.Add(connection);

			if (connection == null)
			{
				return false;
			}

			if (await SendFirmwareContentToCutter(firmwareFilePath, connection, craftMathineIp))
			{
				return true;
			}
			return false;
		}
		
		private async Task<bool> ApplyFirmwareUpdatesViaUSB(string filename)
		{
			var firmwareFilePath = Path.Combine(this._folder, filename);
			
			var connection = await _usbFactory.CreateConnection();

			if (connection == null)
			{
				return false;
			}
			
			if (await SendFirmwareContentToCutter(firmwareFilePath, connection, "usb"))
			{
				return true;
			}
			
			return false;
		}


		private string NewLine => "\r\n";
		private async Task<bool> ApplyMachineFirmwareUpdatesFileAsync(string filename, string craftMachineIp)
		{
			ShowFirmwareUpdateCancelButton = false;
			bool bSend = false;

			if (_nFirmwarePartsToApply > 1)
			{
				InformationText = _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applying_update_part_n_of_m, "Applying update part {0} of {1}", _iFirmwarePartsToApply.ToString(), _nFirmwarePartsToApply.ToString());
			}
			else
			{
				InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_applying_update, "Applying update");
			}
			InformationText += NewLine + NewLine + _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_2, "The update process may take a few minutes...");
			InformationText += NewLine + NewLine + _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_sleep, "For best results, please keep your device ...");

			if (craftMachineIp != null)
			{
				bSend = await ApplyFirmwareUpdatesViaWiFi(craftMachineIp, filename);
			}
			else
			{
				bSend = await ApplyFirmwareUpdatesViaUSB(filename);
			}
			
			return bSend;
		}


		private async Task<bool> ApplyWiFiFirmware(string craftMachineIp, string WifiFirmwareDownloadUrl)
		{
			ShowFirmwareUpdateCancelButton = false;

			if (_nFirmwarePartsToApply > 1)
			{
				InformationText = _i18n.GetStringFormat(LanguageKeys.crafting_firmware_ug_applying_update_part_n_of_m, "Applying update part {0} of {1}", _iFirmwarePartsToApply.ToString(), _nFirmwarePartsToApply.ToString());
			}
			else
			{
				InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_applying_update, "Applying update");
			}
			InformationText += NewLine + NewLine + _i18n.GetString2(LanguageKeys.crafting_firmware_ug_instruction_message_1_updated, "The update process may take a minute...");
			InformationText += NewLine + NewLine + _i18n.GetString2(LanguageKeys.crafting_firmware_ug_click_ok_after_reboot_updated, "Click OK once it has finished rebooting");



			ICutterConnection connection;
			if (craftMachineIp == null)
			{
				connection = await _usbFactory.CreateConnection();
			}
			else
			{
				connection = await CutterConnectionFactory.MakeTCPIPConnection(craftMachineIp, 2000);
			}

			if (connection == null)
				return false;
			try
			{
				connection.InstallDefaultLoggerIfDebug();
				await connection.SendCommandNoResponseAsync(
					NetworkUtilities.CyreRaCommandNoReply.UpWiFi,
					WifiFirmwareDownloadUrl);
			}
			finally
			{
				connection?.Close();
			}
			return true;
		}
		public async Task FirmwareUpdateConfirmButtonCliked()
		{
			IsSelectLangugeVisible = false;
			IsLangugeOptionVisible = false;

			var (collectInfoStatus, dict) = _collectedMachineInfo.Value;

			if (collectInfoStatus == CraftingMachinesInfoStatus.errorCannotConnect)
			{
				// no longer connected, do nothing
				return;
			}
			if (_firmwareUpgradeStage == FirmwareUpgradeStatus.UpgradeAvailable)
			{
				_firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeInProgress;

				_nFirmwarePartsToApply = FindFirmwareUpdatePartCount();
				_iFirmwarePartsToApply = 0;

				if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
				{
					ShowFirmwareUpdateConfirmButton = false;
					LanguageTitle = _i18n.GetString(_i18n.GetString2(LanguageKeys.crafting_project_output_panel_update_firmware, "Update Firmware"), null);

					InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_downloading, "Downloading...");

					await foreach (var item in DownloadUpdates())
					{
						switch (item)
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
				var success = false;
				DeviceDisplay.Current.KeepScreenOn = true;

				string strWifiCheck;
				if (WifiFirmwareDownloadUrl != null && _iFirmwarePartsToApply == 0)
				{
					if (dict.TryGetValue(CraftingMachinesInfoType.is_wifi, out strWifiCheck) && strWifiCheck == "1")
					{
						var craftMachineIp = dict[CraftingMachinesInfoType.best_ip_address];
						if (!craftMachineIp.ValidateIPv4())
						{
							return;
						}
						_iFirmwarePartsToApply++;

						ShowFirmwareUpdateConfirmButton = false;
						success = await ApplyWiFiFirmware(craftMachineIp, WifiFirmwareDownloadUrl);
						if (!success) _iFirmwarePartsToApply--;
						BtnApplyText = TextOK;
						ShowFirmwareUpdateConfirmButton = true;
						
					}
					if (!success && dict.TryGetValue(CraftingMachinesInfoType.is_usb, out strWifiCheck) && strWifiCheck == "1")
					{
						_iFirmwarePartsToApply++;

						ShowFirmwareUpdateConfirmButton = false;
						success = await ApplyWiFiFirmware(null, WifiFirmwareDownloadUrl);
						BtnApplyText = TextOK;
						ShowFirmwareUpdateConfirmButton = true;

					}
				}
				else if (MainFirmwareDownloadUrls != null && MainFirmwareDownloadUrls.Count > 0)
				{
					string filename = WifiFirmwareDownloadUrl != null ? _filenamesExtracted[_iFirmwarePartsToApply - 1] : _filenamesExtracted[_iFirmwarePartsToApply];  // n.b. _iFirmwarePartsToApply is incremented before we start to apply the firmware!
					if (dict.TryGetValue(CraftingMachinesInfoType.is_wifi, out strWifiCheck) && strWifiCheck == "1")
					{
					    var craftMachineIp = dict[CraftingMachinesInfoType.best_ip_address];
					    if (!craftMachineIp.ValidateIPv4())
					    {
					        return;
					    }
					    _iFirmwarePartsToApply++;

					    ShowFirmwareUpdateConfirmButton = false;
					    success = await ApplyMachineFirmwareUpdatesFileAsync(filename, craftMachineIp);
					    if (!success) _iFirmwarePartsToApply--;
						BtnApplyText = TextOK;
					    ShowFirmwareUpdateConfirmButton = true;
					}
					if (!success)
					{
						if (dict.TryGetValue(CraftingMachinesInfoType.is_usb, out strWifiCheck) && strWifiCheck == "1")
						{
							_iFirmwarePartsToApply++;

							ShowFirmwareUpdateConfirmButton = false;
							success = await ApplyMachineFirmwareUpdatesFileAsync(filename, null);
							BtnApplyText = TextOK;
							ShowFirmwareUpdateConfirmButton = true;
						}
					}
				}
				if (!success)
				{
					InformationText = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_error, "An error has occurred. Please try again later.");
					_firmwareUpgradeStage = FirmwareUpgradeStatus.ErrorOccured;
				}
				else
				{
					if (_iFirmwarePartsToApply < _nFirmwarePartsToApply)
					{
						_firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeInProgress;
					}
					else
					{
						_firmwareUpgradeStage = FirmwareUpgradeStatus.UpgradeComplete;

					}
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
					ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.LanguageCancel, null));
				}
				else
				{
					ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.FirmwareCancel, null));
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
					ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.LanguageCancel, null));
				}
				else
				{
					ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.FirmwareCancel, null));
				}
			}
			
		}
		private enum FirmwareUpgradeStatus
		{
			Unchecked,
			UpgradeAvailable,
			UpgradeInProgress,
			UpgradeComplete,
			ErrorOccured
		}

        private void OnCancelLanguageFirmwareUpdate()
		{
			IsSelectLangugeVisible = false;
			IsLangugeOptionVisible = false;
			ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.LanguageCancel, null));	
		}
		private void OnCancelFirmwareUpdate()
		{
			IsSelectLangugeVisible = false;
			IsLangugeOptionVisible = false;
			ClosePopupAction?.Invoke((EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions.FirmwareCancel, null));	
		}
		public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

		private void OnToggleHelpMode()
		{
			IsInHelpMode = !IsInHelpMode;
		}
		public Color HelpButtonBackgroundColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor(nameof(AppColors.PanelBackground));

		public Color HelpButtonIconColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

		
		private async Task OnDirectHelp(object helpViewID)
		{
			if (ClickHandler.Instance.IsDoubleClick()) return;

            IsInHelpMode = true; // toggle on	
						          
			var sid = HelpView.ID.helpid_crafting_machine_crafting_firmware_update_popup.ToString("g");
			var key = HelpButtonDialogViewModel.IdUrlKey;
			
			await HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object>{
				{ key, sid }
			});

            IsInHelpMode = false; // toggle off
        }


        protected async Task OnHelp(object helpViewID)
        {
			if (ClickHandler.Instance.IsDoubleClick()) return;

            if (helpViewID is HelpView.ID id)
            {
				var sid = id.ToString();
	            await HelpActionAsync(sid);

				IsInHelpMode = false; // toggle off
	        }
			if (helpViewID is string sid2)
			{
				await HelpActionAsync(sid2);
				IsInHelpMode = false; // toggle off
			}
		}

		private void SetInformationText() 
		{
			InformationText = String.Empty;
		}

		public void InitialiseCloseAction(Action<(EmbroideryApp.Utility.AppEnums.FirmwarePopupOtions, Dictionary<string, object>)> closeAction)
		{
			ClosePopupAction = closeAction;
		}


		async Task HelpActionAsync(string sid3)
		{
			if (sid3?.Equals("not_a_helpid_toggle_help_mode") ?? false)
			{
				ToggleHelpMode.Execute(null);
				return;
			}

			await HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object>
			{
				{
					HelpButtonDialogViewModel.IdUrlKey, sid3
				}
			});
		}
	}

	
}
