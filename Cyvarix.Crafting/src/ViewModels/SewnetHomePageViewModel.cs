/*
 * View model for the home page. The constructor builds the space tiles, which depend on screen
 * size, platform and device idiom, and the two quick links. It also sets up the capture-message
 * handler and subscribes to app lifecycle strings. InitializeAsync reloads the machine list with a
 * trailing "AddNew" placeholder, loads the user with retries and derives the subscription badge,
 * then clears _isPageNavigated. Every tap handler checks _isExecutingCommand and _isPageNavigated,
 * so at most one navigation starts and later taps are ignored until the page reinitializes.
 * OnNavigatedTo migrates unit preferences, may show a What's New popup, hooks capture messages on
 * Android and routes capture-mat results; OnNavigatedFrom unhooks them.
 */
using Cyvarix.Crafting.Views.CaptureMat;
using Machine = quasaBex.SewingAssistant.Models.Machine;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using Newtonsoft.Json;
using System.Windows.Input;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;
using quasaBex.SewingAssistant.Views.ContentViews;
using Microsoft.AppCenter.Crashes;


namespace Cyvarix.Crafting.ViewModels;

public partial class SewnetHomePageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
{
    /// <summary>
    /// Assigned in the constructor from MakeLaunchEmbroideryDesktopSoftwareCommand.
    /// PerformSewnetSpaceForEmbroidery runs it through ExecuteAsync, so it must be set before any
    /// embroidery tile tap on desktop platforms.
    /// </summary>
    private readonly IAsyncRelayCommand LaunchEmbroideryDesktopSoftware;

    /// <summary>
    /// Preference key that the constructor sets to true on every construction of this view model.
    /// </summary>
    public static string LoggedIn = "LoggedIn";
    /// <summary>
    /// Created by SetupQuasaBexMessageHandler during construction. OnNavigatedTo and the
    /// "appresumed" message hook capture messages through it, and UnhookMsgHandlers unhooks them,
    /// in each case only on Android.
    /// </summary>
    private QuasaBexMessageHandler<SewnetHomePageViewModel> _quasaBexMsgHandler;

    readonly INavigationService _navigationService;
    readonly IMachineRepository _machineRepository;
    readonly ISettingsService _settingsService;
    readonly ISewingWalkthrough _sewingWalkthrough;
    readonly IWhatsNewService _whatsNewService;
    readonly IAuth _auth;
    readonly IPreferences _preferences;
    readonly IRecentFilesService _recentFiles;
    readonly II18n _i18n;
    readonly IWalkthroughPreference _walkthroughPreference;
    /// <summary>
    /// Replaced on each compact-viewport delete request in OnMachineDelete. The sheet's
    /// DeleteMachine handler dismisses this same instance after the machine is deleted.
    /// </summary>
    MoreMachineBottomSheet? moreMachineBottomSheet;

    /// <summary>
    /// Handed to the message handler in SetupQuasaBexMessageHandler, which receives capture
    /// messages through it.
    /// </summary>
    readonly IQuasaBexMessageReceiver _msnMsgRecvr;

    private IAsyncRelayCommand MakeLaunchEmbroideryDesktopSoftwareCommand ()
    {
         return new AsyncRelayCommand(OnLaunchEmbroideryDesktopSoftware);
    }

    /// <summary>
    /// Desktop path for the embroidery tile, reached from PerformSewnetSpace on Mac Catalyst and
    /// WinUI. _isExecutingCommand is held true while the launcher runs, so other taps return early.
    /// The finally block clears it even if the launch throws, because this method has no catch and
    /// the exception reaches the caller. It never sets _isPageNavigated, so the home page stays
    /// usable after the launch returns.
    /// </summary>
    private async Task PerformSewnetSpaceForEmbroidery ()
    {
        _isExecutingCommand = true;

        try
        {
            // Stamped before the launch starts, so the recorded start time is the moment of the
            // tap, not the moment the launcher returns.
            _sessionStartTime = DateTime.Now;
            currentModule = "embroidery";
            // Sends page name "embroidery", unlike the mobile path's "quasaBex_home_embroidery",
            // so reports on the embroidery tile need both names.
            TriggerSewnetSpaceViewEvent("embroidery");

            // Awaits the whole launch, including any failure popup pushed by
            // OnLaunchEmbroideryDesktopSoftware, before the finally block releases the guard.
            await LaunchEmbroideryDesktopSoftware.ExecuteAsync(null);
        }
        finally
        {
            _isExecutingCommand = false;
        }
    }

    /// <summary>
    /// Resolves the launcher and the browser from the app's MAUI service provider at call time
    /// instead of from the constructor. If either is not registered, it returns without doing
    /// anything.
    /// </summary>
    private async Task OnLaunchEmbroideryDesktopSoftware ()
    {
        var docolorServices = Application.Current.Handler.MauiContext.Services;

        var embLauncher = docolorServices?.GetService<IEmbroideryDesktopLauncher>();
        var browser = docolorServices?.GetService<IBrowser>();

        if (embLauncher == null || browser == null)
            return;

        var ret = await embLauncher.LaunchEmbroiderySoftware();

        // FeatureUnsupported and OkSoftwareLaunched need no follow-up. StoreNoLongerAvailable and
        // AppNotInstalled push the failure popup. Any other result value matches no case and does
        // nothing.
        switch (ret)
        {
            case IEmbroideryDesktopLauncher.Result.FeatureUnsupported:
            case IEmbroideryDesktopLauncher.Result.OkSoftwareLaunched:
                break;

            case IEmbroideryDesktopLauncher.Result.StoreNoLongerAvailable:
            case IEmbroideryDesktopLauncher.Result.AppNotInstalled:
                async Task showAlert()
                {
                    // The popup gets the resolved browser along with the navigation service, so it
                    // can act on the user's choice from inside the popup.
                    LaunchEmbroideryFailedPopup popupPage = new LaunchEmbroideryFailedPopup(new LaunchEmbroideryFailedPopupViewModel(_navigationService, browser));
                    await _navigationService.PushModalAsync(popupPage);
                }

                await showAlert();
                break;
        }
    }

