/*
 * Backs the welcome screen. It loads the user, listens for subscription changes, and uses the user
 * and the platform to decide whether the QR-code tile and its upgrade banner show. On navigation
 * to the page it hooks a handler that opens incoming design data in the crafting canvas. It then
 * runs a one-time defaults popup and a one-time analytics consent step, and it unhooks the handler
 * on navigation away. Commands route to crafting, quilting, settings, the QR page or an upgrade
 * popup, and the crafting route reopens an autosaved project when one exists.
 */
using quasaBex.SewingAssistant.Services;
using System.Windows.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Models;
using Newtonsoft.Json;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Views;
using Newtonsoft.Json.Linq;
using Directory = System.IO.Directory;

namespace Cyvarix.Crafting.ViewModels;

public class WelcomePageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
{
    /// <summary>
    /// Created in the constructor around the message receiver, hooked in OnNavigatedTo and unhooked
    /// in OnNavigatedFrom.
    /// </summary>
    private QuasaBexMessageHandler<WelcomePageViewModel> _quasaBexMsgHandler;
    /// <summary>
    /// Both flags are written only inside main-thread actions and feed IsQRCodeVisible and
    /// MustShowQRSubscriptionBanner.
    /// </summary>
    private bool _HasQRCodeSubscription = false;
    private bool _CanShowQRSubscriptionBanner = false;
    /// <summary>
    /// Preference key that reads as true when absent, so the analytics consent step runs until
    /// OnNavigatedTo stores false.
    /// </summary>
    private const string FirstLoad = "FirstLoad";

    private void SetupQuasaBexMessageHandler()
    {
        _quasaBexMsgHandler = new QuasaBexMessageHandler<WelcomePageViewModel> { QuasaBexMessageReceiver = _msnMsgRecvr};
    }

    /// <summary>
    /// Static adapter passed to the hook call. The tuple carries the view model instance first, so
    /// the call is forwarded to that instance with the data, data type and file name.
    /// </summary>
    private static Task MsgQuasaBexDesignHandler(
        (WelcomePageViewModel, byte[], QuasaBexDataType, string) tuple
    )
    {
        tuple.Item1.HandleQuasaBexDesign(tuple.Item2, tuple.Item3, tuple.Item4);
        return Task.CompletedTask;
    }

    internal void HandleQuasaBexDesign(byte[] data, QuasaBexDataType dataType, string filename)
    {
        // The opener gets the services it needs plus a navigation callback. That callback goes to
        // an absolute route with the canvas page above the crafting home page, passing the
        // document and, under the handler's DontHookForQuasaBexMessages key, an array holding the
        // home page's name.
        QuasaBexFileOpener msnManager = new QuasaBexFileOpener()
        {
            I18n = _i18n,
            PageDialogService = _dialog,
            LibSodium = _libSodium,
            MsnCryptKeys = _msnCryptKeys,
            CraftingLastUsedColors = _craftingLastUsedColors,
            HandleNavigation = async (document) =>
            {
                // Define the tab names and the page name
                string tab1Name = "CraftingMachineHomePage";
                string tab2Name = "CraftingMachineCanvasPage";

                // Navigate to the page with the document parameters in the specific tabbed interface
                await _navigationService.NavigateAsync($"/{tab1Name}/{tab2Name}",
                    new Dictionary<string, object>()
                    {
                        { "CraftingDocument", document },
                        { _quasaBexMsgHandler.DontHookForQuasaBexMessages, new[] { tab1Name } }
                    }
                );
            }
        };

        msnManager.HandleQuasaBexDesign(data, dataType, filename);
    }

    private async Task BumpHasQRCodeSubscription()
    {
        // NOTE that the premium user id is being set after all these events. so when app first launches, you may see that
        // free users will see the premium banner but once eventually sub status are fetched, it will be updated.
        try
        {
            // A thrown exception leaves the flag false, just as a false answer does.
            bool newV = await AllowFunction.AllowBySubscriptionOnly("emb-wizard-qrcode");
            UpdateHasQRCodeSubscription(newV);
        }
        catch
        {
            UpdateHasQRCodeSubscription(false);
        }
    }
    
    /// <summary>
    /// Subscribed gives a visible tile and no banner. Not subscribed but allowed to show gives a
    /// visible tile plus the banner. Neither hides the tile.
    /// </summary>
    public bool MustShowQRSubscriptionBanner => !_HasQRCodeSubscription && _CanShowQRSubscriptionBanner;
    public bool IsQRCodeVisible => _HasQRCodeSubscription || _CanShowQRSubscriptionBanner;

