using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Models;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Devices;
using Cyvarix.Crafting.Views.Controls.Crafting;
using System.IO;
using UglyToad.PdfPig.Content;
using Svg;
using CraftingDocumentNS;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;



#if ANDROID || IOS || MACCATALYST
using Microsoft.Maui.ApplicationModel.Communication;
#endif
#if Windows_x64
using Windows.Storage.Pickers;
#endif

namespace Cyvarix.Crafting.ViewModels.VaultLibrary
{
	public class RecentFilesViewModel : ViewModelBase, INavigationParameterReceiver
	{
		private bool _isBusy;

		private FileCardViewModel _selectedFile;
		private bool _shouldSelectLastItem;
		private bool _isFileOpening;
		private bool _isShowingSyncSpinner;
		private bool _isShowingDownloadMoreFilesSpinner;
		private bool _isRecentFileSelected;
		private string _renamedText;
		private string _welcomeToCraftingTextStart;
		private string _welcomeToCraftingTextEnd;
		public int PageIndexToLoad;

		public enum DesignType
		{
			CCM,
			PNG,
			JPG,
			PDF,
			BMP
		};

		// Services

		private readonly INavigationService _navigation;
        private readonly IPageDialogService _dialog;
        private readonly IPopupService _dialogService;
        private readonly II18n _i18n;
        private readonly ICraftingLastUsedColors _lastUsedColors;
        private readonly IPreferences _preferences;
        private readonly ILibSodium _libSodium;
        private readonly IMsnCryptKeys _msnCryptKeys;

        private readonly IRecentFilesService _recentFiles;
		private readonly IAppConnectivityService _appConnectivityService;
		private readonly IVault2API _vault2API;
		private readonly IVaultFileService _vaultFileService;
		private readonly IFilesCommonActionsService _filesCommonActionsService;
		private readonly IVaultSynchronizeService _vaultSynchronizeService;

        private CraftingEncryptionHelper EncryptionHelper { get; set; }

        private List<String> _vaultFileTypes = new List<string>() { "ccm" };
		private bool _isOnline = true;

		public RecentFilesViewModel(
			INavigationService navigation,
			IPageDialogService dialog,
			IPopupService popupService,
			II18n i18n,
			global::quasaBex.App.Shared.Services.IAnalytics analytics,
			IPreferences preferences,
			ICraftingLastUsedColors lastUsedColors,
			ILibSodium libSodium,
			IMsnCryptKeys msnCryptKeys,
			IRecentFilesService recentFiles,
			IAppConnectivityService appConnectivityService,
			IVault2API vaultAPI,
			IVaultFileService vaultFileService,
			IFilesCommonActionsService filesCommonActionsService,
			IVaultSynchronizeService vaultSynchronizeService
		) : base(analytics)
		{
			_navigation = navigation;
			_i18n = i18n;
			_dialog = dialog;
			_lastUsedColors = lastUsedColors;
			_preferences = preferences;
            _libSodium = libSodium;
			_dialogService = popupService;
			_msnCryptKeys = msnCryptKeys;
			_recentFiles = recentFiles;
			_appConnectivityService = appConnectivityService;
			_vault2API = vaultAPI;
			_vaultFileService = vaultFileService;
			_filesCommonActionsService = filesCommonActionsService;
			_vaultSynchronizeService = vaultSynchronizeService;

			EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);

