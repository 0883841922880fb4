/*
 * Backs the settings page. Each command navigates to one named route, and OnNavigatedTo decides
 * whether the introduction entry is visible. That visibility comes from a stored preference only
 * on Android and iOS; other platforms always hide it. IntroSettingsLabel and IsIntroductionVisible
 * raise change notifications only when their value actually changes, so setting the same value
 * again does not refresh bindings.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Cyvarix.Crafting.Services;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;


namespace Cyvarix.Crafting.ViewModels
{
    public class SettingsPageViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly INavigationService _navigationService;
        private readonly II18n _i18n;
        private readonly IPageDialogService _dialog;

        public SettingsPageViewModel(
            IAnalytics analytics,
            INavigationService navigationService,
            IPageDialogService dialog,
            II18n i18n) : base(analytics, navigationService)
        {
            _navigationService = navigationService;
            _i18n = i18n;
            _dialog = dialog;

            string userLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        private string _introSettingsLabel;

        public string IntroSettingsLabel
        {
            get => _introSettingsLabel;
            set
            {
                if (_introSettingsLabel != value)
                {
                    _introSettingsLabel = value;
                    OnPropertyChanged(nameof(IntroSettingsLabel));
                }
            }
        }

        private bool _isIntroductionVisible;
        public bool IsIntroductionVisible
        {
            get => _isIntroductionVisible;
            set
            {
                if (_isIntroductionVisible != value)
                {
                    _isIntroductionVisible = value;
                    OnPropertyChanged(nameof(IsIntroductionVisible));
                }
            }
        }

        /// <summary>
        /// These are expression-bodied properties, so every read builds a new AsyncRelayCommand.
        /// Two reads of the same property never return the same command object or share its running
        /// state.
        /// </summary>
        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
        public IAsyncRelayCommand UserSettingsCommand => new AsyncRelayCommand(OnUserSettings);
        public IAsyncRelayCommand AppSettingsCommand => new AsyncRelayCommand(OnAppSettings);
        /// <summary>
        /// AppIntroCommand and AppWalkthroughCommand both navigate to the same "WalkthroughSetting"
        /// route.
        /// </summary>
        public IAsyncRelayCommand AppIntroCommand => new AsyncRelayCommand(OnAppIntroCommand);
        public IAsyncRelayCommand AboutCommand => new AsyncRelayCommand(OnAbout);
        public IAsyncRelayCommand AppWalkthroughCommand => new AsyncRelayCommand(onAppWalkthroughCommand);
        public IAsyncRelayCommand LanguageChangeCommand => new AsyncRelayCommand(OnLanguagePreference);

        private async Task OnGoBackCommand()
        {
            try
            {
                // Back navigation is the only handler wrapped in try/catch. A failure here is
                // written to the console instead of escaping the command, while the other handlers
                // have no such guard.
                await _navigationService.NavigateAsync("..");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
            }   
        }

        private async Task OnUserSettings()
        {
            await _navigationService.NavigateAsync("UserSettingsPage");
        }

        private async Task OnAppSettings()
        {
            await _navigationService.NavigateAsync("AppSettingsPage");
        }

        private async Task OnAppIntroCommand()
        {
            await _navigationService.NavigateAsync("WalkthroughSetting");
        }

        private async Task OnAbout()
        {
            // The parameter dictionary carries a single entry, shouldNavigateBack, set to true.
            await _navigationService.NavigateAsync("AboutPage", new Dictionary<string, object> { { "shouldNavigateBack", true } });
        }

        private async Task OnLanguagePreference()
        {
            await _navigationService.NavigateAsync("LanguagePreferencePage");
        }

        private async Task onAppWalkthroughCommand()
        {
            await _navigationService.NavigateAsync("WalkthroughSetting");
        }

        /// <summary>
        /// The parameters are ignored. The method contains no await, so it sets the property and
        /// completes synchronously.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Preferences.Get returns the default false when the key has never been stored, so
                // the introduction stays hidden until true is saved under "IsIntroductionVisible".
                IsIntroductionVisible = Preferences.Get("IsIntroductionVisible", false);
            }
            else
            {
                // On every platform other than Android and iOS the stored preference is never
                // read.
                IsIntroductionVisible = false;
            }
        }
    }
}