    private void BumpCanShowQRSubscriptionBanner()
    {
        bool newV = getCanShowQRSubscriptionBanner();

        // Both dependent properties are raised together, and only when the computed value differs
        // from the stored one.
        if (newV != _CanShowQRSubscriptionBanner)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _CanShowQRSubscriptionBanner = newV;
                RaisePropertyChanged("IsQRCodeVisible");
                RaisePropertyChanged("MustShowQRSubscriptionBanner");
            });
        }

        bool getCanShowQRSubscriptionBanner()
        {
            // Always false on iOS. On Android it is true only when the qr_code_regions region
            // check passes, and on any other platform it is false.
            return DeviceInfo.Platform.Equals(DevicePlatform.iOS) ? false :
                DeviceInfo.Platform.Equals(DevicePlatform.Android) && AllowFunction.CheckRegion("qr_code_regions");
        }
    }
    
    public AsyncRelayCommand NavigateToCraftingCommand =>
        new AsyncRelayCommand(async () => await OnNavigateToCraftingCommand());

    public ICommand Settings =>
        new AsyncRelayCommand(async () => await OnSettings());

    public bool IsWelcomePageFirstPage
    {
        get => false;
    }

    public bool IsWelcomePageNonFirstPage
    {
        get => true;
    }

    private string _embroidery = null;
    public string Embroidery
    {
        get
        {
            // The text is computed once and cached. If i18n is null, the key's own string is used,
            // which equals the key and so falls back to "Embroidery"; a lookup that returns the
            // key unchanged falls back the same way.
            if (_embroidery != null) return _embroidery;
            else
            {
                lock (this)
                {
                    var embroideryKey = LanguageKeys.cyvarix_home_embroidery_tile;
                    var embroideryKeyString = embroideryKey.ToString();
                    var translation = _i18n?.GetString2(embroideryKey, "Embroidery") ?? embroideryKey.ToString();
                    _embroidery = translation == embroideryKeyString ? "Embroidery" : translation;
                    return _embroidery;
                }
            }
        }
    }

    private IRemoteConfig _remoteConfig;
    private IAuth _auth;
    private IPageDialogService _dialog;
    private IPreferences _preferences;
    private INavigationService _navigationService;
    private ISubscriptionService _subscriptionService;
    private IQuasaBexMessageReceiver _msnMsgRecvr;
    private II18n _i18n;
    private ILibSodium _libSodium;
    private IMsnCryptKeys _msnCryptKeys;
    private IPopupService _dialogService;
    private ICraftingLastUsedColors _craftingLastUsedColors;
    private IAppConnectivityService _appConnectivityService;
    private IVaultSynchronizeService _vaultSynchronizeService;
    private IRecentFilesService _recentFiles;

    private CraftingEncryptionHelper EncryptionHelper { get; set; }

    private User _user;
    public User User
    {
        get => _user;

        // Every assignment, including a null or unchanged user, starts a fire-and-forget recheck
        // of the QR subscription.
        private set
        {
            SetProperty(ref _user, value);
            BumpHasQRCodeSubscription().FireAndForgetSafeAsync();
        }
    }

    private AsyncRelayCommand _backBtnCommand;
    public WelcomePageViewModel(
        IAnalytics analytics,
        IRemoteConfig remoteConfig,
        IAuth auth,
        IPageDialogService dialog,
        IPreferences preferences,
        INavigationService navigationService,
        IQuasaBexMessageReceiver msnMsgRecvr,
        ISubscriptionService subscriptionService,
        II18n i18n,
        ILibSodium libSodium,
        IMsnCryptKeys msnCryptKeys,
        IPopupService popupService,
        IAppConnectivityService appConnectivityService,
        IVaultSynchronizeService vaultSynchronizeService,
        ICraftingLastUsedColors craftingLastUsedColors,
        IRecentFilesService recentFiles
    ) : base(analytics, navigationService)
    {
        _remoteConfig = remoteConfig;
        _auth = auth;
        _dialog = dialog;
        _preferences = preferences;
        _navigationService = navigationService;
        _subscriptionService = subscriptionService;
        // Subscription changes arrive through OnChangesDetected, which assigns User on the main
        // thread and so also rechecks the QR subscription.
        _subscriptionService.ChangesDetected += OnChangesDetected;
        _msnMsgRecvr = msnMsgRecvr;
        _i18n = i18n;
        _libSodium = libSodium;
        _msnCryptKeys = msnCryptKeys;
        _dialogService = popupService;
        _craftingLastUsedColors = craftingLastUsedColors;
        _appConnectivityService = appConnectivityService;
        _vaultSynchronizeService = vaultSynchronizeService;
        _recentFiles = recentFiles;

        _backBtnCommand = new (async () => { await _navigationService.GoBackAsync(); });
        // This helper is passed to OpenInCanvas when an autosaved crafting project is reopened.
        EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
        // This must run after _msnMsgRecvr is assigned, because the handler is built around that
        // receiver.
        SetupQuasaBexMessageHandler();
        CheckDeviceScreenSize();
        BumpCanShowQRSubscriptionBanner();
    }
    
    public IAsyncRelayCommand QRCodeClickCommand =>
        new AsyncRelayCommand(async () => await OnQRCodeClickCommand());
    
    public IAsyncRelayCommand NavigateToQuiltingCommandAsync =>
        new AsyncRelayCommand(async () => await OnNavigateToQuiltingCommandAsync());
    public IAsyncRelayCommand BackButtonCmd => _backBtnCommand;
    
    async Task OnQRCodeClickCommand()
    {
        // A feature counts when its name contains the text anywhere, not only on an exact match.
        var user = await _auth.GetUserAsync(false);
        if (user.EnumerateSubscriptionFeatures().Any(s => s.Contains("emb-wizard-qrcode")))
        {
            await _navigationService.NavigateAsync("QRPage");
            return;
        }
    
        // Without the feature, Android shows an upgrade popup described by these resource keys,
        // and other platforms do nothing.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            await _navigationService.NavigateAsync(
                "UpgradePopupPage",
                new Dictionary<string, object>{
                    { "DialogTitleKey", "welcome_qr_code_creator" },
                    { "DialogDescriptionKey", "qr_access_description" },
                    { "DialogButtonTextKey", "qr_access_button_text" },
                    { "DialogUrlKey", "qr_access_url" }
                }
            );
        }
    }
    
    async Task OnNavigateToQuiltingCommandAsync()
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
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }
    
    private void CheckDeviceScreenSize()
    {
        IsPhone = false;
        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        var screenWidth = PixelsToDp((float)displayInfo.Width);
        var screenHeight = PixelsToDp((float)displayInfo.Height);

        // Either dimension under 640 dp marks a phone. For example, 1080 × 2400 px at density 2.75
        // gives 392 × 872 dp, so IsPhone becomes true.
        if (screenWidth < 640 || screenHeight < 640)
        {
            IsPhone = true;
        }
    }

    public static int PixelsToDp(float pixelValue)
    {
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        // The int cast truncates toward zero, so 392.7 dp becomes 392.
        return (int)(pixelValue / displayInfo.Density);
    }

    ~WelcomePageViewModel()
    {
    }


    private async Task OnNavigateToCraftingCommand()
    {
        Analytics.TrackEvent("crafting_open");

        // A missing project id reaches the autosave check as null.
        var projectId = _preferences.Get<string>("CraftingProjectID", null);
        if (!_recentFiles.HasAutoSaveFile(projectId))
        {
            await _navigationService.NavigateAsync("CraftingMachineHomePage");
            return;
        }
        else
        {
            string filepath = _recentFiles.GetAutoSaveFilePath(projectId);
            ProjectInformation fileInfo = _recentFiles.GetAutoSaveFileInfo(projectId);
            // The home page is opened first, and the canvas is then opened through an absolute
            // route that places it above the home page.
            await _navigationService.NavigateAsync("CraftingMachineHomePage");
            await _recentFiles.OpenInCanvas(_navigationService, "/CraftingMachineHomePage/CraftingMachineCanvasPage", filepath, fileInfo.Name, fileInfo.FolderPath, EncryptionHelper);
        }
    }
    
    private bool _IsPhone;
    public bool IsPhone
    {
        get => _IsPhone;
        set
        {
            // ShowCraftingButton depends on IsPhone, so its change is raised only when IsPhone
            // actually changes.
            if (SetProperty(ref _IsPhone, value))
            {
                RaisePropertyChanged("ShowCraftingButton");
            }
        }
    }

    public bool ShowCraftingButton => !IsPhone && IsWelcomePageFirstPage;

    /// <summary>
    /// The assignment is dispatched to the main thread, so the User setter raises its change and
    /// starts the QR recheck from there.
    /// </summary>
    private void OnChangesDetected(User user)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            User = user;
        });
    }

    protected override string ScreenName => "welcome";

    public async Task InitializeAsync()
    {
        // Up to four tries are made, 100 ms apart with no wait after the last, so the total delay
        // is at most 300 ms. A thrown exception or a null user both move on to the next try, and
        // each try's assignment to User also triggers a QR subscription recheck.
        const int maxAttempts = 4;
        const int delayMilliseconds = 100;
        int attempt = 1;

        while (attempt <= maxAttempts)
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

            if (attempt < maxAttempts)
            {
                await Task.Delay(delayMilliseconds);
            }

            attempt++;
        }
    }

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // The handler is hooked on every arrival, and the matching unhook is in OnNavigatedFrom.
        _quasaBexMsgHandler.HookQuasaBexDesignsMessages(this, "WelcomePage", parameters, MsgQuasaBexDesignHandler);;

        // The defaults popup is awaited before the consent step, so the two dialogs do not
        // overlap.
        if (!_preferences.Get("DefaultDefined", false))
        {
            await RequestDefaultsAsync();
        }

        // Each of the three paths below stores FirstLoad as false, so after one completed pass
        // this returns early.
        if (!_preferences.Get(FirstLoad, true))
        {
            return;
        }

        // Unless the remote value reads "true" in any letter case, analytics are enabled and
        // stored as consented without prompting.
        if (_remoteConfig.GetString("prompt_analytics").ToLower() != bool.TrueString.ToLower())
        {
            _preferences.Set(FirstLoad, false);
            _preferences.Set("SendAnonymousData", true);
            Analytics.SetEnabled(true);
            return;
            
        }
        // The accept button enables analytics and stores consent, while the deny button falls
        // through to disable them.
        if (await _dialog.DisplayAlertAsync(
                null,
                _i18n.GetString2(LanguageKeys.analytics_opt_in_message),
                _i18n.GetString2(LanguageKeys.emb_btn_ok),
                _i18n.GetString2(LanguageKeys.analytics_opt_in_deny)
            ))
        {
            _preferences.Set(FirstLoad, false);
            _preferences.Set("SendAnonymousData", true);
            Analytics.SetEnabled(true);
            return;
        }
        _preferences.Set(FirstLoad, false);
        _preferences.Set("SendAnonymousData", false);
        Analytics.SetEnabled(false);
    }

    private Task<bool> RequestDefaultsAsync()
    {
        // The popup is shown on the main thread, and the returned task is completed through this
        // source only after the popup returns.
        TaskCompletionSource<bool> tcs = new();
        Task.Factory.StartNew(() =>
        {
            var parameters = new Dictionary<string, object>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                bool taskCompletionResult = false;
                var result = await
                    RequestDefaultsModalViewModel.GenerateVM()
                        .GeneratePopup(parameters);
                // A null result completes the task with false and stores nothing. Any other result
                // completes it with true, even when DefaultDefined is false.
                if (result != null)
                {
                    var defaultDefined = result.GetValue<bool>("DefaultDefined");
                    var unit = result.GetValue<string>("Units");
                    // Any unit other than "mm" gets 12.7. The three preferences are written only
                    // when DefaultDefined is true; otherwise the check in OnNavigatedTo brings the
                    // popup back next time.
                    var gridSizeInMm = unit == "mm" ? 10f : 12.7f;
                    if (defaultDefined)
                    {
                        _preferences.Set("unit_Embroidery", unit);
                        _preferences.Set("DefaultDefined", defaultDefined);
                        _preferences.Set("GridSizeInMm", gridSizeInMm);
                    }

                    taskCompletionResult = true;
                }

                tcs.SetResult(taskCompletionResult);
            });
        });
        return tcs.Task;
    }

    public Task OnNavigatedFrom(NavigationType parameters)
    {
        // The key is the class name followed by the FILE constant.
        _quasaBexMsgHandler.UnhookQuasaBexDesignsMessages($"{nameof(WelcomePageViewModel)}{QuasaBexConstants.FILE}");
        return Task.CompletedTask;
    }
    
    void UpdateHasQRCodeSubscription(bool newV)
    {
        // The flag is written inside the dispatched action, and both dependent properties are
        // raised only on a real change.
        if (_HasQRCodeSubscription != newV)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _HasQRCodeSubscription = newV;
                RaisePropertyChanged("IsQRCodeVisible");
                RaisePropertyChanged("MustShowQRSubscriptionBanner");
            });
        }
    }
}
