using quasaBex.SewingAssistant.Services;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;


namespace Cyvarix.Crafting.ViewModels
{


    public partial class RegisterAccountPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialog;
        private readonly IApi _api;
        private readonly II18n _i18n;
        private readonly IBrowser _browser;
        private readonly IRemoteConfig _remoteConfig;
        private readonly INavigationService _navigation;
        private readonly Microsoft.Maui.Storage.IPreferences _preferences;
        private readonly IPopupService _popupService;
        private readonly Microsoft.Maui.Storage.ISecureStorage _secureStorage;
        private readonly DataStorageService _dataStorageService;
        private readonly quasaBex.App.Shared.Services.IWalkthroughPreference _walkthroughPreference;
        private bool _isBusy;

        public ObservableCollection<PasswordConstraint> ConstraintList { get; set; }

        public RegisterAccountPageViewModel(
            IPageDialogService pageDialog,
            IAnalytics analytics,
            IBrowser browser,
            IPopupService popupService,
            IRemoteConfig remoteConfig,
            IApi api,
            II18n i18n,
    INavigationService navigation,
    Microsoft.Maui.Storage.IPreferences preferences,
    Microsoft.Maui.Storage.ISecureStorage secureStorage,
    DataStorageService dataStorageService,
    quasaBex.App.Shared.Services.IWalkthroughPreference walkthroughPreference

           ) : base(analytics, navigation)
        {
            _pageDialog = pageDialog;
            _remoteConfig = remoteConfig;
            _browser = browser;
            _i18n = i18n;
            _api = api;
            _navigation = navigation;
            _preferences = preferences;
            _popupService = popupService;
            _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;
            _walkthroughPreference = walkthroughPreference;
            ConstraintList = new ObservableCollection<PasswordConstraint>
            {
             new PasswordConstraint(_i18n.GetString("register_password_length_requirement")),
             new PasswordConstraint(_i18n.GetString("register_password_uppercase_requirement")),
            new PasswordConstraint(_i18n.GetString("register_password_lowercase_requirement")),
             new PasswordConstraint(_i18n.GetString("register_password_number_requirement")),
             new PasswordConstraint(_i18n.GetString("register_password_symbol_requirement")),


            };
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string FirstNameError
        {
            get => _firstNameError;
            private set => SetProperty(ref _firstNameError, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public string LastNameError
        {
            get => _lastNameError;
            private set => SetProperty(ref _lastNameError, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string EmailError
        {
            get => _emailError;
            private set => SetProperty(ref _emailError, value);
        }
        [ObservableProperty]
        public bool isCreateAccountDisabled = true;

        public string Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        public string CountryError
        {
            get => _countryError;
            private set => SetProperty(ref _countryError, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string PasswordError
        {
            get => _passwordError;
            private set => SetProperty(ref _passwordError, value);
        }
        public string PasswordRequireError
        {
            get => _passwordRequireError;
            private set => SetProperty(ref _passwordRequireError, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public string ConfirmPasswordError
        {
            get => _confirmPasswordError;
            private set => SetProperty(ref _confirmPasswordError, value);
        }

        public string ConfirmTermsError
        {
            get => _confirmTermsError;
            private set => SetProperty(ref _confirmTermsError, value);
        }

        public bool IsConfirmed
        {
            get => _isConfirmed;
            set => SetProperty(ref _isConfirmed, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        public bool IsPasswordError
        {
            get => _isPasswordError;
            set => SetProperty(ref _isPasswordError, value);
        }

        public IAsyncRelayCommand SignUpCommand => new AsyncRelayCommand(OnSignUp);

        public IAsyncRelayCommand LoginCommand => new AsyncRelayCommand(OnLoginCommand);

        public ICommand ToggleTermsAndConditions => new Command(OnToggleTermsAndConditions);

        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        public ICommand TextChangedCommand => new Command<object>(OnTextChanged);

        private void OnTextChanged(object obj)
        {
            ValidateOnTextChanged();
        }

        private void OnToggleTermsAndConditions()
        {
            IsConfirmed = !IsConfirmed;
            ValidateOnTextChanged();
        }

        protected override string ScreenName => "register";

        private async Task OnSignUp()
        {
            if (IsCreateAccountDisabled) return;
            IsCreateAccountDisabled = true;
            IsBusy = true;
            try
            {
                if (!await SignUpAsync()) return;
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    _dataStorageService.SetData("FirstName", FirstName);
                }
                else
                {
                    await _secureStorage.SetAsync("FirstName", FirstName);
                }
                _walkthroughPreference.AppTourCoachMarkEnabled = true;
                UnsetWindowsTitlebarColor();
                await _navigation.NavigateAsync("/SewnetHomePage");

            }
            catch (ApiErrorsException ex)
            {

                try
                {
                    var parameters = new CustomPopup(
                                      title: _i18n.GetString2(LanguageKeys.IAM_signup_error_title, "Sign Up Error"),
                                     description: String.Join(Environment.NewLine, ex.Errors.Select(e => _i18n.GetString(e))),
                                      postiveBtn: _i18n.GetString("ok_button"));

                    await _navigation.PushModalAsync(parameters);
                }
                catch
                {
                    var parameters = new CustomPopup(
                        title: _i18n.GetString2(LanguageKeys.IAM_signup_error_title, "Sign Up Error"),
                        description: _i18n.GetString2(LanguageKeys.IAM_unable_to_signup_now_v2, "An error occurred when trying to sign up"),
                        postiveBtn: _i18n.GetString("ok_button"));

                    await _navigation.PushModalAsync(parameters);
                }
            }

            finally
            {
                IsCreateAccountDisabled = false;
                IsBusy = false;
                

            }
            

        }

        void UnsetWindowsTitlebarColor()
        {
#if WINDOWS
               

         
            
            var mauiWindow = Application.Current.Windows[0];

            var nativeWindow = mauiWindow.Handler.PlatformView as Microsoft.UI.Xaml.Window;
            

            var windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(nativeWindow);
            var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(windowHandle);
            var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);
            var titleBar = appWindow.TitleBar;
#pragma warning disable CA1416
            titleBar.ForegroundColor = null;
            titleBar.ButtonForegroundColor = null;
            titleBar.ButtonHoverBackgroundColor = null;
            titleBar.ButtonHoverForegroundColor = null;
            titleBar.ButtonPressedBackgroundColor = null;
            titleBar.ButtonPressedForegroundColor = null;

#pragma warning restore CA1416
#endif
            


        }
        private async Task OnGoBackCommand()
        {
            try
            {
                await _navigation.NavigateAsync("..");

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
        }


        private bool Validate()
        {


            var valid = true;
            FirstNameError = LastNameError = EmailError = PasswordError = PasswordRequireError = ConfirmPasswordError = ConfirmTermsError = null;

            FirstName = FirstName?.Trim();
            if (string.IsNullOrEmpty(FirstName))
            {
                FirstNameError = _i18n.GetString("register_account_first_name_required");
                valid = false;
            }

            LastName = LastName?.Trim();
            if (string.IsNullOrEmpty(LastName))
            {
                LastNameError = _i18n.GetString("register_account_last_name_required");
                valid = false;
            }

            Email = Email?.Trim();
            if (string.IsNullOrEmpty(Email))
            {
                EmailError = _i18n.GetString("register_account_email_required");
                valid = false;
            }
            else if (!EmailValidator.IsMatch(Email))
            {
                EmailError = _i18n.GetString("register_account_invalid_email");
                valid = false;
            }
            else
            {
                try
                {
                    var unused = new System.Net.Mail.MailAddress(Email);
                }
                catch (Exception)
                {
                    EmailError = _i18n.GetString("register_account_invalid_email");
                    valid = false;
                }
            }

           
            if (string.IsNullOrEmpty(Password))
            {
                PasswordRequireError = _i18n.GetString("register_account_password_required") ?? "";
                PasswordError = _i18n.GetString("register_password_requirements_new") ?? "";
                valid = false;
            }
            else
            {
                if (!validatePassword(Password))
                {

                    PasswordRequireError = _i18n.GetString("password_constraints_error");
                    PasswordError = _i18n.GetString("register_password_requirements_new");
                    valid = false;

                }
                else if (Password != ConfirmPassword)
                {
                    PasswordRequireError = "";
                    ConfirmPasswordError = _i18n.GetString("register_account_password_must_match");
                    valid = false;
                }
            }

            if (!IsConfirmed)
            {
                ConfirmTermsError = _i18n.GetString("register_account_confirm_terms");
                valid = false;
            }
            if (valid)
            {
                IsCreateAccountDisabled = false;
            }
            else
            {
                IsCreateAccountDisabled = true; ;
            }

            return valid;
        }

        public bool ValidateOnTextChanged()
        {
            EmailError = ConfirmPasswordError = null;
            IsPasswordError = false;
            var valid = true;

            if (string.IsNullOrWhiteSpace(FirstName))
            {
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(LastName))
            {
                valid = false;
            }

            Email = Email?.Trim();
            if (string.IsNullOrEmpty(Email))
            {
                valid = false;
            }
            else if (!EmailValidator.IsMatch(Email))
            {
                valid = false;
                EmailError = _i18n.GetString("register_account_invalid_email");
            }
            else
            {
                try
                {
                    var unused = new System.Net.Mail.MailAddress(Email);
                }
                catch (Exception)
                {
                    valid = false;
                }
            }


            if (string.IsNullOrEmpty(Password))
            {
                valid = false;
                validatePassword("");
            }
            else
            {
                if (!validatePassword(Password))
                {
                    valid = false;
                    IsPasswordError = true;
                }
                else if (Password != ConfirmPassword)
                {
                    valid = false;
                    if (!string.IsNullOrEmpty(ConfirmPassword))
                    {
                        ConfirmPasswordError = _i18n.GetString("register_account_password_must_match");
                    }
                }
            }

           
            if (!IsConfirmed)
            {
                valid = false;
            }
            if (valid)
            {
                IsCreateAccountDisabled = false;
            }
            else
            {
                IsCreateAccountDisabled = true;
            }
            return valid;
        }

        public void ValidateEmail()
        {

            Email = Email?.Trim();
            if (string.IsNullOrEmpty(Email))
            {
                EmailError = _i18n.GetString("register_account_email_required");
                return;

            }
            else if (!EmailValidator.IsMatch(Email))
            {
                EmailError = _i18n.GetString("register_account_invalid_email");
                return;

            }
            else
            {
                try
                {
                    var unused = new System.Net.Mail.MailAddress(Email);
                    EmailError = "";
                }
                catch (Exception)
                {
                    EmailError = _i18n.GetString("register_account_invalid_email");
                    return;
                }
            }


            return;

        }

        public void ValidateConfirmPassword()
        {


            if (Password != ConfirmPassword)
            {
                PasswordRequireError = "";
                ConfirmPasswordError = _i18n.GetString("register_account_password_must_match");
                return;

            }
            ConfirmPasswordError = "";

           

        }
        
        private async Task OnLoginCommand()
        {
            await _navigation.NavigateAsync("/LoginPage");

        }



        private async Task<bool> SignUpAsync()
        {
            if (!Validate())
            {

                return false;
            }
            await _api.RegisterAsync(FirstName, LastName, Email, Password, ConfirmPassword);
            _preferences.Set("UserId", Email);
            _preferences.Set("Units", "mm");
            _preferences.Set("CraftingDefaultDefined", false);
            Analytics.TrackEvent("sign_up");
            return true;

        }

        public async Task OnShowTerms(string obj = null)
        {


            var terms = _i18n.GetString("terms");
            var privacyPolicy = _i18n.GetString("about_privacy_policy");

            if (await ShowLegalAsync(obj ?? ""))
            {
                return;
            }

            var pickerSource = new[] { terms, privacyPolicy }.Select(x => new PickerItem { Text = x }).ToArray();
            var picker = Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>();

            var parameters = new Dictionary<string, object>()
            {
                { "Items", pickerSource  },
            };

            var result = await PickerDialogViewModel.GenerateVM()
                .GeneratePopup(parameters);
            if (result != null)
            {
                if (result.TryGetValue("Selected", out PickerItem item))
                {
                    if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                    {
                        await Task.Delay(500);
                    }
                    await ShowLegalAsync(item.Text == privacyPolicy ? "privacy_policy" : "terms_and_conditions");
                }
            }
        }

        public bool validatePassword(string password)
        {
            var length = new Regex("^.{8,}$");
            var lowercase = new Regex("[a-z]");
            var upercase = new Regex("[A-Z]");
            var digit = new Regex("[0-9]");
            var symbol = new Regex("[^a-zA-Z0-9\\s]");
            int met = 0;
            if (length.IsMatch(password))
            {
                ConstraintList[0].IsConstraintMet = true;
                met++;
            }
            else
            {
                ConstraintList[0].IsConstraintMet = false;

            }
            if (lowercase.IsMatch(password))
            {
                ConstraintList[2].IsConstraintMet = true;
                met++;

            }
            else
            {
                ConstraintList[2].IsConstraintMet = false;
            }
            if (upercase.IsMatch(password))
            {
                ConstraintList[1].IsConstraintMet = true;
                met++;
            }
            else
            {
                ConstraintList[1].IsConstraintMet = false;

            }
            if (digit.IsMatch(password))
            {
                ConstraintList[3].IsConstraintMet = true;
                met++;

            }
            else
            {
                ConstraintList[3].IsConstraintMet = false;
            }

            if (symbol.IsMatch(password))
            {
                ConstraintList[4].IsConstraintMet = true;
                met++;
            }
            else
            {
                ConstraintList[4].IsConstraintMet = false;
            }


            if (met == 5)
            {
                return true;

            }
            else
            {
                return false;
            }




        }


        private async Task<bool> ShowLegalAsync(string type)
        {
            if (type?.Equals("privacy_policy") == false && type?.Equals("terms_and_conditions") == false)
            {
                return false;
            }
#if WINDOWS
            var options = new BrowserLaunchOptions { LaunchMode = BrowserLaunchMode.SystemPreferred };
#else
            var options = new BrowserLaunchOptions { LaunchMode = BrowserLaunchMode.SystemPreferred
            };
#endif
            var uri = _remoteConfig.GetString(type);
            await _browser.OpenAsync(uri, options);


            return true;
        }

        private static readonly Regex EmailValidator = new Regex(@"^[\w\.-]+@[a-zA-Z\d\.-]+\.[a-zA-Z]{2,}$", RegexOptions.Compiled);

        private string _firstName;
        private string _firstNameError;
        private string _lastName;
        private string _lastNameError;
        private string _email;
        private string _emailError;
        private string _country;
        private string _countryError;
        private string _password;
        private string _passwordError;
        private string _confirmPassword;
        private string _passwordRequireError;
        private string _confirmPasswordError;
        private string _confirmTermsError;
        private bool _isConfirmed;
        private bool _isPasswordError;


    }
}
