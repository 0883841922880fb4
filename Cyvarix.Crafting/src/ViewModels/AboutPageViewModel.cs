using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

public partial class AboutPageViewModel : ViewModelBase, INavigationParameterReceiver
{
    private readonly IApi _api;
    private readonly IPageDialogService _dialog;
    private readonly II18n _i18n;
    private readonly INavigationService _navigationService;
    private readonly IWhatsNewService _whatsNewService;
    [ObservableProperty] bool _isWhatsNewVisible;

    // For Dev language setting
    private readonly IPreferences _preferences;
    private readonly IAuth _auth;
    private bool _versionStringExtended = true;

    // For Dev language setting
    class TapCounter
    {
        internal int NumberOfTaps { get; init; } = 5;
        internal double TimeInSeconds { get; init; } = 1.0;
        private Queue<DateTime> _q = new Queue<DateTime>();

        internal TapCounter()
        {
        }

        internal void Clear() 
        {
            _q.Clear();
        }

        internal bool AddTapTimeAndCheck()
        {
            DateTime now = DateTime.UtcNow;
            _q.Enqueue(now);
            while (_q.Count < NumberOfTaps)
            {
                return false;
            }
            while (_q.Count > NumberOfTaps)
            {
                _q.Dequeue();
            }
            return (now - _q.Peek()).Duration() < TimeSpan.FromSeconds(TimeInSeconds);
        }
    }
    private TapCounter _currentVersionTapCounter = new TapCounter { NumberOfTaps = 7, TimeInSeconds = 2 };

    public AboutPageViewModel(IAnalytics analytics, IPreferences preferences, IAuth auth, IApi api, II18n i18n, IPageDialogService dialog, INavigationService navigationService, IWhatsNewService whatsNewService) : base(analytics, navigationService)
    {
        _preferences = preferences;
        _auth = auth;
        _api = api;
        _i18n = i18n;
        _dialog = dialog;
        _navigationService = navigationService;
        _whatsNewService = whatsNewService;
    }

    public async Task InitializeAsync()
    {
        if ((await _whatsNewService.GetLatestWhatsNewItemAsync()).whatsNewItem is not null)
        {
            IsWhatsNewVisible = true;
        }
    }

    public IAsyncRelayCommand CurrentVersionTapped => new AsyncRelayCommand(OnCurrentVersionTapped);

    // For Dev language setting
    private async Task OnCurrentVersionTapped()
    {
        if (_preferences?.Get("language_dev_default_display", false) == true)
        {
            if (!_versionStringExtended)
            {

                _versionStringExtended = true;
                OnPropertyChanged(nameof(VersionString));
            }
            else
            {
                if (_currentVersionTapCounter.AddTapTimeAndCheck())
                {
                    _currentVersionTapCounter.Clear();
                    _versionStringExtended = false;
                    OnPropertyChanged(nameof(VersionString));
                }
            }
            return;
        }

        if (_versionStringExtended && _currentVersionTapCounter.AddTapTimeAndCheck())
        {
            _currentVersionTapCounter.Clear();
            var result = await GetIsQuasaBexEmployeeAccount();
            if (result is null)
            {
                return;
            }

            // For Dev language setting
            if (result is true)
            {
                _versionStringExtended = false;
                OnPropertyChanged(nameof(VersionString));
            }
        }
    }

    internal static async Task<bool?> GetIsQuasaBexEmployeeAccount(IAuth _auth, int millisecondsTimeout = 3000)
    {
        try
        {
            var getUserAsyncOutOfTime = _auth.GetUserAsync();
            await Task.WhenAny(getUserAsyncOutOfTime, Task.Delay(millisecondsTimeout));

            if (getUserAsyncOutOfTime.IsCompleted && getUserAsyncOutOfTime.Result is not null)
            {
                var employeeSubsc = getUserAsyncOutOfTime.Result.PurchasedSubscriptions.Where(v => v.Name.ToLower().Contains("employee"));
                bool result = employeeSubsc.Count() > 0;
                return result;
            }
        }
        catch { }
        return null;
    }

    private async Task<bool?> GetIsQuasaBexEmployeeAccount(int millisecondsTimeout = 3000)
    {
        return await GetIsQuasaBexEmployeeAccount(_auth, millisecondsTimeout);
    }

    public string VersionString
    {
        get
        {
            string MaybePlus()
            {
#if DEBUG
                return "";
#endif
                var b = _preferences?.Get("language_dev_default_display", false);
                if (!b.GetValueOrDefault())
                {
                    return "";
                }
                return "+";
            }
            if (Microsoft.Maui.ApplicationModel.AppInfo.Current is null)
                return "???";
            if (_versionStringExtended)
                return $"{AppInfo.VersionString} ({AppInfo.BuildString}){MaybePlus()}";
            return AppInfo.VersionString;
        }
    }

    protected override string ScreenName => "about";

    // platform-windows specific
    private async Task CheckUwpAppUpdatedVersion()
    {
        // Check for updated version only on Windows
        if (DeviceInfo.Current.Platform.Equals(DevicePlatform.WinUI))
        {
            string currentVersion = VersionTracking.CurrentVersion;
            UpdateCheckResponse checkVersionResponse = await _api.CheckUwpAppUpdate(currentVersion);
            if (checkVersionResponse.StatusCode.Equals(HttpStatusCode.OK))
            {
                var yes = _i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download");
                var no = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
                var result = await _dialog.DisplayAlertAsync(null, _i18n.GetString2(LanguageKeys.version_update_message, "An update is available. Please click below to download it."), no, yes);
                if (!result)
                {
                    await Browser.OpenAsync(new Uri(checkVersionResponse.DownloadUrl));
                }
            }
            else if (checkVersionResponse.StatusCode.Equals(HttpStatusCode.NoContent))
            {
                await _dialog.DisplayAlertAsync(string.Empty, _i18n.GetString2(LanguageKeys.version_no_update_message, "No update was found. Your software is up-to-date."), _i18n.GetString2(LanguageKeys.ok_button, "OK"));
            }
        }
    }

    public void OnNavigatedFrom(Dictionary<string, object> parameters)
    {
    }

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue<bool>("CheckForUpdateAfterNavigatedTo", out bool checkForUpdateAfterNavigatedTo)
            && checkForUpdateAfterNavigatedTo)
        {
            CheckUwpAppUpdatedVersion().FireAndForgetSafeAsync();
        }
    }

    private async Task OnGoBackCommand()
    {
        try
        {
            await _navigationService.NavigateAsync("..");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }

    }

    private async Task OnLicensePageCommand()
    {
        try
        {
            await _navigationService.NavigateAsync("LicensePage");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }

    public IAsyncRelayCommand CheckUwpAppUpdateCommand => new AsyncRelayCommand(CheckUwpAppUpdatedVersion);

    public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

    public IAsyncRelayCommand LicensePageCommand => new AsyncRelayCommand(OnLicensePageCommand);

    public void TriggerAboutPageViewEvent()
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "settings_about" } });
    }
}
