using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Authentication;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;
using quasaBex.App.Shared.Views.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using static Microsoft.Maui.Devices.DeviceInfo;
using Microsoft.Maui.Platform;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class LoginPageViewModel : ViewModelBase, INavigationParameterReceiver
    {
        readonly IApi _api;
        readonly IAuth _auth;
        readonly IPageDialogService _dialog;
        readonly II18n _i18n;
        readonly INavigationService _navigation;
        readonly IPreferences _preferences;
        readonly ISecureStorage _secureStorage;
        readonly DataStorageService _dataStorageService;
        private readonly ApiConfig _config;

        private readonly ISettingsService _settingsService;
        private readonly IWalkthroughPreference _walkthroughPreference;

        bool _isBusy;
        [ObservableProperty]
        private string _errorEmail;
        [ObservableProperty]
        private string _errorPassword;
        string errorLabel = "";
        string _email;
        string _password;
        [ObservableProperty]
        public bool isSigninDisabled = true;

        public LoginPageViewModel(IAnalytics analytics,
                                  INavigationService navigation,
                                  IPageDialogService dialog,
                                  II18n i18n,
                                  IApi api,
                                  IAuth auth,
                                  ISecureStorage secureStorage,
                                  IPreferences preferences,
                                  DataStorageService dataStorageService,
                                  ApiConfig config,
                                  ISettingsService settingsService,
                                  IWalkthroughPreference walkthroughPreference) : base(analytics)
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
            get => errorLabel;
            set => SetProperty(ref errorLabel, value);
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

        public string UserId
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        public ICommand EmailCompleted => new Command(OnEmailCompleted);
        public AsyncRelayCommand Login => new AsyncRelayCommand(OnLoginAsync);
        public AsyncRelayCommand RegisterAccount => new AsyncRelayCommand(OnRegisterAccountAsync);

        public ICommand ForgetPasswordCommand => new Command(async () => await Browser.OpenAsync(_config.RESET_PASSWORD_URL));
        public ICommand TextChangedCommand => new Command(OnTextChanged);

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

        private void OnEmailCompleted()
        {
            Email = Email?.Trim();
        }

        async Task OnLoginAsync()
        {
            if (IsSigninDisabled)
            {
                return;
            }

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

            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
                return;

            IsSigninDisabled = true;
            IsBusy = true;

            try
            {
                OnEmailCompleted();
                var loginSuccess = await _api.Login(Email, Password);
                if (!loginSuccess)
                {
                    IsSigninDisabled = false;
                    IsBusy = false;
                    var popup = new CustomPopup(_i18n.GetString2(LanguageKeys.login_error_title),
                                                _i18n.GetString2(LanguageKeys.error_login_email_missing),
                                                _i18n.GetString2(LanguageKeys.ok_button));
                    await _navigation.PushModalAsync(popup);
                    Password = null;
                    TriggerLoginFailEvent();
                    return;
                }

                _preferences.Set(LoadingPageViewModel.ShowIntro, false);
                _preferences.Set(nameof(UserId), Email);

                var user = await _auth.GetUserAsync(forceRefresh: true);
                if (user is null)
                {
                    user = await _api.GetUserAsync();
                }

                UpdateIsQAToggleVisibleFlagAfterDelay();

                Analytics.TrackEvent("login");

                if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) &&
                    !DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    await _secureStorage.SetAsync("Email", Email);
                    await _secureStorage.SetAsync("FirstName", user?.FirstName ?? " ");
                }
                else
                {
                    _dataStorageService.SetData("Email", Email);
                    _dataStorageService.SetData("FirstName", user?.FirstName ?? string.Empty);

                }
                Password = "";
                Email = "";

                // Check if user opened Talrivel for the first time:
                if (_preferences.Get(SewnetHomePageViewModel.LoggedIn, false) == false)
                {
                    _walkthroughPreference.AppTourCoachMarkEnabled = true;
                }

                UnsetWindowsTitlebarColor();
                await _navigation.NavigateAsync($"/{nameof(Cyvarix.Crafting.Views.SewnetHomePage)}");
            }
            catch (Exception ex)
            {
                IsSigninDisabled = false;
                IsBusy = false;
                var popup = new CustomPopup(_i18n.GetString2(LanguageKeys.login_error_title),
                                            _i18n.GetString("failed_to_communicate_with_server"),
                                            _i18n.GetString2(LanguageKeys.ok_button));
                await _navigation.PushModalAsync(popup);
                return;
            }
        }

        private void UnsetWindowsTitlebarColor()
        {
#if WINDOWS
     IntPtr windowHandle = WindowNative.GetWindowHandle(Microsoft.Maui.Controls.Application.Current.Windows[0].Handler.PlatformView as Microsoft.UI.Xaml.Window);
            AppWindow appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(windowHandle));
            appWindow.TitleBar.ForegroundColor = null;
            appWindow.TitleBar.ButtonForegroundColor = null;
            appWindow.TitleBar.ButtonHoverBackgroundColor = null;
            appWindow.TitleBar.ButtonHoverForegroundColor = null;
            appWindow.TitleBar.ButtonPressedBackgroundColor = null;
            appWindow.TitleBar.ButtonPressedForegroundColor = null;
#endif
        }

        async Task OnRegisterAccountAsync()
        {
            await _navigation.NavigateAsync("/RegisterAccountPage");
        }

        void UpdateIsQAToggleVisibleFlagAfterDelay()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(5000);
                }
                catch { }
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
}
