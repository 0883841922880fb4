/*
 * Drives the welcome screen: it loads the signed-in user, decides whether the QR code tile and its
 * subscription banner show, and routes to crafting, quilting, settings and QR pages. On first
 * visit it may ask for default units and then for analytics consent, storing both in preferences.
 * While the page is shown it hooks incoming QuasaBex design messages and opens each design on the
 * crafting canvas. Subscription changes and platform checks update two flags on the main thread,
 * and two computed properties derive visibility from them. Device size in dp decides IsPhone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.Modals;
using CraftingDocumentNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Task = System.Threading.Tasks.Task;

namespace EmbroideryApp.ViewModels
{
    public class WelcomePageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
    {
        #region Fields
        /// <summary>
        /// Created in the constructor; OnNavigatedTo hooks it and OnNavigatedFrom unhooks it, so
        /// messages reach this view model only while its page is shown.
        /// </summary>
        private QuasaBexMessageHandler<WelcomePageViewModel> _quasaBexMsgHandler;
        private bool _HasQRCodeSubscription = false;
        private bool _CanShowQRSubscriptionBanner;
        private const string FirstLoad = "FirstLoad";

        private readonly IRemoteConfig _remoteConfig;
        private readonly IAuth _auth;
        private readonly IPageDialogService _dialog;
        private readonly IPreferences _preferences;
        private readonly INavigationService _navigationService;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IQuasaBexMessageReceiver _msnMsgRecvr;
        private readonly II18n _i18n;
        private readonly ILibSodium _libSodium;
        private readonly IMsnCryptKeys _msnCryptKeys;
        private readonly IPopupService _dialogService;
        private readonly ICraftingLastUsedColors _craftingLastUsedColors;
        private readonly IAppConnectivityService _appConnectivityService;
        private readonly IVaultSynchronizeService _vaultSynchronizeService;
        private readonly IRecentFilesService _recentFiles;
        private readonly AsyncRelayCommand _backBtnCommand;
        private User _user;
        private string _embroidery;
        private const int MaxAttempts = 4;
        private const int DelayMilliseconds = 100; 
        #endregion

        /// <summary>
        /// Static entry point for the message handler; the view model travels inside the tuple, so
        /// the delegate captures no instance. The work runs synchronously, so it returns an already
        /// completed task.
        /// </summary>
        private static Task MsgQuasaBexDesignHandler((WelcomePageViewModel self, byte[] data, QuasaBexDataType dataType, string filename) args)
        {
            args.self.HandleQuasaBexDesign(args.data, args.dataType, args.filename);
            return Task.CompletedTask;
        }

        private void SetupQuasaBexMessageHandler()
        {
            _quasaBexMsgHandler = new QuasaBexMessageHandler<WelcomePageViewModel>();
            _quasaBexMsgHandler.QuasaBexMessageReceiver = _msnMsgRecvr;
        }
        /// <summary>
        /// Builds a file opener that shares this view model's dialog, crypto and colour services,
        /// then hands it the received bytes.
        /// </summary>
        internal void HandleQuasaBexDesign(byte[] data, QuasaBexDataType dataType, string filename)
        {
            var fileOpener = new QuasaBexFileOpener()
            {
                I18n = _i18n,
                PageDialogService = _dialog,
                LibSodium = _libSodium,
                MsnCryptKeys = _msnCryptKeys,
                CraftingLastUsedColors = _craftingLastUsedColors,
                HandleNavigation = async (document) =>
                {
                    const string navtoHome = "CraftingMachineHomePage";
                    const string navtoCrafting = "CraftingMachineCanvasPage";

                    // An absolute route that puts the home page under the canvas page, so going
                    // back from the canvas lands on the crafting home page.
                    var navto = $"/{navtoHome}/{navtoCrafting}";
                    var navParams = new Dictionary<string, object?>()
                    {
                        { "CraftingDocument", document },
                        { _quasaBexMsgHandler.DontHookForQuasaBexMessages, new string[] {navtoHome} },
                    };
                    await _navigationService.NavigateAsync(navto, navParams);
                },
            };

            fileOpener.HandleQuasaBexDesign(data, dataType, filename);
        }

        /// <summary>
        /// Any exception from the subscription check counts as no QR subscription.
        /// </summary>
        private async Task BumpHasQRCodeSubscription()
        {
            try
            {
                var hasQrcodeSub = await AllowFunction.AllowBySubscriptionOnly("emb-wizard-qrcode");
                SetHasQrSub(hasQrcodeSub);
            }
            catch
            {
                SetHasQrSub(false);
            }
        }

        /// <summary>
        /// With a subscription the QR tile shows and the banner does not. Without one, both depend
        /// on the region flag. For example, no subscription and an allowed region give
        /// IsQRCodeVisible true and MustShowQRSubscriptionBanner true.
        /// </summary>
        public bool MustShowQRSubscriptionBanner => _HasQRCodeSubscription == false && _CanShowQRSubscriptionBanner;
        public bool IsQRCodeVisible => _HasQRCodeSubscription || _CanShowQRSubscriptionBanner;

        /// <summary>
        /// The new value is compared on the calling thread, but the field is written and change
        /// events are raised on the main thread. Nothing happens when the value is unchanged.
        /// </summary>
        private void BumpCanShowQRSubscriptionBanner()
        {
            var newV = CanShowQRSubscriptionBanner();
            if (newV != _CanShowQRSubscriptionBanner)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _CanShowQRSubscriptionBanner = newV;
                    RaisePropertyChanged(nameof(IsQRCodeVisible));
                    RaisePropertyChanged(nameof(MustShowQRSubscriptionBanner));
                });
            }

            // iOS and any platform other than Android always return false; only Android consults
            // the qr_code_regions region check.
            bool CanShowQRSubscriptionBanner()
            {
                if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    return false;
                }
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                    return AllowFunction.CheckRegion("qr_code_regions");
                }
                return false;
            }
        }

        public AsyncRelayCommand NavigateToCraftingCommand => new AsyncRelayCommand(OnNavigateToCraftingCommand);
        public ICommand Settings => new AsyncRelayCommand(OnSettings);
        /// <summary>
        /// While this is false, ShowCraftingButton evaluates to false whatever IsPhone is.
        /// </summary>
        public bool IsWelcomePageFirstPage => false;
        public bool IsWelcomePageNonFirstPage => true;
        /// <summary>
        /// Computed once and cached. A missing i18n service yields the key's own text, and a lookup
        /// that returns the key unchanged is treated as untranslated. Both cases fall back to
        /// "Embroidery".
        /// </summary>
        public string Embroidery
        {
            get
            {
                if (_embroidery != null)
                {
                    return _embroidery;
                }

                lock (this)
                {
                    var langKey = LanguageKeys.cyvarix_home_embroidery_tile;
                    var langKeyStr = langKey.ToString();
                    var langVal = _i18n?.GetString2(langKey, "Embroidery") ?? langKey.ToString();
                    _embroidery = (langVal == langKeyStr) ? "Embroidery" : langVal;

                    return _embroidery;
                }
            }
        }

        private CraftingEncryptionHelper EncryptionHelper { get; set; }

        public WelcomePageViewModel(IAnalytics analytics, IRemoteConfig remoteConfig, IAuth auth, IPageDialogService dialog
                                    , IPreferences preferences, INavigationService navigationService, IQuasaBexMessageReceiver msnMsgRecvr
                                    , ISubscriptionService subscriptionService, II18n i18n, ILibSodium libSodium, IMsnCryptKeys msnCryptKeys,
                                    IPopupService popupService, IAppConnectivityService appConnectivityService
                                    , IVaultSynchronizeService vaultSynchronizeService, ICraftingLastUsedColors craftingLastUsedColors
                                    , IRecentFilesService recentFiles)
        : base(analytics, navigationService)
        {
            _remoteConfig = remoteConfig;
            _auth = auth;
            _dialog = dialog;
            _preferences = preferences;
            _navigationService = navigationService;
            _subscriptionService = subscriptionService;
            // Subscription changes replace User, which in turn re-runs the QR subscription check.
            _subscriptionService.ChangesDetected += user => { OnChangesDetected(user); };
            _msnMsgRecvr = msnMsgRecvr;
            _i18n = i18n;
            _libSodium = libSodium;
            _msnCryptKeys = msnCryptKeys;
            _dialogService = popupService;
            _craftingLastUsedColors = craftingLastUsedColors;
            _appConnectivityService = appConnectivityService;
            _vaultSynchronizeService = vaultSynchronizeService;
            _recentFiles = recentFiles;

            // Built once and held in a field, unlike the other commands, which are rebuilt on
            // every property read.
            _backBtnCommand = new AsyncRelayCommand(async () =>
            {
                await _navigationService.GoBackAsync();
            }, AsyncRelayCommandOptions.None);

            // The helper must exist before OnNavigateToCraftingCommand passes it to the canvas
            // when reopening an autosave.
            EncryptionHelper = new CraftingEncryptionHelper(libSodium, msnCryptKeys);
            SetupQuasaBexMessageHandler();
            // Sets IsPhone during construction, so bindings see the device class before the page
            // first renders.
            CheckDeviceScreenSize();
            BumpCanShowQRSubscriptionBanner();
        }

        public IAsyncRelayCommand QRCodeClickCommand => new AsyncRelayCommand(OnQRCodeClickCommand);
        public IAsyncRelayCommand NavigateToQuiltingCommandAsync => new AsyncRelayCommand(OnNavigateToQuiltingCommandAsync);
        public IAsyncRelayCommand BackButtonCmd => _backBtnCommand;

        /// <summary>
        /// The feature test is a substring match, so any feature name containing emb-wizard-qrcode
        /// grants access. Without it, Android shows the upgrade popup using localisation keys, and
        /// other platforms do nothing.
        /// </summary>
        private async Task OnQRCodeClickCommand()
        {
            var user = await _auth.GetUserAsync(false);
            var features = user.EnumerateSubscriptionFeatures();
            if (features.Any(s => s.Contains("emb-wizard-qrcode")))
            {
                await _navigationService.NavigateAsync("QRPage");
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await _navigationService.NavigateAsync("UpgradePopupPage", new Dictionary<string, object?>()
                {
                    { "DialogTitleKey", "welcome_qr_code_creator" },
                    { "DialogDescriptionKey", "qr_access_description" },
                    { "DialogButtonTextKey", "qr_access_button_text" },
                    { "DialogUrlKey", "qr_access_url" },
                });
            }
        }

        private async Task OnNavigateToQuiltingCommandAsync()
        {
            await _navigationService.NavigateAsync("QuiltingHomePage");
        }

        private async Task OnSettings()
        {
            try
            {
                await _navigationService.NavigateAsync("SettingsPage");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in {nameof(OnNavigatedTo)} {ex.Message}");
            }
        }

        /// <summary>
        /// IsPhone is reset to false first, then set true if either side is under 640 dp. For
        /// example, 1080×2400 px at density 2.625 gives 411×914 dp, so the device counts as a
        /// phone. 2048×1536 px at density 2 gives 1024×768 dp, so it does not.
        /// </summary>
        private void CheckDeviceScreenSize()
        {
            // Get the main display info
            IsPhone = false;
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Get resolution (width & height in pixels)
            int widthPixels = PixelsToDp((float)displayInfo.Width);
            int heightPixels = PixelsToDp((float)displayInfo.Height);

            if (widthPixels < 640 || heightPixels < 640)
            {
                IsPhone = true;
            }
        }

        /// <summary>
        /// Divides by the main display's density and truncates toward zero through the int cast.
        /// </summary>
        public static int PixelsToDp(float pixelValue)
        {
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            return (int)(pixelValue / displayInfo.Density);
        }

        ~WelcomePageViewModel()
        {
        }
        
        /// <summary>
        /// Without an autosave for the stored project id, it only opens the crafting home page.
        /// With one, it reads the file path and info first, opens the home page, then opens the
        /// file on the canvas route beneath it.
        /// </summary>
        private async Task OnNavigateToCraftingCommand()
        {
            Analytics.TrackEvent("crafting_open");

            var projectId = _preferences.Get<string>("CraftingProjectID", null);
            if (!_recentFiles.HasAutoSaveFile(projectId))
            {
                await _navigationService.NavigateAsync("CraftingMachineHomePage");
                return;
            }

            var filepath = _recentFiles.GetAutoSaveFilePath(projectId);
            var fileInfo = _recentFiles.GetAutoSaveFileInfo(projectId);
            await _navigationService.NavigateAsync("CraftingMachineHomePage");
            await _recentFiles.OpenInCanvas(_navigationService, "/CraftingMachineHomePage/CraftingMachineCanvasPage", filepath, fileInfo.Name, fileInfo.FolderPath, EncryptionHelper);
        }

        private bool _IsPhone;
        public bool IsPhone
        {
            get => _IsPhone;
            set
            {
                // SetProperty returns true only when the value changed, so ShowCraftingButton is
                // re-raised only then.
                if (SetProperty(ref _IsPhone, value, nameof(IsPhone)))
                {
                    RaisePropertyChanged(nameof(ShowCraftingButton));
                }
            }
        }

        public bool ShowCraftingButton => (!IsPhone && IsWelcomePageFirstPage);

        private void OnChangesDetected(User user)
        {
            // Marshalled to the main thread because the User setter raises property change events
            // that bindings observe.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                User = user;
            });
        }

        #region Observable Properties

        public User User
        {
            get => _user;
            // Each assignment, even of the same or a null user, starts a QR subscription check
            // without awaiting it.
            private set
            {
                SetProperty(ref _user, value, nameof(User));
                BumpHasQRCodeSubscription().FireAndForgetSafeAsync();
            }
        }

        protected override string ScreenName => "welcome";

        #endregion

        
        /// <summary>
        /// Tries up to MaxAttempts (4) times and stops at the first non-null user. It waits
        /// DelayMilliseconds (100) between attempts but not after the last. Four failures therefore
        /// cost three delays, 300 ms, plus the calls themselves. Exceptions are logged and count as
        /// a failed attempt.
        /// </summary>
        public async Task InitializeAsync()
        {
            int attempt = 1;
            while (attempt <= MaxAttempts)
            {
                try
                {
                    User = await _auth.GetUserAsync(false);
                    if (User != null)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"failed: {ex.Message}");                    
                }

                if (attempt < MaxAttempts)
                {
                    await Task.Delay(DelayMilliseconds);
                }

                attempt++;
            }
        }

        public async Task OnNavigatedTo(Dictionary<string, object?> parameters)
        {
            // Hooked first, so design messages are handled even when one of the dialogs below is
            // open.
            _quasaBexMsgHandler.HookQuasaBexDesignsMessages(this, "WelcomePage", parameters, MsgQuasaBexDesignHandler);
            
            if (!_preferences.Get("DefaultDefined", false))
            {
                // Awaited before the analytics prompt, so the defaults popup and the consent
                // dialog never show at the same time.
                await RequestDefaultsAsync();
            }

            // FirstLoad defaults to true, so a missing preference means the consent step below
            // still has to run.
            if (!_preferences.Get(FirstLoad, true))
            {
                return;
            }

            // Compared in lower case against "true". Any other remote value skips the prompt and
            // turns analytics on. Either way FirstLoad is cleared, so this runs once.
            if (_remoteConfig.GetString("prompt_analytics").ToLower() != true.ToString().ToLower())
            {
                _preferences.Set(FirstLoad, false);
                _preferences.Set("SendAnonymousData", true);
                Analytics.SetEnabled(true);
                return;
            }

            // The result is true when the user picks the OK button and false for the deny button;
            // that choice is stored and applied.
            var result = await _dialog.DisplayAlertAsync(null,
                _i18n.GetString2(LanguageKeys.analytics_opt_in_message),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok),
                    _i18n.GetString2(LanguageKeys.analytics_opt_in_deny));

            _preferences.Set(FirstLoad, false);
            _preferences.Set("SendAnonymousData", result);
            Analytics.SetEnabled(result);
        }
        /// <summary>
        /// The popup runs on the main thread through a task started on the thread pool; the
        /// returned task completes when the popup callback calls SetResult. The result is true when
        /// the popup returned values, even if DefaultDefined was false, and false when it returned
        /// null.
        /// </summary>
        Task<bool> RequestDefaultsAsync()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            _ = Task.Factory.StartNew(() => {
                var parameters = new Dictionary<string, object?>();
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    bool taskCompletionResult = false;
                    var dict = await RequestDefaultsModalViewModel.GenerateVM().GeneratePopup(parameters);
                    if (dict != null)
                    {
                        var defaultDefined = dict.GetValue<bool>("DefaultDefined");
                        var units = dict.GetValue<string>("Units");

                        // "mm" gives a 10 mm grid. Any other units value, including null, gives
                        // 12.7 mm.
                        var gridValueInMM = (units == "mm") ? 10.0f : 12.7f;
                        // Units, the flag and the grid size are saved only when defaults were
                        // defined. Otherwise DefaultDefined stays unset and the popup appears
                        // again on the next visit.
                        if (defaultDefined)
                        {
                            _preferences.Set<string>("unit_Embroidery", units);

                            _preferences.Set<bool>("DefaultDefined", defaultDefined);
                            _preferences.Set<float>("GridSizeInMm", gridValueInMM);
                        }
                        taskCompletionResult = true;
                    }
                    tcs.SetResult(taskCompletionResult);
                });
            });
            return tcs.Task;
        }

        public async Task OnNavigatedFrom(NavigationType parameters)
        {
            // Unhooks the design messages hooked in OnNavigatedTo, so designs are no longer opened
            // from here once the page is left.
            _quasaBexMsgHandler.UnhookQuasaBexDesignsMessages(nameof(WelcomePageViewModel) + QuasaBexConstants.FILE);
        }

        /// <summary>
        /// Same pattern as BumpCanShowQRSubscriptionBanner: nothing happens if the value is
        /// unchanged; otherwise the field write and both change events run on the main thread.
        /// </summary>
        void SetHasQrSub(bool newV)
        {
            if(_HasQRCodeSubscription != newV)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _HasQRCodeSubscription = newV;
                    RaisePropertyChanged(nameof(IsQRCodeVisible));
                    RaisePropertyChanged(nameof(MustShowQRSubscriptionBanner));
                });
            }
        }
    }
}
