/*
 * Drives the sign-in screen. It holds the email and password the view binds to, keeps sign-in
 * disabled until both are non-empty, and runs the login command. A successful login saves the
 * user's email in preferences and platform storage, loads the user profile, and navigates to the
 * home page. A rejected login or a thrown exception shows a localized popup and turns sign-in back
 * on. Other commands open the reset-password page in a browser or go to registration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Services;

namespace EmbroideryApp.ViewModels;

public partial class LoginPageViewModel
    : ViewModelBase, INavigationParameterReceiver
{
    private readonly IApi _api;
    private readonly IAuth _auth;
    private readonly IPageDialogService _dialog;
    private readonly II18n _i18n;
    private readonly INavigationService _navigation;
    private readonly IPreferences _preferences;
    private readonly ISecureStorage _secureStorage;
    private readonly DataStorageService _dataStorageService;
    private readonly ApiConfig _config;
    private readonly ISettingsService _settingsService;
    private readonly IWalkthroughPreference _walkthroughPreference;

    private bool _isBusy;

    [ObservableProperty]
    private string _errorEmail;

    [ObservableProperty]
    private string _errorPassword;
    private string _email;
    private string _password;

    /// <summary>
    /// Starts as true, so sign-in stays off until OnTextChanged sees text in both fields.
    /// </summary>
    [ObservableProperty]
    public bool isSigninDisabled = true;

    private string errorLabel = "";

    public LoginPageViewModel(IAnalytics analytics, INavigationService navigation, IPageDialogService dialog, II18n i18n,
    IApi api, IAuth auth, ISecureStorage secureStorage, IPreferences preferences, DataStorageService dataStorageService,
    ApiConfig config, ISettingsService settingsService, IWalkthroughPreference walkthroughPreference) : base(analytics)
    {
        _navigation = navigation;
        _dialog = dialog;
        _i18n = i18n;
        _api = api;
        _auth = auth;
        _secureStorage = secureStorage;
        _preferences = preferences;
        _dataStorageService = dataStorageService;
        _settingsService = settingsService;
        _config = config;
        _walkthroughPreference = walkthroughPreference;
    }

    public string ErrorLabel
    {
        get
        {
            return errorLabel;
        }
        set
        {
            SetProperty(ref errorLabel, value);
        }
    }


    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    /// <summary>
    /// Reads and writes the preference store directly, so the value lasts between sessions;
    /// OnPropertyChanged is raised by hand because no backing field goes through SetProperty.
    /// </summary>
    public bool UseStagingEnvironment
    {
        get => _preferences.Get("UseStagingEnvironment", false);
        set
        {
            _preferences.Set("UseStagingEnvironment", value);
            OnPropertyChanged();
        }
    }

    public bool IsQAToggleVisible => _preferences.GetIsQAToggleVisible();

    /// <summary>
    /// Shares the _email field with Email, so setting either one changes what the other returns.
    /// </summary>
    public string UserId
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public ICommand EmailCompleted
    {
        get
        {
            return new Command(OnEmailCompleted);
        }
    }

    public AsyncRelayCommand Login
    {
        get
        {
            return new AsyncRelayCommand(OnLoginAsync);
        }
    }

    public AsyncRelayCommand RegisterAccount
    {
        get
        {
            return new AsyncRelayCommand(OnRegisterAccountAsync);
        }
    }
    /// <summary>
    /// Opens the configured reset-password address in the system browser instead of navigating
    /// inside the app.
    /// </summary>
    public ICommand ForgetPasswordCommand => new Command(async () =>
    {
        await Browser.OpenAsync(_config.RESET_PASSWORD_URL);
    });

    public ICommand TextChangedCommand
    {
        get
        {
            return new Command(OnTextChanged);
        }
    }

    private void OnTextChanged(object obj)
    {
        if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
        {
            IsSigninDisabled = true;
        }
        else
        {
            IsSigninDisabled = false;
        }
    }

    /// <summary>
    /// Removes surrounding whitespace from the typed email; a null email stays null.
    /// </summary>
    private void OnEmailCompleted()
    {
        Email = Email?.Trim();
    }

    private async Task OnLoginAsync()
    {
        // Ignores taps while sign-in is disabled, which covers both empty fields and a login
        // already in progress.
        if (IsSigninDisabled == true)
            return;

        if (string.IsNullOrEmpty(Email))
        {
            ErrorEmail = _i18n.GetString("register_account_email_required");
        }
        else
        {
            ErrorEmail = "";
        }

        if (string.IsNullOrEmpty(Password))
        {
            ErrorPassword = _i18n.GetString("register_account_password_required");
        }
        else
        {
            ErrorPassword = "";
        }

        // Both error messages are set before this return, so the user sees every missing field at
        // once.
        if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
        {
            return;
        }

        // Disables sign-in and sets IsBusy before the await, so a second tap cannot start a
        // parallel login.
        IsSigninDisabled = true;
        IsBusy = true;

        try
        {
            // Trims the email before it is sent, so stray spaces from autocomplete do not cause a
            // failed login.
            OnEmailCompleted();

            var loginSuccess = await _api.Login(Email, Password);

            // A false result means the server turned down the credentials; this is separate from
            // exceptions, which are handled in the catch block.
            if (!loginSuccess)
            {
                IsSigninDisabled = false;
                IsBusy = false;

                var loginFailedDialog = new CustomPopup(
                    _i18n.GetString2(LanguageKeys.login_error_title),
                    _i18n.GetString2(LanguageKeys.error_login_email_missing),
                    _i18n.GetString2(LanguageKeys.ok_button));

                await _navigation.PushModalAsync(loginFailedDialog);

                // Clears only the password after a rejected login, so the user can retry without
                // typing the email again.
                Password = null;

                TriggerLoginFailEvent();

                return;
            }

            _preferences.Set(LoadingPageViewModel.ShowIntro, false);

            // Saves the email under the key "UserId", the name of the property that shares its
            // field.
            _preferences.Set(nameof(UserId), Email);
            // Asks _auth for the user first, passing true; if that returns null, falls back to
            // fetching the user from the API.
            var currentUser = await _auth.GetUserAsync(true) ?? await _api.GetUserAsync();

            UpdateIsQAToggleVisibleFlagAfterDelay();

            Analytics.TrackEvent("login");

            // On Android and Windows, email and first name go to secure storage with " " as the
            // missing-name fallback. On iOS and Mac Catalyst they go to DataStorageService with an
            // empty string instead.
            if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) && !DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                await _secureStorage.SetAsync("Email", Email);
                await _secureStorage.SetAsync("FirstName", currentUser?.FirstName ?? " ");
            }
            else
            {
                _dataStorageService.SetData("Email", Email);
                _dataStorageService.SetData("FirstName", currentUser?.FirstName ?? string.Empty);
            }

            // Clears both fields after a successful login; the password is emptied even though it
            // has already been sent.
            Password = "";
            Email = "";

            // Enables the app-tour coach marks only when the preference keyed by
            // SewnetHomePageViewModel.LoggedIn is not yet true.
            if (!_preferences.Get(SewnetHomePageViewModel.LoggedIn, false))
            {
                _walkthroughPreference.AppTourCoachMarkEnabled = true;
            }

            await _navigation.NavigateAsync("/SewnetHomePage");
        }
        catch (Exception ex)
        {
            // Any exception in the try block ends up here, including one thrown after a successful
            // login, such as from storage or navigation. The user then sees the
            // server-communication message.
            IsSigninDisabled = false;
            IsBusy = false;

            var loginFailedDialog = new CustomPopup(
                _i18n.GetString2(LanguageKeys.login_error_title),
                _i18n.GetString("failed_to_communicate_with_server"),
                _i18n.GetString2(LanguageKeys.ok_button));

            await _navigation.PushModalAsync(loginFailedDialog);
        }
    }

    private async Task OnRegisterAccountAsync()
    {
        await _navigation.NavigateAsync("/RegisterAccountPage");
    }

    private void UpdateIsQAToggleVisibleFlagAfterDelay()
    {
        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(5000);
            }
            catch
            {
            }
        });
    }

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
    }

    public void TriggerLoginFailEvent()
    {
        Analytics.TrackEvent("login_failed");
    }
}