			RecentFiles = new ObservableCollection<FileCardViewModel>();
            CraftingMatItems = new[]
                {
                    new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"")),
                    new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait")),
                    new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape")),
                    new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"")),
                    new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, "", i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
                };

            var welcomeTitle = _i18n.GetString2(LanguageKeys.crafting_project_welcome_title, "Welcome to quasaBex Crafting");
			WelcomeToCraftingTextStart = welcomeTitle.Trim();
			string tempString = "[CYVARIX]";
			int tempStringIndex = welcomeTitle.IndexOf(tempString);
			if (tempStringIndex >= 0)
			{
				WelcomeToCraftingTextStart = welcomeTitle.Substring(0, tempStringIndex).Trim();
				var additionalIndex = tempStringIndex + tempString.Length;
				WelcomeToCraftingTextEnd = welcomeTitle.Substring(additionalIndex, welcomeTitle.Length - additionalIndex).Trim();
			}

			SubscribeToMessages();
			HandleDataTrigger();
		}

		public FileCardViewModel SelectedFile
		{
			get => _selectedFile;
			set => SetProperty(ref _selectedFile, value);
		}

		public bool IsFileOpening
		{
			get => _isFileOpening;
			set => SetProperty(ref _isFileOpening, value);
		}

		public bool IsShowingSyncSpinner
		{
			get => _isShowingSyncSpinner;
			set => SetProperty(ref _isShowingSyncSpinner, value);
		}

		public bool IsShowingDownloadMoreFilesSpinner
		{
			get => _isShowingDownloadMoreFilesSpinner;
			set => SetProperty(ref _isShowingDownloadMoreFilesSpinner, value);
		}

		public bool IsRecentFileSelected
		{
			get => _isRecentFileSelected;
			set => SetProperty(ref _isRecentFileSelected, value);
		}

		public string RenamedText
		{
			get => _renamedText;
			set => SetProperty(ref _renamedText, value);
		}

		public string WelcomeToCraftingTextStart
		{
			get => _welcomeToCraftingTextStart;
			set => SetProperty(ref _welcomeToCraftingTextStart, value);
		}

		public string WelcomeToCraftingTextEnd
		{
			get => _welcomeToCraftingTextEnd;
			set => SetProperty(ref _welcomeToCraftingTextEnd, value);
		}

		public bool IsOnline
		{
			get => _isOnline;
			set => SetProperty(ref _isOnline, value);
		}

		public Func<Func<Task<object>>, Task> ShowSpinnerAndRunTask { get; private set; }

		public ObservableCollection<FileCardViewModel> RecentFiles { get; set; }
        public ICollection<CraftingMatItem> CraftingMatItems { get; set; }

        public ICommand SelectItemCommand => new Command<FileCardViewModel>(OnSelectItemCommand);
		public ICommand DoubleTapSelectItemCommand => new AsyncRelayCommand<FileCardViewModel>(OnDoubleTapSelectItemCommand);
		public ICommand ClosePreviewCommand => new Command(OnClosePreviewCommand);
		public ICommand OpenInCanvasCommand => new AsyncRelayCommand(OnOpenInCanvasCommand);
		public ICommand RenameCommand => new Command(OnRenameCommandAsync);
		public ICommand DeleteCommand => new AsyncRelayCommand(OnDeleteCommand);
		public ICommand DownloadCommand => new Command(OnDownloadCommand);
        public ICommand LargeCanvasSize => new AsyncRelayCommand(OnLargeCanvasSize);
		public ICommand LargeLandscapeCanvasSize => new AsyncRelayCommand(OnLargeLandscapeCanvasSize);
		public ICommand LargePortraitCanvasSize => new AsyncRelayCommand(OnLargePortraitCanvasSize);
		public ICommand SmallCanvasSize => new AsyncRelayCommand(OnSmallCanvasSize);

		public IAsyncRelayCommand CustomCanvasSize => new AsyncRelayCommand(OnCustomCanvasSize);
        public IAsyncRelayCommand CaptureMat => new AsyncRelayCommand(OnCaptureMat);

        async Task OnLargeCanvasSize()
        {
            // Get the value for 24 x 24 size.
            var crafting24Inch24InchCanvas = CraftingMatItems.FirstOrDefault(x => x.Key == CraftingMatItem.keyMat24InchBy24Inch);
            if (crafting24Inch24InchCanvas == null)
                return;

            await OnNewProjectWithWidthAndHeight(crafting24Inch24InchCanvas.WidthInMm, crafting24Inch24InchCanvas.HeightInMm);
        }

		async Task OnLargeLandscapeCanvasSize()
		{
			// Get the value for 24 x 12 Landscape size.
			var crafting24Inch12InchLandscapeCanvas = CraftingMatItems.FirstOrDefault(x => x.Key == CraftingMatItem.keyMat24InchBy12InchLandscape);
			if (crafting24Inch12InchLandscapeCanvas == null)
				return;

			await OnNewProjectWithWidthAndHeight(crafting24Inch12InchLandscapeCanvas.WidthInMm, crafting24Inch12InchLandscapeCanvas.HeightInMm);
		}

		async Task OnLargePortraitCanvasSize()
		{
			// Get the value for 24 x 12 Portrait size.
			var crafting24Inch12InchPortraitCanvas = CraftingMatItems.FirstOrDefault(x => x.Key == CraftingMatItem.keyMat24InchBy12InchPortrait);
			if (crafting24Inch12InchPortraitCanvas == null)
				return;

			await OnNewProjectWithWidthAndHeight(crafting24Inch12InchPortraitCanvas.WidthInMm, crafting24Inch12InchPortraitCanvas.HeightInMm);
		}

		async Task OnSmallCanvasSize()
		{
			// Get the value for 12 x 12 size.
			var crafting12Inch24InchLandscapeCanvas = CraftingMatItems.FirstOrDefault(x => x.Key == CraftingMatItem.keyMat12InchBy12Inch);
			if (crafting12Inch24InchLandscapeCanvas == null)
				return;

			await OnNewProjectWithWidthAndHeight(crafting12Inch24InchLandscapeCanvas.WidthInMm, crafting12Inch24InchLandscapeCanvas.HeightInMm);
		}

		async Task OnCustomCanvasSize()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            CraftingMaterialColorSettings savedMaterialSettings = new CraftingMaterialColorSettings("12-inch-by-12-inch");
            savedMaterialSettings.CraftingMat = CraftingMatItem.keyMat12InchBy12Inch;

            WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
            _isBusy = true;
            await Task.Run(() => Task.Delay(250));

            await _navigation.PushModalAsync(new CraftingEmptyCanvas(new CraftingEmptyCanvasViewModel(_navigation, _preferences, _lastUsedColors, _i18n)));

            WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
            _isBusy = false;
        }

        async Task OnCaptureMat()
        {
            try
            {
                if (ClickHandler.Instance.IsDoubleClick())
                    return;

                if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    var navDict = new Dictionary<String, Object>
                    {
                        {PrepareCaptureViewModel.ForCapturingKey, "24-inch-by-12-inch-landscape"},
                        {"KEY_CAPTURE", ""}
                    };
                    await _navigation.NavigateAsync("CaptureMatPage", navDict);
                }
                else if (_dialog != null)
                {
                    var navDict = new Dictionary<String, Object>
                    {
                        {PrepareCaptureViewModel.ForFillMatSelection, ""}
                    };
                    await _navigation.NavigateAsync("CaptureMatDeviceSelectionPopup", navDict);
                }
                else
                {
                    Console.WriteLine("Dialog service is null, cannot show alert.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in OnCaptureMat: {ex}");
            }
        }

        async Task OnNewProjectWithWidthAndHeight(float widthInMm, float heightInMm)
        {
            _isBusy = true;
			WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
			await Task.Run(() => Task.Delay(250));

			var navDict = new Dictionary<String, Object>
			{
				{ "SetNewProjectName", _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled") },
				{
					"NewProjectSize",
					new NewProjectSize { WidthInMm = widthInMm, HeightInMm = heightInMm }
				},
			};

			await _navigation.NavigateAsync("CraftingMachineCanvasPage", navDict);

			WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
            _isBusy = false;
        }
        #region Item Selection
        void SelectItem(FileCardViewModel newlySelectedFile)
		{
			foreach (var file in RecentFiles)
			{
				file.IsSelected = false;
			}

			if (newlySelectedFile == null)
			{
				HidePreview();
				return;
			}

			if (!newlySelectedFile.IsSupported)
			{
				HidePreview();
				return;
			}

			SelectedFile = newlySelectedFile;
			SelectedFile.IsSelected = true;
			IsRecentFileSelected = true;
		}

		private void OnSelectItemCommand(FileCardViewModel newlySelectedFile)
		{
			SelectItem(newlySelectedFile);
		}

		private async Task OnDoubleTapSelectItemCommand(FileCardViewModel newlySelectedFile)
		{
			if (newlySelectedFile == null)
				return;

			OnSelectItemCommand(newlySelectedFile);
			await OnOpenInCanvasCommand();
		}

		private void OnClosePreviewCommand()
		{
			if (SelectedFile != null)
				SelectedFile.IsSelected = false;
			HidePreview();
		}

		private async void OnRenameCommandAsync()
		{
			if (SelectedFile == null)
				return;

			if (SelectedFile.Source == Source.Remote)
			{
				if (SelectedFile == null)
					return;
				_filesCommonActionsService.RenameRemote(SelectedFile, RecentFiles);
			}
			else
			{
				var newFileName = await PromptRenameAsync(SelectedFile.Title);
				if (newFileName == null)
					return;

				var modifiedDateTime = DateTime.Now;
				string guid = SelectedFile.FileId;
				_recentFiles.RenameFile(guid, newFileName, modifiedDateTime);

				SelectedFile.Title = newFileName;
				SelectedFile.ModifiedDateTime = modifiedDateTime.ToString("MM/dd/yyyy HH:mm");
			}
		}

		private async Task OnDeleteCommand()
		{
			if (SelectedFile == null)
				return;

			if (SelectedFile.Source == Source.Remote)
			{
				if (await _filesCommonActionsService.DeleteRemote(SelectedFile, RecentFiles))
				{
					HidePreview();
				}

				return;
			}

			if (!await ConfirmDeleteAsync())
			{
				return;
			}

			RemoveSelectedFileFromLocalStorage();
            RemoveSelectedFile();
            HidePreview();
        }

        public Task<bool> ConfirmDeleteAsync()
        {
        var tcs = new TaskCompletionSource<bool>();
        var message = _i18n.GetString2(LanguageKeys.common_prompt_file_delete, "Are you sure you want to delete this file?");

			Task.Factory.StartNew(async () =>
			{
				var navigationParameters = new Dictionary<string, object>();

				var response = await DeleteConfirmationViewModel.GenerateVM().GeneratePopup(navigationParameters);
				if (response != null)
				{
					tcs.TrySetResult(response.GetValue<bool>("DefaultDefined"));
				}
				else
				{
					tcs.SetResult(false);
				}
			});

            return tcs.Task;
        }

        void RemoveSelectedFileFromLocalStorage()
        {
            if (SelectedFile == null)
                return;

            string guid = SelectedFile.FileId;
            if (string.IsNullOrEmpty(guid))
                return;

            _recentFiles.DeleteFile(guid);
        }

        void RemoveSelectedFile()
        {
            if (SelectedFile == null)
                return;

            string guid = SelectedFile.FileId;
            if (string.IsNullOrEmpty(guid))
                return;

            var localFileToRemove = RecentFiles.FirstOrDefault(x => x.FileId == guid);
            if (localFileToRemove == null)
                return;

            RecentFiles.Remove(localFileToRemove);
        }

        void HidePreview()
        {
			SelectedFile = null;
			IsRecentFileSelected = false;
		}

        private async void OnDownloadCommand()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            if (SelectedFile == null)
                return;

			if (SelectedFile.Source == Source.Remote)
			{
				if (SelectedFile == null)
					return;

				_filesCommonActionsService.DownloadRemote(SelectedFile);
			}
			else
			{

				string guid = SelectedFile.FileId;
				if (string.IsNullOrEmpty(guid))
					return;

				string filename = StringHelpers.RemoveInvalidFileNameChars(SelectedFile.Title);
				if (string.IsNullOrEmpty(filename))
					filename = _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled");

				// Get "ready-to-sync" folder path 
				var readyToSyncFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ready-to-sync");
				var ccmFilePath = Path.Combine(readyToSyncFolderPath, guid + ".ccm");

				if (!File.Exists(ccmFilePath))
					return;

				PerformCacheCleanup();
				var tempFileLocation = Path.Combine(FileSystem.CacheDirectory, filename + ".ccm");
				File.Copy(ccmFilePath, tempFileLocation);

				if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
					DeviceInfo.Platform.Equals(DevicePlatform.WinUI) ||
					DeviceInfo.Platform.Equals(DevicePlatform.Android))
				{
					bool failure = false;
					try
					{
						var appFileService = Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>();
						var result = await appFileService.SaveFile(ccmFilePath, filename, "CCM File", new List<string>() { ".ccm" });

						if (result == FileSaveStatus.Failed)
						{
							await DisplayOpenCCMError(_i18n.GetString2(LanguageKeys.crafting_error_cannot_download_ccm, "Downloading of ccm file failed. Please try again later."));
							return;
						}

					}
					catch (System.Exception)
					{
						failure = true;
					}

					if (failure)
					{
						await DisplayOpenCCMError(_i18n.GetString2(LanguageKeys.crafting_error_cannot_download_ccm, "Downloading of ccm file failed. Please try again later."));
					}
				}
				else
				{
					await Share.Default.RequestAsync(new ShareFileRequest("Download CCM",
						new ShareFile(tempFileLocation)));
				}
			}
        }

        private void PerformCacheCleanup()
        {
            string[] files = Directory.GetFiles(FileSystem.CacheDirectory);
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        #endregion Item Selection
        #region Navigation

        private async Task OnOpenInCanvasCommand()
		{
			Analytics.TrackEvent("crafting_home_recent_open");
			if (SelectedFile == null || IsFileOpening)
				return;

			if (SelectedFile.Source == Source.Remote)
			{
				WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
				await Task.Run(() => Task.Delay(250));
				try
				{
					IsFileOpening = true;
					await OpenInCanvasRemote(SelectedFile, EncryptionHelper);
				}
				catch (Exception)
				{
					await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
				}

				IsFileOpening = false;
				WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
			}
			else
			{
				WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
				await Task.Run(() => Task.Delay(250));

				await OpenCCM(SelectedFile.FileId, SelectedFile.Title, SelectedFile.FolderPath);

				WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
			}
		}

        private async Task OpenCCM(string projectID, string filename, string folderPath)
        {
            var readyToSyncFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ready-to-sync");
            var ccmFilePath = Path.Combine(readyToSyncFolderPath, $"{projectID}.ccm");

            try
			{
				var openCCMInCanvaService = new OpenFileService(_navigation, _dialog, _lastUsedColors, _i18n);
				await openCCMInCanvaService.OpenCCMInCanvas(ccmFilePath, filename, folderPath, EncryptionHelper);
			}
			catch (Exception)
			{
				await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
			}
		}

		public async Task OpenInCanvasRemote(FileCardViewModel selectedFile, ICraftingEncryptionHelper encryptionHelper)
		{
			if(selectedFile.FileId == null)
				return;

			var ccmByteData = await _vault2API.GetFileFromVault(selectedFile.FileId.ToString());
			if (ccmByteData == null)
			{
				await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
				return;
			}

            using (var stream = new MemoryStream(ccmByteData))
            {
                try
                {
					var openCCMInCanvaService = new OpenFileService(_navigation, _dialog, _lastUsedColors, _i18n);
					if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
					{
						await openCCMInCanvaService.OpenCCMInCanvasMacOS(stream, selectedFile.Title, selectedFile.FolderPath, encryptionHelper, selectedFile.FileId);
					}
					else
					{
						await openCCMInCanvaService.OpenCCMInCanvas(stream, selectedFile.Title, selectedFile.FolderPath, encryptionHelper);
					}
				}
				catch (Exception)
                {
					await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
				}
			}
		}
#endregion Navigation
        #region Recent Files

        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
		{
			TrySynchronizeAndLoadData();
		}

		void SubscribeToMessages()
		{
			try
			{
				if (!WeakReferenceMessenger.Default.IsRegistered<NavigationMessage>(this))
				{
					WeakReferenceMessenger.Default.Register<NavigationMessage>(this, (recipient, message) =>
					{
						_isBusy = message.NavigationInProgress;
					});
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.InnerException);
			}
		}

		private void StartSynchronizationTimer()
		{
			double time = ConstraintKeys.VaultSynchronizationTime;
			Device.StartTimer(TimeSpan.FromMilliseconds(time), () =>
			{
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					await _vaultSynchronizeService.SynchronizeOnDemandAsync();
				});

				return false;
			});
		}

		private async void TrySynchronizeAndLoadData()
		{
			if (_appConnectivityService.IsConnected())
			{
				await _vaultSynchronizeService.SynchronizeOnDemandAsync();
			}
			else
			{
				LoadData();
			}
		}

		public void OnCanVasHomePageAppeared()
		{
			try
			{
				if (!WeakReferenceMessenger.Default.IsRegistered<ConnectivityMessage>(this))
				{
					WeakReferenceMessenger.Default.Register<ConnectivityMessage>(this, (recipient, message) =>
					{
						ConnectivityChanged(message.IsConnected);
					});
				}

				if (!WeakReferenceMessenger.Default.IsRegistered<SynchronizationDoneMessage>(this))
				{
					WeakReferenceMessenger.Default.Register<SynchronizationDoneMessage>(this, (recipient, message) =>
					{
						SynchronizationDone(message.IsSynchronizationDone);
					});
				}

				if (!WeakReferenceMessenger.Default.IsRegistered<SynchronizationInProgressMessage>(this))
				{
					WeakReferenceMessenger.Default.Register<SynchronizationInProgressMessage>(this, (recipient, message) =>
					{
						SynchronizationChanged(message.IsSynchronizationInProgress);
					});
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.InnerException);
			}
		}

		public async void LoadData()
		{
			PageIndexToLoad = 0;
			OnClosePreviewCommand();

			WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
			await Task.Run(() => Task.Delay(250));
			if (_appConnectivityService.IsConnected())
			{
				await LoadOnlineData();

				if (!_vaultSynchronizeService.AllFilesSynchronized())
				{
					StartSynchronizationTimer();
				}

				if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
					DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
					IsOnline = true;

			}
			else
			{
				await LoadOfflineData();

				if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
					DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
					IsOnline = false;
			}

			WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
			SelectLastItemIfRequired();
			IsShowingDownloadMoreFilesSpinner = false;
		}

		public async Task LoadMoreData()
		{
			if (IsShowingDownloadMoreFilesSpinner)
				return;

			IsShowingDownloadMoreFilesSpinner = true;
			PageIndexToLoad++;

			var (files, total) = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, PageIndexToLoad);
			AddToCollection(RecentFiles, files);

			IsShowingDownloadMoreFilesSpinner = false;
		}

		async Task LoadOnlineData()
		{
			var (files, total) = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, 0);
			UpdateCollection(files);
		}

		async Task LoadOfflineData()
		{
			var localFiles = await _recentFiles.GetLocalFiles();
			UpdateCollection(localFiles);
		}

		void UpdateCollection(IEnumerable<FileCardViewModel> newItems)
		{
			RecentFiles.Clear();

			foreach (var item in newItems)
			{
				RecentFiles.Add(item);
			}
		}

		void AddToCollection(ObservableCollection<FileCardViewModel> targetCollection, IEnumerable<FileCardViewModel> newItems)
		{
			var itemsToAdd = newItems.Except(targetCollection).ToList();
			foreach (var item in itemsToAdd)
			{
				targetCollection.Add(item);
			}
		}

		void SelectLastItemIfRequired()
		{
			if (!_shouldSelectLastItem)
				return;

			var selectedItem = RecentFiles.FirstOrDefault(x => x.IsSelected);
			if (selectedItem != null)
				return;

			var firstItem = RecentFiles.FirstOrDefault();//We need the first because we load data in decending order so that latest files are at the start.
			if (firstItem == null)
				return;

			SelectItem(firstItem);
			_shouldSelectLastItem = false;
		}

		void ConnectivityChanged(bool isConnected)
		{
			TrySynchronizeAndLoadData();
		}

		void SynchronizationChanged(bool isSynchronizationInProgress)
		{
			IsShowingSyncSpinner = isSynchronizationInProgress;
			if (isSynchronizationInProgress)
			{
				HidePreview();
			}
		}

		void SynchronizationDone(bool isSynchronizationDone)
		{
			LoadData();
		}
		#endregion Recent Files

		private void HandleDataTrigger()
		{
			try
			{
				// In case the data needs to be loaded on page appearing (Custom Page)
				WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
				{
					switch (message)
					{
						case "CancelAction":
							_isBusy = true;
							break;

						case "LoadRecentFiles":
							if(!_isBusy)
								LoadData();
							break;

						case "AppResumed":
							await Task.Delay(500);
							if (_appConnectivityService.IsConnected())
								await _vaultSynchronizeService?.SynchronizeOnDemandAsync();
							break;

						case "quasaBexHomeClicked":
							ClosePreviewCommand.Execute(null);
							_isBusy = false;
							break;
					}
				});
			}
			catch (Exception)
			{
			}
		}

		private async Task<string> PromptRenameAsync(string initialValue)
		{
			KeyboardType promptKeyboardType = KeyboardType.Text;
			switch (DeviceInfo.Platform.ToString().ToLower())
			{
				case "ios": promptKeyboardType = KeyboardType.Default; break;
				case "android": promptKeyboardType = KeyboardType.Default; break;
			}

			return await _dialog?.DisplayPromptAsync(
				_i18n.GetString2(LanguageKeys.common_label_rename, "Rename"),
				_i18n.GetString2(LanguageKeys.common_label_enter_below, "Enter below..."),
				_i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"),
				"Cancel",
				null,
				-1,
				promptKeyboardType,
				initialValue);
		}

		private async Task DisplayOpenCCMError(LanguageKeys messageKey, string messageHint)
		{
			await _dialog.DisplayAlertAsync(
				_i18n.GetString2(LanguageKeys.crafting_open_ccm_error, "Open CCM Error"),
				_i18n.GetString2(messageKey, messageHint),
				_i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
		}

		internal static async Task DisplayOpenCCMError(string messageKey = null)
		{
        }
	}
}