    /// <summary>
    /// Static callback passed to HookQuasaBexImageCaptureMessages. Item1 is the view model instance
    /// and Item2 is the requester id. It returns a completed task at once, because
    /// HandleQuasaBexCaptureMatRequest is async void and cannot be awaited.
    /// </summary>
    private static Task MsgQuasaBexCaptureRequestHandler ((SewnetHomePageViewModel, string) tuple)
    {
        tuple.Item1.HandleQuasaBexCaptureMatRequest(tuple.Item1, tuple.Item2);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Must run before OnNavigatedTo or the "appresumed" message touches _quasaBexMsgHandler, so
    /// the constructor calls it early.
    /// </summary>
    private void SetupQuasaBexMessageHandler()
    {
        _quasaBexMsgHandler = new QuasaBexMessageHandler<SewnetHomePageViewModel>();
        _quasaBexMsgHandler.QuasaBexMessageReceiver = _msnMsgRecvr;
    }

    /// <summary>
    /// async void, so the caller does not observe exceptions thrown here. The request is acted on
    /// only when SewnetHomePage is on top of the Shell navigation stack; otherwise it is dropped.
    /// For requester id "r1" it opens CaptureAlertPopup with KEY_CAPTURE = "r1", the same key
    /// OnNavigatedTo reads when it handles a CaptureAlertPopup result.
    /// </summary>
    internal async void HandleQuasaBexCaptureMatRequest(SewnetHomePageViewModel vm, string _requesterId)
    {
        var navStack = Shell.Current.Navigation.NavigationStack.ToList();

        if (navStack.Any() && navStack.Last().GetType() == typeof(SewnetHomePage))
        {
            // Task.Run only queues work to the main thread. The awaited task completes once
            // BeginInvokeOnMainThread is called, not when the popup navigation finishes.
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var navParams = new Dictionary<string, object> { { "KEY_CAPTURE", _requesterId } };
                    await _navigationService.NavigateAsync(nameof(CaptureAlertPopup), navParams);
                });
            });
        }
    }

    /// <summary>
    /// Raised by DeleteMachine after MyMachines has been rebuilt, so subscribers see the updated
    /// list.
    /// </summary>
    public event EventHandler<EventArgs>? MachineDeleted;
    /// <summary>
    /// Raised by OnMachineDelete on non-compact viewports instead of opening the bottom sheet.
    /// SelectedMachine is set before it fires, so subscribers can read the target machine.
    /// </summary>
    public event EventHandler<EventArgs>? OpenDeleteSidesheet;

    /// <summary>
    /// Assigns User on the main thread so the property-change notification for bound UI is raised
    /// there.
    /// </summary>
    void OnChangesDetected (User user)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            User = user;
        });
    }
    private User? _user;

    public User? User
    {
        get => _user;
        // Private setter; InitializeAsync and OnChangesDetected are the writers in this class.
        private set => SetProperty(ref _user, value);
    }

    /// <summary>
    /// After InitializeAsync or DeleteMachine, the last entry is the "AddNew" placeholder that
    /// follows the selected machines. Code that counts real machines must subtract it, as
    /// CoachMarkDismiss does.
    /// </summary>
    public ObservableRangeCollection<Machine> MyMachines { get; set; } = new ObservableRangeCollection<Machine>();
    /// <summary>
    /// The constructor replaces this instance with a freshly built list of tiles.
    /// </summary>
    public ObservableRangeCollection<Cyvarix.Crafting.Models.SewnetSpaceModel> SewnetSpaces { get; set; } = new ObservableRangeCollection<SewnetSpaceModel>();
    public ObservableRangeCollection<QuickLinkModel> QuickLinks { get; set; } = new ObservableRangeCollection<QuickLinkModel>();
    /// <summary>
    /// Replaced as a whole by UpdateCoachMarkItems from the constructor and from InitializeAsync.
    /// </summary>
    public ObservableRangeCollection<CoachMarkItem> CoachMarkItems { get; set; } = new ObservableRangeCollection<CoachMarkItem>();

    [ObservableProperty]
    private UserSubscriptionModel _subscription;

    [ObservableProperty]
    private string welcomeText;

    [ObservableProperty]
    private bool isLoading;

    /// <summary>
    /// Written when a space tile is handled, together with currentModule; neither this field nor
    /// _sessionEndTime is read back in this class.
    /// </summary>
    public DateTime _sessionStartTime;
    public DateTime _sessionEndTime;
    public string currentModule;

    [RelayCommand]
    public void BeginAppTour ()
    {
        _walkthroughPreference.BeginAppTour();
    }

    /// <summary>
    /// Each read of this property creates a new command instance, so command state is not shared
    /// between reads. Duplicate taps are blocked by _isExecutingCommand and _isPageNavigated
    /// instead.
    /// </summary>
    public ICommand GoToMachineDetails
    {
        get
        {
            return new AsyncRelayCommand<Machine>(PerformGoToMachine);
        }
    }

    public ICommand GoToSewnetSpace
    {
        get
        {
            return new AsyncRelayCommand<SewnetSpaceModel>(PerformSewnetSpace);
        }
    }

    public ICommand GoToQuickLinks
    {
        get
        {
            return new AsyncRelayCommand<QuickLinkModel>(PerformQuickLinks);
        }
    }

    public ICommand Settings
    {
        get
        {
            return new AsyncRelayCommand(OnSettings);
        }
    }

    /// <summary>
    /// Source of the generated SelectedMachine property, which OnMachineDelete sets before showing
    /// delete options.
    /// </summary>
    [ObservableProperty]
    public Machine selectedMachine;

    public ICommand CoachMarkDismissed
    {
        get
        {
            return new AsyncRelayCommand(CoachMarkDismiss);
        }
    }

    public ICommand PerformDeleteMachine
    {
        get
        {
            return new AsyncRelayCommand<Machine>(OnMachineDelete);
        }
    }

    /// <summary>
    /// Marks the home walkthrough as done. The my-machine walkthrough is also marked done only when
    /// the list holds more than one entry, meaning at least one real machine besides the
    /// placeholder. For example, one machine gives Count 2 and sets both flags, while no machines
    /// gives Count 1 and sets only the home flag.
    /// </summary>
    Task CoachMarkDismiss ()
    {
        _walkthroughPreference.SewnetHomeWalkthrough = true;
        if (MyMachines.Count > 1)
        {
            _walkthroughPreference.SewnetMyMachineWalkthroug = true;
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// The order matters: services are stored and the logged-in preference is set, then the message
    /// handler is created and the tiles and quick links are built. After that _auth and the
    /// launcher command are assigned, coach marks are built for zero machines, and the lifecycle
    /// message subscription is registered.
    /// </summary>
    public SewnetHomePageViewModel(IAnalytics analytics,
        INavigationService navigationService,
        IAuth auth,
        II18n i18n,
        IMachineRepository machineRepository,
        IPreferences preferences,
        IRecentFilesService recentFiles,
        ISettingsService settingsService,
        IWalkthroughPreference walkthroughPreference,
        ISewingWalkthrough sewingWalkthrough,
        IWhatsNewService whatsNewService,
        IQuasaBexMessageReceiver quasaBexMessageReceiver) : base(analytics, navigationService)
    {
        _navigationService = navigationService;
        _machineRepository = machineRepository;
        _settingsService = settingsService;
        _preferences = preferences;
        _recentFiles = recentFiles;
        _sewingWalkthrough = sewingWalkthrough;
        _i18n = i18n;
        _walkthroughPreference = walkthroughPreference;
        _whatsNewService = whatsNewService;
        _msnMsgRecvr = quasaBexMessageReceiver;
        _preferences.Set(LoggedIn, true);

        SetupQuasaBexMessageHandler();

        // The embroidery and sewing assistant tiles are added on every device. Tile Name values
        // must equal the localized strings that PerformSewnetSpace compares against, because
        // routing is by name and NavigationPage stays empty.
        SewnetSpaces = new ObservableRangeCollection<SewnetSpaceModel>
        {
            new SewnetSpaceModel
            {
                Name = _i18n.GetString2(LanguageKeys.cyvarix_home_embroidery_tile),
                Image = FontIcons.Embroidery_24,
                NavigationPage =""
            }

        };

        // MainDisplayInfo reports pixels; both sides are converted to device-independent units
        // before the size check below.
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        var htmlViewWidth = PixelsToDp((float)displayInfo.Width);
        var htmlViewHeight = PixelsToDp((float)displayInfo.Height);

        SewnetSpaces.Add(new SewnetSpaceModel
        {
            Name = _i18n.GetString2(LanguageKeys.cyvarix_home_sewing_assistant_tile),
            Image = FontIcons.Sewing_assistant_24,
            NavigationPage = ""
        });
        // The crafting tile needs both sides of at least 640 dp. For example, 1080×2400 px at
        // density 2.75 gives 392×872 dp, so no crafting tile is added.
        if (htmlViewWidth >= 640 && htmlViewHeight >= 640)
        {
                SewnetSpaces.Add(new SewnetSpaceModel
                {
                    Name = _i18n.GetString2(LanguageKeys.cyvarix_home_crafting_tile),
                    Image = FontIcons.Crafting_24,
                    NavigationPage = ""
                });
        }

        // The quilting tile is added on any idiom other than Phone, such as tablet or desktop.
        if (DeviceInfo.Idiom != DeviceIdiom.Phone)
        {
            SewnetSpaces.Add(new SewnetSpaceModel
            {
                Name = _i18n.GetString2(LanguageKeys.cyvarix_home_quilting_title),
                Image = FontIcons.Quilt_app_48,
                NavigationPage = ""
            });
        }
        QuickLinks.Add(new QuickLinkModel
        {
            Name = _i18n.GetString2(LanguageKeys.common_btn_open_from_library),
            Image = FontIcons.Design_catalog_24
        });
        QuickLinks.Add(new QuickLinkModel
        {
            Name = _i18n.GetString2(LanguageKeys.cyvarix_home_vault_tile),
            Image = FontIcons.Vault_24
        });

        _auth = auth;

        // Assigned here, after the tiles are built but before any tap can reach
        // PerformSewnetSpaceForEmbroidery.
        LaunchEmbroideryDesktopSoftware = MakeLaunchEmbroideryDesktopSoftwareCommand();

        // Starts with the zero-machine coach marks; InitializeAsync rebuilds them once the real
        // machine count is known.
        UpdateCoachMarkItems(0);
        HandleDataTrigger();
    }

    /// <summary>
    /// Divides pixels by the main display density and truncates toward zero. For example, 1920 px
    /// at density 2.0 gives 960, and 1081 px at density 2.0 gives 540.
    /// </summary>
    public static int PixelsToDp (float pixelValue)
    {
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        return (int)(pixelValue / mainDisplayInfo.Density);
    }

    /// <summary>
    /// Shows the "AddNew" tile while the machine list is still empty; InitializeAsync rebuilds the list.
    /// </summary>
    public Task AddFirstMachine ()
    {
        // Guarded by the empty check, so calling it again or after InitializeAsync adds no second
        // placeholder.
        if (MyMachines.Count == 0)
            MyMachines.Add(new Machine() { ID = "AddNew", Name = _i18n.GetString2(LanguageKeys.cyvarix_home_add_new), Image = "plus_square", ThumbnailImage = "plus_square" });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds MyMachines from the repository and appends the placeholder, then sets coach marks
    /// for the real machine count and loads the user. With a user it sets the greeting and
    /// subscription badge and saves a copy of the user fields to settings. It ends by clearing
    /// _isPageNavigated so taps work again. Any exception is written to the console and swallowed;
    /// in that case _isPageNavigated keeps its previous value and taps may stay blocked.
    /// </summary>
    public async Task InitializeAsync ()
    {
        try
        {
            MyMachines.Clear();

            List<Machine> selectedMachines = await _machineRepository.GetSelectedMachines();

            MyMachines.AddRange(selectedMachines);
            MyMachines.Add(new Machine() { ID = "AddNew", Name = _i18n.GetString2(LanguageKeys.cyvarix_home_add_new), Image = "plus_square", ThumbnailImage = "plus_square" });

            // Both branches pass the number of real machines, zero in the else case, without
            // counting the placeholder.
            if (selectedMachines.Count > 0)
            {
                UpdateCoachMarkItems(selectedMachines.Count);
            }
            else
            {
                UpdateCoachMarkItems(0);
            }

            User? userData;
            // May take about four seconds when no user is available; see TryGetUserAsync.
            userData = await TryGetUserAsync();
            User = userData;

            if (userData != null)
            {
                WelcomeText = $"{_i18n.GetString2(LanguageKeys.cyvarix_home_greetings)} {userData.FirstName} {userData.LastName}";

                ApplySubscription();

                _settingsService.SaveUserModel(new quasaBex.SewingAssistant.Models.UserData
                {
                    FirstName = userData.FirstName,
                    LastName = userData.LastName,
                    PhoneNumber = userData.PhoneNumber,
                    Country = userData.Country,
                    Email = userData.Email
                });
            }
            // Runs even without a user, in which case both names are null and UserName becomes a
            // single space.
            _settingsService.UserName = (User?.FirstName + " " + User?.LastName);
            _isPageNavigated = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in InitializeAsync: " + ex.Message);
        }
    }

    /// <summary>
    /// Makes up to four attempts and waits one second after each failed one, including the last. A
    /// user that never loads therefore costs about four seconds before null is returned.
    /// </summary>
    async Task<User?> TryGetUserAsync ()
    {
        User? userData = null;
        for (int i = 0; i < 4; i++)
        {
            userData = await _auth.GetUserAsync();

            if (userData != null)
            {
                return userData;
            }
            await Task.Delay(1000);
        }
        return userData;
    }

    /// <summary>
    /// Relies on User being non-null, which the caller checks first. Only subscriptions whose
    /// expiration is later than now count, and the one with the latest SubscribedDate decides the
    /// badge. Its lowercased name is matched by substring in the order elite, extra, essential,
    /// falling back to basic without an icon. For example, an unexpired "Silver Plan" and a later
    /// unexpired "Gold Plan" give "gold plan", so the extra badge is shown.
    /// </summary>
    void ApplySubscription ()
    {
        var validSubscriptions = User.PurchasedSubscriptions.Where(sub => sub.ExpirationDate > DateTime.Now);

        if (!validSubscriptions.Any())
        {
            Subscription = new UserSubscriptionModel { Label = _i18n.GetString2(LanguageKeys.cyvarix_subscription_basic_tile) };
            return;
        }

        var latestSubscriptionName = validSubscriptions.OrderByDescending(sub => sub.SubscribedDate).First().Name.ToLower();

        // Checked first, so a name that contains words for two tiers gets the higher badge.
        if (latestSubscriptionName.Contains("platinum", StringComparison.OrdinalIgnoreCase) || latestSubscriptionName.Contains("Elite", StringComparison.OrdinalIgnoreCase))
        {
            Subscription = new UserSubscriptionModel { Icon = "icon_elite.png", Label = _i18n.GetString2(LanguageKeys.cyvarix_subscription_elite_tile) };
        }
        else if (latestSubscriptionName.Contains("gold", StringComparison.OrdinalIgnoreCase) || latestSubscriptionName.Contains("Extra", StringComparison.OrdinalIgnoreCase))
        {
            Subscription = new UserSubscriptionModel { Icon = "icon_extra.png", Label = _i18n.GetString2(LanguageKeys.cyvarix_subscription_extra_tile) };
        }
        else if (latestSubscriptionName.Contains("silver", StringComparison.OrdinalIgnoreCase) || latestSubscriptionName.Contains("Essential", StringComparison.OrdinalIgnoreCase))
        {
            Subscription = new UserSubscriptionModel { Icon = "icon_essential.png", Label = _i18n.GetString2(LanguageKeys.cyvarix_subscription_essential_tile) };
        }
        else
        {
            Subscription = new UserSubscriptionModel { Label = _i18n.GetString2(LanguageKeys.cyvarix_subscription_basic_tile) };
        }
    }

    /// <summary>
    /// True only while a tap handler runs, so a second tap during an await returns immediately.
    /// </summary>
    private bool _isExecutingCommand = false;
    /// <summary>
    /// Stays true after a handler navigates away and is cleared only by InitializeAsync. It blocks
    /// every tile, quick link, settings and machine tap until the page reinitializes.
    /// </summary>
    private bool _isPageNavigated = false;

    [Obsolete]
    async Task PerformGoToMachine (Machine machine)
    {
        if (_isExecutingCommand || _isPageNavigated)
        {
            return;
        }
        IsLoading = true;
        try
        {
            _isExecutingCommand = true;
            if (machine.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_add_new))
            {
                // shouldNavigateBack is true here but false on the sewing assistant path with no
                // machines, which lets the machine list tell the two entry points apart.
                var navParams = new Dictionary<string, object> { { "shouldNavigateBack", true } };
                await _navigationService.NavigateAsync(nameof(quasaBex.SewingAssistant.Views.MachineListPage), navParams);
            }
            else
            {
                await Task.Delay(100);
                _settingsService.SelectedMachineId = machine.ID;
                await _navigationService.NavigateAsync("HomePage");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
        finally
        {
            IsLoading = false;
            _isPageNavigated = true;
            _isExecutingCommand = false;
        }
    }

    /// <summary>
    /// True on the desktop platforms, where the embroidery tile launches desktop software instead
    /// of navigating.
    /// </summary>
    static bool EmbTileLaunchesEmbroideryDesktop ()
    {
        return DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
               DeviceInfo.Platform.Equals(DevicePlatform.WinUI);
    }

    /// <summary>
    /// True on phone and tablet platforms, where the embroidery tile opens WelcomePage. On any
    /// platform matching neither check, the tile reaches the "not supported" console message.
    /// </summary>
    static bool EmbTileLaunchesEmbroiderySupport()
    {
        return DeviceInfo.Platform.Equals(DevicePlatform.Android) ||
               DeviceInfo.Platform.Equals(DevicePlatform.iOS);
    }

    /// <summary>
    /// Routes a tile tap by comparing its Name with localized tile strings. Sewing assistant opens
    /// the machine list when no machines are selected and HomePage otherwise. Embroidery on mobile
    /// opens WelcomePage, crafting goes through OnNavigateToCraftingCommand, and quilting opens
    /// QuiltingHomePage. Each recognized tile stamps a start time and module and sends a
    /// home_navigation event. Exceptions are logged and swallowed, and the finally block clears
    /// loading and _isExecutingCommand.
    /// </summary>
    async Task PerformSewnetSpace (SewnetSpaceModel sewnetSpaceModel)
    {
        if (_isExecutingCommand || _isPageNavigated)
        {
            return;
        }

        // Checked before _isExecutingCommand is set here, because PerformSewnetSpaceForEmbroidery
        // sets and clears the guard itself.
        if ((sewnetSpaceModel.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_embroidery_tile))
            && EmbTileLaunchesEmbroideryDesktop())
        {
            await PerformSewnetSpaceForEmbroidery();
            return;
        }

        _isExecutingCommand = true;

        try
        {
            if (sewnetSpaceModel.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_sewing_assistant_tile))
            {
                _sessionStartTime = DateTime.Now;
                currentModule = "sewing_assistant";
                TriggerSewnetSpaceViewEvent("quasaBex_home_sewing_assistant");
                IsLoading = true;
                List<Machine> selectedMachines = await _machineRepository.GetSelectedMachines();
                var displayInfo = DeviceDisplay.MainDisplayInfo;
                var htmlViewWidth = PixelsToDp((float)displayInfo.Width);
                var htmlViewHeight = PixelsToDp((float)displayInfo.Height);

                // Zero selected machines sends the user to pick one first, with shouldNavigateBack
                // false.
                if (selectedMachines.Count == 0)
                {
                    var navParams = new Dictionary<string, object> { { "shouldNavigateBack", false } };
                    await _navigationService.NavigateAsync(nameof(quasaBex.SewingAssistant.Views.MachineListPage), navParams);
                }
                else
                {
                    await _navigationService.NavigateAsync("HomePage");
                }
                // Set only after navigation completes without throwing; a failed navigation leaves
                // the tiles usable.
                _isPageNavigated = true;
            }
            else if (sewnetSpaceModel.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_embroidery_tile)
                && EmbTileLaunchesEmbroiderySupport())
            {
                _sessionStartTime = DateTime.Now;
                currentModule = "embroidery";
                TriggerSewnetSpaceViewEvent("quasaBex_home_embroidery");

                await _navigationService.NavigateAsync("WelcomePage");
                _isPageNavigated = true;
            }
            else if (sewnetSpaceModel.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_crafting_tile))
            {
                _sessionStartTime = DateTime.Now;
                currentModule = "crafting";
                TriggerSewnetSpaceViewEvent("quasaBex_home_crafting");
                // Set before the await, unlike the other tiles, so the crafting tile blocks
                // further taps even if its navigation throws.
                _isPageNavigated = true;
                await OnNavigateToCraftingCommand();
            }
            else if (sewnetSpaceModel.Name == _i18n.GetString2(LanguageKeys.cyvarix_home_quilting_title))
            {
                _sessionStartTime = DateTime.Now;
                currentModule = "quilting";
                TriggerSewnetSpaceViewEvent("quasaBex_home_quilting");
                await OnNavigateToQuiltingCommand();
                _isPageNavigated = true;
            }
            else
            {
                Console.WriteLine(sewnetSpaceModel.Name + " is not supported");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
        finally
        {
            IsLoading = false;
            _isExecutingCommand = false;
        }
    }

    /// <summary>
    /// Reads the pinned project id from the "CraftingProjectID" preference, which is null when
    /// absent, and checks for an autosave file. Both outcomes end at CraftingMachineHomePage. When
    /// an autosave exists, its path and info are queried first. IsLoading is cleared on both paths,
    /// and the caller's finally clears it again.
    /// </summary>
    async Task OnNavigateToCraftingCommand ()
    {
        IsLoading = true;

        var pinnedSewingProject_id = _preferences.Get<string>("CraftingProjectID", null);

        bool hasAutoSaveRestore = _recentFiles.HasAutoSaveFile(pinnedSewingProject_id);

        if (!hasAutoSaveRestore)
        {
            await _navigationService.NavigateAsync("CraftingMachineHomePage");

            IsLoading = false;
            return;
        }
        string? autoSaveFilePath = _recentFiles.GetAutoSaveFilePath(pinnedSewingProject_id);
        var autoSaveInfo = _recentFiles.GetAutoSaveFileInfo(pinnedSewingProject_id);

        await _navigationService.NavigateAsync("CraftingMachineHomePage");

        IsLoading = false;
    }

    async Task OnNavigateToQuiltingCommand ()
    {
        await _navigationService.NavigateAsync("QuiltingHomePage");
    }

    /// <summary>
    /// Passes the tapped model to SewnetQuickLinks under the "quickLink" key. The analytics page
    /// name is the prefix plus the lowercased localized name, so it varies with language; for
    /// example, "Vault" gives "quasaBex_home_vault".
    /// </summary>
    async Task PerformQuickLinks (QuickLinkModel quickLink)
    {
        if (_isExecutingCommand || _isPageNavigated)
        {
            return;
        }

        try
        {
            _isExecutingCommand = true;
            IsLoading = true;

            var navigationParam = new Dictionary<string, object>
               {
                   { "quickLink", quickLink }
               };
            Console.WriteLine(navigationParam);
            TriggerQuickLinksViewEvent("quasaBex_home_" + quickLink.Name.ToLower());
            // On iOS compact viewports, a link whose Image is Studio_24 opens an external page and
            // returns without setting _isPageNavigated, so the home page stays usable. The two
            // links added in the constructor use other icons.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (quickLink.Image == FontIcons.Studio_24)
                {
                    if(DisplayUtility.ViewportSize == ViewportSize.Compact)
                    {
                        await Launcher.OpenAsync(new Uri("https://library.sewing-portal.example/"));
                        return;
                    }
                }
            }
            await _navigationService.NavigateAsync(nameof(SewnetQuickLinks), navigationParam);
            _isPageNavigated = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
        finally
        {
            IsLoading = false;
            _isExecutingCommand = false;
        }
    }

    /// <summary>
    /// Same guard pattern as the other tap handlers: _isPageNavigated is set only after
    /// SettingsPage opens without an exception.
    /// </summary>
    async Task OnSettings ()
    {
        if (_isExecutingCommand || _isPageNavigated)
        {
            return;
        }
        try
        {
            _isExecutingCommand = true;
            IsLoading = true;
            await _navigationService.NavigateAsync("SettingsPage");
            _isPageNavigated = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
        finally
        {
            IsLoading = false;
            _isExecutingCommand = false;
        }
    }

    /// <summary>
    /// Acts only on non-desktop platforms and ignores null, empty-ID and placeholder machines. On
    /// compact viewports it opens a new bottom sheet without awaiting it and attaches the delete
    /// handler after ShowAsync is called. Other viewports raise OpenDeleteSidesheet. It returns a
    /// completed task in all cases.
    /// </summary>
    Task OnMachineDelete (Machine machine)
    {
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.MacCatalyst)
        {
            if (machine != null && !string.IsNullOrEmpty(machine.ID) && machine.ID != "AddNew")
            {
                SelectedMachine = machine;
                var viewportSize = DisplayUtility.ViewportSize;
                if (viewportSize.Equals(ViewportSize.Compact))
                {
                    moreMachineBottomSheet = new MoreMachineBottomSheet();
                    moreMachineBottomSheet.SelectedMachine = machine;
                    moreMachineBottomSheet.ShowAsync();

                    // The lambda captures this machine, so the sheet deletes the machine it was
                    // opened for even if SelectedMachine changes later.
                    moreMachineBottomSheet.DeleteMachine += async (sender, args) =>
                    {
                        await DeleteMachine(machine);
                        await moreMachineBottomSheet.DismissAsync();
                    };
                }
                else
                {
                    OpenDeleteSidesheet?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        return Task.CompletedTask;
    }
    /// <summary>
    /// Does not remove the record. It sets Selected to 0 and updates it, so the machine drops out
    /// of GetSelectedMachines. A machine id the repository cannot find does nothing, and an
    /// exception from GetMachineByID reaches the caller. Failures in the update or refresh show the
    /// failure snackbar instead of reaching the caller.
    /// </summary>
    public async Task DeleteMachine (Machine machine)
    {
        Machine currentMachine = await _machineRepository.GetMachineByID(machine.ID);

        if (currentMachine != null)
        {
            currentMachine.Selected = 0;

            try
            {
                await _machineRepository.UpdateMachine(currentMachine);
                TriggerDeleteEvent(currentMachine.Name);
                List<Machine> selectedMachines = await _machineRepository.GetSelectedMachines();
                // The list is replaced from the repository and not edited in place, so it matches
                // stored state, and the placeholder is appended again afterwards.
                MyMachines.ReplaceRange(selectedMachines);
                MyMachines.Add(new Machine() { ID = "AddNew", Name = _i18n.GetString2(LanguageKeys.cyvarix_home_add_new), Image = "plus_square", ThumbnailImage = "plus_square" });
                MachineDeleted?.Invoke(this, EventArgs.Empty);
                var snackBarOptions = new SnackbarOptions
                {
                    BackgroundColor = Color.FromArgb("#323232"),
                    TextColor = Color.FromArgb("#E5FFFFFF"),
                    CornerRadius = new CornerRadius(10),
                };
                string text = "Successfully deleted the machine";
                TimeSpan duration = TimeSpan.FromSeconds(3);

                await Snackbar.Make(text, null, "", duration, snackBarOptions).Show();
            }
            catch (Exception ex)
            {
                var snackBarOptions = new SnackbarOptions
                {
                    BackgroundColor = Color.FromArgb("#F87175"),
                    TextColor = Color.FromArgb("#E5FFFFFF"),
                    CornerRadius = new CornerRadius(10),
                };
                string text = "Failed to delete the machine";
                TimeSpan duration = TimeSpan.FromSeconds(3);

                await Snackbar.Make(text, null, "", duration, snackBarOptions).Show();
            }
        }
    }

    [RelayCommand]
    public void TriggerSewnetHomeViewEvent()
    {
        // Fixed page name for the home page itself. [RelayCommand] generates a command for this
        // method, and Analytics is assumed non-null by the base class.
        Analytics!.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "quasaBex_home" } });
    }

    public void TriggerDeleteEvent (string selectedMachine)
    {
        Analytics!.TrackEvent("sewing_machine_deleted", new Dictionary<string, object>
            {
                  { "machine_name", selectedMachine }
            });
    }

    public void TriggerQuickLinksViewEvent (string _pageName)
    {
        // Same event name and key as TriggerSewnetSpaceViewEvent; only the page_name value tells
        // quick-link taps from tile taps.
        Analytics!.TrackEvent("home_navigation", new Dictionary<string, object>
            {
                  { "page_name", _pageName }
            });
    }

    public void TriggerSewnetSpaceViewEvent (string _pageName)
    {
        Analytics!.TrackEvent("home_navigation", new Dictionary<string, object>
            {
                  { "page_name", _pageName }
            });
    }

    public void TriggerModuleTimeSpentEvent (string _moduleName, string _duration)
    {
        // Sends the module name and a caller-formatted duration string unchanged.
        Analytics!.TrackEvent("session_duration", new Dictionary<string, object>
            {
                  { "module_name", _moduleName },
                  { "duration", _duration }
            });
    }

    /// <summary>
    /// Per-module unit preference keys, seeded from the single legacy "Units" value by
    /// OnNavigatedTo.
    /// </summary>
    private const string CraftingUnitsKey = "unit_Crafting";
    private const string QuiltingUnitsKey = "unit_Quilting";
    private const string EmbroideryUnitsKey = "unit_Embroidery";

    /// <summary>
    /// Migrates unit preferences, decides on the What's New popup, hooks capture messages on
    /// Android, and then on phones and tablets handles at most one capture-related parameter. The
    /// priority order is ForCapturingKey, then a CaptureAlertPopup result, then
    /// ForFillMatSelection.
    /// </summary>
    public async Task OnNavigatedTo (Dictionary<string, object> parameters)
    {
        // Migrate units for legacy users
        if (_preferences.ContainsKey("Units") && !string.IsNullOrEmpty(_preferences.Get<string>("Units", null)))
        {
            var legacyUnits = _preferences.Get<string>("Units", null);

            // Copies the legacy value only into empty per-module keys and never overwrites them.
            // The legacy key is left in place, so this runs on every navigation but changes
            // nothing once the keys are filled.
            if (string.IsNullOrEmpty(_preferences.Get<string>(CraftingUnitsKey, null)))
            {
                _preferences.Set(CraftingUnitsKey, legacyUnits);
            }
            if (string.IsNullOrEmpty(_preferences.Get<string>(QuiltingUnitsKey, null)))
            {
                _preferences.Set(QuiltingUnitsKey, legacyUnits);
            }
            if (string.IsNullOrEmpty(_preferences.Get<string>(EmbroideryUnitsKey, null)))
            {
                _preferences.Set(EmbroideryUnitsKey, legacyUnits);
            }
        }

        var currentAppversionString = AppVersionHelper.GetAppVersionMajorMinor();

        // With the app tour off and a stored version differing from the current one, for example
        // stored "3.1" and current "3.2", it fetches What's New. When data exists it stores "3.2"
        // and shows the popup. Without data nothing is stored, so the check repeats on the next
        // navigation. While the app tour is enabled, the version is stored at once and the popup
        // for that version is skipped. This uses the static Preferences, not _preferences.
        if (!_walkthroughPreference.AppTourCoachMarkEnabled && Preferences.Get("last_whats_new_version", "") != currentAppversionString)
        {
            var (text, whatsNewDictionaryData) = await _whatsNewService.GetLatestWhatsNewItemAsync();
            if (whatsNewDictionaryData != null)
            {
                Preferences.Set("last_whats_new_version", currentAppversionString);
                await _navigationService.NavigateAsync("WhatsNewPopupPage");
            }
        }
		else
        {
            Preferences.Set("last_whats_new_version", currentAppversionString);
        }

        // Only the presence of this key matters, and its value is ignored. Any caller that passes
        // it prevents hooking on this navigation.
        if (!parameters.TryGetValue("DontHookQuasaBexMessagesInCraftingMachineHome", out var shouldHookParam))
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                _quasaBexMsgHandler.HookQuasaBexImageCaptureMessages(this, nameof(SewnetHomePage), parameters, MsgQuasaBexCaptureRequestHandler);
            }
        }

        if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
        {
            if (parameters.ContainsKey(PrepareCaptureViewModel.ForCapturingKey))
            {
                // The tray type and requester id are forwarded unchanged; a missing KEY_CAPTURE
                // becomes an empty string.
                string TrayType = (string)parameters[PrepareCaptureViewModel.ForCapturingKey];

                var _requestId = "";
                if(parameters.ContainsKey("KEY_CAPTURE"))
                {
                    _requestId = (string)parameters["KEY_CAPTURE"];
                }
                var navParams = new Dictionary<string, object>()
                {
                    { PrepareCaptureViewModel.ForCapturingKey, TrayType },
                    { "KEY_CAPTURE", _requestId }
                };
                await _navigationService.NavigateAsync(nameof(CaptureMatPage), navParams);
            }
            else if(parameters.ContainsKey(nameof(CaptureAlertPopup)))
            {
                string ComplieType = (string)parameters[nameof(CaptureAlertPopup)];
                if(!string.IsNullOrEmpty(ComplieType))
                {
                    // The result is compared after lowercasing, so "Success" and "SUCCESS" also
                    // match; any other result does nothing.
                    if(ComplieType.ToLower().Equals("success"))
                    {
                        var _requestId = "";
                        if (parameters.ContainsKey("KEY_CAPTURE"))
                        {
                            _requestId = (string)parameters["KEY_CAPTURE"];
                        }
                        // This path uses a fixed tray type instead of one taken from the
                        // parameters.
                        var navParams = new Dictionary<string, object>()
                        {
                            { PrepareCaptureViewModel.ForCapturingKey, "24-inch-by-12-inch-landscape" },
                            { "KEY_CAPTURE", _requestId }
                        };
                        await _navigationService.NavigateAsync(nameof(CaptureMatPage), navParams);
					}
                }
            }
            else if (parameters.ContainsKey(PrepareCaptureViewModel.ForFillMatSelection))
            {
                // NavigationMessage brackets the popup navigation so that recipients of the
                // messenger can see that a navigation is in progress.
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
                string requestId = (string)parameters[PrepareCaptureViewModel.ForFillMatSelection];

                var navParams = new Dictionary<string, object>()
                {
                    { PrepareCaptureViewModel.ForFillMatSelection, requestId }
                };
                await _navigationService.NavigateAsync(nameof(PrepareCapturePopup), navParams);
                WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = false });
            }
        }
    }

    /// <summary>
    /// Runs on every navigation away, whatever the navigation type, so capture messages are not
    /// handled while another page is on top.
    /// </summary>
    public Task OnNavigatedFrom (NavigationType navigationType)
    {
        UnhookMsgHandlers();
        return Task.CompletedTask;
    }

    private void UnhookMsgHandlers()
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            // Unhooks under the view model name plus the CAPTUREMAT constant, on Android only,
            // matching the platform check used for hooking.
            _quasaBexMsgHandler.UnhookQuasaBexImageCaptureMessages(nameof(SewnetHomePageViewModel) + QuasaBexConstants.CAPTUREMAT);
        }
    }

    /// <summary>
    /// Registers at most once per instance for string messages on the default
    /// WeakReferenceMessenger, which holds the recipient weakly. Messages are handled only when
    /// SewnetHomePage is on top of the Shell stack. "apponsleep" unhooks and "appresumed" rehooks
    /// on Android with empty parameters, each after 500 ms and matched case-insensitively; other
    /// strings are ignored. Registration errors go to Crashes, while errors inside the async
    /// handler are not caught here.
    /// </summary>
    void HandleDataTrigger()
    {
        try
        {
            if (!WeakReferenceMessenger.Default.IsRegistered<string>(this))
            {
                WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
                {
                    var navStack = Shell.Current.Navigation.NavigationStack.ToList();
                    if (navStack.LastOrDefault() != null) // the root of Shell's stack is null
                    {
                        if (navStack.Last().GetType() == typeof(SewnetHomePage)
                        || navStack.Last().GetType() == typeof(SewnetHomePage))
                        {
                            switch (message.ToLower())
                            {
                                case "apponsleep":
                                    {
                                        await Task.Delay(500);
                                        UnhookMsgHandlers();
                                        return;
                                    }
                                case "appresumed":
                                    {
                                        await Task.Delay(500);
                                        var canvasViewParams = new Dictionary<string, object>();
                                        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                                        {
                                            _quasaBexMsgHandler.HookQuasaBexImageCaptureMessages(this, nameof(SewnetHomePage), canvasViewParams, MsgQuasaBexCaptureRequestHandler);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                    return;
                });
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
    }

    /// <summary>
    /// When the home walkthrough is done, the my-machine walkthrough is not, and machines exist,
    /// only item 5 is shown. Otherwise compact viewports get items 0–2 and the first pointer is Up
    /// for an even count and Right for an odd one. Larger viewports get items 0–4 with images and
    /// left pointers. Item 5 is then appended when machines exist. For example, compact with 3
    /// machines gives Right, Up, Right plus item 5, four items in all.
    /// </summary>
    private void UpdateCoachMarkItems (int machineCount)
    {
        if (_walkthroughPreference.SewnetHomeWalkthrough == true && _walkthroughPreference.SewnetMyMachineWalkthroug == false && machineCount > 0)
        {
            var items = new List<CoachMarkItem>
            {
                new CoachMarkItem
                {
                    Index = 5,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark6_title),
                    ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact
                        ? ""
                        : "wt_2_sewnethome",
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark6_desc),
                    PointerPosition = CoachMarkPointerPosition.Up
                }
            };
            CoachMarkItems.ReplaceRange(items);
            // The return skips the append step below, so item 5 is not added twice.
            return;
        }
        else
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                var items = new List<CoachMarkItem>();
                items.Add(new CoachMarkItem
                {
                    Index = 0,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark1_title),
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark1_desc),
                    PointerPosition = machineCount % 2 == 0 ? CoachMarkPointerPosition.Up : CoachMarkPointerPosition.Right
                });
                items.Add(new CoachMarkItem
                {
                    Index = 1,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark2_title),
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark2_desc),
                    PointerPosition = CoachMarkPointerPosition.Up
                });
                items.Add(new CoachMarkItem
                {
                    Index = 2,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark3_title),
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark3_desc),
                    PointerPosition = CoachMarkPointerPosition.Right
                });
                CoachMarkItems.ReplaceRange(items);
            }
            else
            {
                var items = new List<CoachMarkItem>();
                items.Add(new CoachMarkItem
                {
                    Index = 0,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark1_title),
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark1_desc),
                    ImgUrl = "wt_0_sewnethome",
                    PointerPosition = CoachMarkPointerPosition.Left
                });
                items.Add(new CoachMarkItem
                {
                    Index = 1,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark2_title),
                    ImgUrl = "wt_1_sewnethome",
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark2_desc),
                    PointerPosition = CoachMarkPointerPosition.Left
                });
                items.Add(new CoachMarkItem
                {
                    Index = 2,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark3_title),
                    ImgUrl = "wt_2_sewnethome",
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark3_desc),
                    PointerPosition = CoachMarkPointerPosition.Left
                });
                items.Add(new CoachMarkItem
                {
                    Index = 3,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark4_title),
                    ImgUrl = "wt_3_sewnethome",
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark4_desc),
                    PointerPosition = CoachMarkPointerPosition.Left
                });
                items.Add(new CoachMarkItem
                {
                    Index = 4,
                    Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark5_title),
                    ImgUrl = "wt_4_sewnethome",
                    Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark5_desc),
                    PointerPosition = CoachMarkPointerPosition.Left
                });
                CoachMarkItems.ReplaceRange(items);
            }
        }
        // Copies the current list, adds item 5 and replaces everything, so bound views get one
        // reset instead of separate updates.
        if (machineCount > 0)
        {
            var items = CoachMarkItems.ToList();
            items.Add(new CoachMarkItem
            {
                Index = 5,
                Title = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark6_title),
                ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact
                        ? ""
                        : "wt_2_sewnethome",
                Description = _i18n.GetString2(LanguageKeys.cyvarixhome_coachmark6_desc),
                PointerPosition = CoachMarkPointerPosition.Up
            });
            CoachMarkItems.ReplaceRange(items);
        }
    }
}
