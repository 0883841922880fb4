/*
 * Runs the app's startup routing from the loading page. Receiving navigation parameters triggers
 * the command. The command initializes the API and, on WinUI, may offer an update download. It
 * then looks for a saved session token and routes to onboarding, the login intro, the home page,
 * or a reopened autosaved canvas project. The token is read from secure storage on most platforms
 * and from DataStorageService on iOS and Mac Catalyst. Any exception along the way ends at
 * LoginPage, with the exception passed as a navigation parameter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Cyvarix.Crafting.ViewModels;

public partial class LoadingPageViewModel : ObservableObject, INavigationParameterReceiver
{
    public static string ShowIntro = "ShowIntro";

    private readonly INavigationService _navigation;
    private readonly IApi _api;
    private readonly IOfflineService _offlineService;
    private readonly IPreferences _preferences;
    private readonly ISecureStorage _secureStorage;
    private readonly DataStorageService _dataStorageService;
    private readonly IPageDialogService _pageDialogService;
    private readonly II18n _i18n;
    private readonly ILibSodium _libSodium;
    private readonly IMsnCryptKeys _msnCryptKeys;
    private readonly IRecentFilesService _recentFiles;
    private readonly ICraftingFontProvider _craftingFontProvider;
    /// <summary>
    /// Built once in the constructor from the sodium and key services, and handed to the canvas
    /// when an autosave file is reopened.
    /// </summary>
    private CraftingEncryptionHelper EncryptionHelper { get; set; }
    private readonly ISettingsService _settingsService;

    public LoadingPageViewModel(
        INavigationService navigation,
        IPreferences preferences,
        ISecureStorage secureStorage,
        IApi api,
        DataStorageService dataStorageService,
        IOfflineService offlineService,
        IPageDialogService pageDialogService,
        II18n i18n,
        ILibSodium libSodium,
        IMsnCryptKeys msnCryptKeys,
        IRecentFilesService recentFiles,
        ICraftingFontProvider craftingFontProvider,
        ISettingsService settingsService)
    {
        _navigation = navigation;
        _preferences = preferences;
        _secureStorage = secureStorage;
        _api = api;
        _dataStorageService = dataStorageService;
        _offlineService = offlineService;
        _pageDialogService = pageDialogService;
        _i18n = i18n;
        _libSodium = libSodium;
        _msnCryptKeys = msnCryptKeys;
        _recentFiles = recentFiles;
        _craftingFontProvider = craftingFontProvider;
        EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
        _settingsService = settingsService;

        OnNavigatedToCommand = new AsyncRelayCommand(async () => { await OnNavigatedTo(); });
    }

    public AsyncRelayCommand OnNavigatedToCommand { get; }

    private async Task OnNavigatedTo()
    {
        try
        {
            // The API is initialized first because the update check and the login verification
            // below both call it; a one-second pause follows.
            await _api.InitializeAsync();
            await Task.Delay(1000);

            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                // These locals come from the app's service container. The local _pageDialogService
                // hides the injected field within this block, while the alert strings still come
                // from the injected _i18n.
                var i18n = (Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<II18n>());
                var _pageDialogService = (Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>());
                if (i18n != null)
                {
                    string currentVersion = VersionTracking.CurrentVersion;
                    UpdateCheckResponse checkVersionResponse = await _api.CheckUwpAppUpdate(currentVersion);
                    // Only an OK status counts as an available update; any other status skips the
                    // prompt.
                    if (checkVersionResponse.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        var download = _i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download");
                        var cancel = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
                        var answer = await _pageDialogService.DisplayAlertAsync(null,
                            _i18n.GetString2(LanguageKeys.version_update_message, "An update is available. Please click below to download it."),
                            cancel,
                            download);
                        // The download label is the last argument, and the browser opens only on a
                        // false answer; the two belong together, so reordering the arguments
                        // changes which tap opens the download.
                        if (!answer)
                        {
                            await Browser.OpenAsync(checkVersionResponse.DownloadUrl, BrowserLaunchMode.SystemPreferred);
                        }
                    }
                }
            }

            Console.WriteLine("Checking if logged in... ");

            // The two branches differ only in where the token is read from; the routing after that
            // is the same.
            if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) &&
                !DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                var savedSessionToken = await _secureStorage.GetAsync("SessionToken");
                if (!string.IsNullOrEmpty(savedSessionToken))
                {
                    await HandleOnNavigatedTo();
                }
                else
                {
                    Console.WriteLine("No saved session token");
                    // Without a token, users who have already seen onboarding go to
                    // LoginIntroPage, and first-time users go to the onboarding page.
                    if (_settingsService.IsOnboardingVisited)
                    {
                        await _navigation.NavigateAsync("LoginIntroPage");
                    }
                    else
                    {
                        await _navigation.NavigateAsync("/SewnetOnboardingPage");
                    }
                }
            }
            else
            {
                var savedSessionToken = _dataStorageService.GetData("SessionToken");

                if (!string.IsNullOrEmpty(savedSessionToken))
                {
                    await HandleOnNavigatedTo();
                }
                else
                {
                    Console.WriteLine("No saved session token");
                    if (_settingsService.IsOnboardingVisited)
                    {
                        await _navigation.NavigateAsync("LoginIntroPage");
                    }
                    else
                    {
                        await _navigation.NavigateAsync("/SewnetOnboardingPage");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
            // The failure is passed under the "exception" key in the navigation parameters.
            var parameters = new Dictionary<string, object>() { { "exception", ex } };
            await _navigation.NavigateAsync("/LoginPage", parameters);
        }
    }

    private async Task HandleOnNavigatedTo()
    {
        try
        {
            // The flag is reset before verification so that any offline warning reflects this
            // check.
            _offlineService.ResetOfflineWarningFlag();
            // A false result sends the user to /LoginIntroPage. A true result shows any offline
            // warning, then checks the token's age, then picks the destination.
            var isValid = await _api.VerifyLogin();
            if (isValid)
            {
                if (_offlineService.OfflineWarningNeedsDisplaying(out var msg))
                {
                    await DisplayOfflineWarning(msg);
                }

                await _api.CheckIfSessionTokenIsOld();
                // NavigateToCraftingCanvasPage returns true when it reopened an autosave, and in
                // that case the home page is skipped.
                var goHome = !await NavigateToCraftingCanvasPage();
                if (goHome)
                {
                    await _navigation.NavigateAsync("/SewnetHomePage");
                }
            }
            else
            {
                await _navigation.NavigateAsync("/LoginIntroPage");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in HandleOnNavigatedTo " + ex.Message);
            var parameters = new Dictionary<string, object>() { { "exception", ex } };
            await _navigation.NavigateAsync("/LoginPage", parameters);
        }
    }

    private async Task DisplayOfflineWarning(string msg)
    {
        try
        {
            // The alert waits 750 ms and runs on the main thread; any exception is discarded, so a
            // failed alert does not stop the routing that follows.
            await Task.Delay(750);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _pageDialogService.DisplayAlertAsync("", msg, _i18n.GetString2(LanguageKeys.ok_button, "OK"));
            });
        }
        catch
        {
            // ignored
        }
    }

    private async Task<bool> NavigateToCraftingCanvasPage()
    {
        // The project id comes from preferences and defaults to null; when that id has no
        // autosave, the method returns false and the caller goes home.
        var currentProjectId = _preferences.Get<string>("CraftingProjectID", null, null);
        if (!_recentFiles.HasAutoSaveFile(currentProjectId))
        {
            return false;
        }

        var filePath = _recentFiles.GetAutoSaveFilePath(currentProjectId);
        var fileInfo = _recentFiles.GetAutoSaveFileInfo(currentProjectId);
        // The canvas route receives the autosave path, the file's name and folder, and the
        // encryption helper.
        await _recentFiles.OpenInCanvas(_navigation, "/CraftingMachineHomePage/CraftingMachineCanvasPage", filePath,
            fileInfo.Name, fileInfo.FolderPath,EncryptionHelper);
        return true;
    }

    /// <summary>
    /// The parameters are ignored. Execute starts the async command without awaiting it, so this
    /// Task completes before the routing finishes.
    /// </summary>
    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        OnNavigatedToCommand.Execute(null);
    }
}
