/*
 * Builds a three-page onboarding carousel from localized strings and tracks which page is shown.
 * Each title is split so its trailing word or words go into TitlePrimary, and each page image is
 * named from the current theme, the page number and an iOS suffix. Changing Position updates the
 * button label and the visibility of the skip button and the welcome label, and a theme change
 * rewrites the theme prefix in every image name. Next and Skip leave in the same way: on the first
 * visit they set the visited flag, drop this page from the stack and open LoginIntroPage, and
 * otherwise they go back.
 */
using quasaBex.App.Shared.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class SewnetOnboardingViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SewnetOnboardingViewModel(INavigationService navigationService, 
            IAnalytics analytics,  
            ISettingsService settingsService,
            II18n i18N) : base(analytics, navigationService)
        {
            _i18n = i18N;

            var (title1, titlePrimary1) = SplitLastTwoWords(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag1));
            var (title2, titlePrimary2) = SplitLastTwoWords(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag2_v2));
            var (title3, titlePrimary3) = SplitLastWord(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag3));

            var display = DeviceDisplay.MainDisplayInfo;
            var width = PixelsToDp((float)display.Width);
            var height = PixelsToDp((float)display.Height);

            // The handler routes each new theme through CurrentTheme, whose change hook swaps the
            // prefix in the page image names while the app runs.
            Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += (s, e) =>
            {
                CurrentTheme = e.RequestedTheme.ToString().ToLower();
            };

            // This must run before any page is added, so the image names below start with the
            // current theme, and the change hook it triggers meets an empty list instead of
            // passing a null old value to Replace.
            CurrentTheme = Microsoft.Maui.Controls.Application.Current.RequestedTheme.ToString().ToLower();

            string description1, description2;

            // Every idiom other than Phone, such as tablet or desktop, gets the tablet wording for
            // the first two pages.
            if(Microsoft.Maui.Devices.DeviceInfo.Idiom != Microsoft.Maui.Devices.DeviceIdiom.Phone)
            {
               description1 = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag1_v1_tablet);
               description2 = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag2_v3_tablet);
            }
            else
            {
                description1 = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag1_v1);
                description2 = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag2_v3);
            }

            // For example, the Dark theme on iOS gives the image name "dark_ob_1_ios", and Light
            // on Android gives "light_ob_1".
            OnbaordingScreens.Add(new SewnetOnboardingModel()
            {
                Index = 0,
                Title = title1 + (DisplayUtility.ViewportSize.Equals(ViewportSize.Compact) ? "\n" : ""), // In screen with small Viewport height the title is breaking into two lines
                TitlePrimary = titlePrimary1,
                Description = description1,
                Image = CurrentTheme + "_ob_1" + (DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")
            });

            OnbaordingScreens.Add(new SewnetOnboardingModel()
            {
                Index = 1,
                Title = title2,
                TitlePrimary = titlePrimary2,
                Description = description2,
                Image = CurrentTheme + "_ob_2" + (DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")
            });

            OnbaordingScreens.Add(new SewnetOnboardingModel()
            {
                Index = 2,
                Title = title3,
                TitlePrimary = titlePrimary3,
                Description = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag3),
                Image = CurrentTheme + "_ob_3" + (DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")
            });

            ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_get_started);
            _settingsService = settingsService;
            _navigationService = navigationService;
        }

        #region Private members

        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        private readonly II18n _i18n;
        #endregion

        #region Observable properties

        /// <summary>
        /// Divides by the main display's density and truncates, so 1080 pixels at density 2.75
        /// gives 392.7, returned as 392.
        /// </summary>
        public static int PixelsToDp(float pixelValue)
        {
            var display = DeviceDisplay.MainDisplayInfo;
            return (int)(pixelValue / display.Density);
        }

        public ObservableRangeCollection<SewnetOnboardingModel> OnbaordingScreens { get; set; } = new ObservableRangeCollection<SewnetOnboardingModel>();
        [ObservableProperty] bool _welcomeLabelVisibility = true;
        [ObservableProperty] string _buttonText;
        [ObservableProperty] bool _skipButtonVisibility = true;
        [ObservableProperty]
        private int _position;

        /// <summary>
        /// The defaults for a middle page are restored first and then overridden. The last-page
        /// test comes first, so with three pages, position 2 shows "got it" and hides skip,
        /// position 0 shows the welcome label with "get started", and position 1 shows "continue".
        /// </summary>
        partial void OnPositionChanged(int value)
        {
            SkipButtonVisibility = true;
            WelcomeLabelVisibility = false;

            if (value == OnbaordingScreens.Count - 1)
            {
                SkipButtonVisibility = false;
                ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_got_it);
            }
            else if (value == 0)
            {
                WelcomeLabelVisibility = true;
                ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_get_started);
            }
            else
            {
                ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_continue);
            }
        }       
        
        [ObservableProperty]
        private string _currentTheme;
        #endregion

        #region Command handlers

        /// <summary>
        /// Replace swaps every occurrence of the old theme name, so "light_ob_2" becomes
        /// "dark_ob_2". This relies on the name appearing only as the prefix.
        /// </summary>
        partial void OnCurrentThemeChanged(string oldValue, string newValue)
        {
            foreach(var obj in OnbaordingScreens)
            {
                obj.Image = obj.Image.Replace(oldValue,newValue); 
            };
         }

        /// <summary>
        /// Moves forward one page until the last one, and on the last page leaves onboarding the
        /// same way SkipAsync does.
        /// </summary>
        [RelayCommand]
        private async Task NextAsync()
        {
            if (Position < OnbaordingScreens.Count - 1)
                Position++;
            else
            {
                if (!_settingsService.IsOnboardingVisited)
                {
                    _settingsService.IsOnboardingVisited = true;

                    //Remove onboarding from stack
                    _navigationService.RemoveCurrentPage();

                    await _navigationService.NavigateAsync("LoginIntroPage");
                }
                else
                    await _navigationService.GoBackAsync();
            }
        }

        [RelayCommand]
        private async Task SkipAsync()
        {
            // The flag is set so later runs treat onboarding as seen. The onboarding page is
            // removed before the login intro page is pushed, so going back from there does not
            // return to it.
            if (!_settingsService.IsOnboardingVisited)
            {
                _settingsService.IsOnboardingVisited = true;

                //Remove onboarding from stack
                _navigationService.RemoveCurrentPage();

                await _navigationService.NavigateAsync("LoginIntroPage");
            }
            else
                await _navigationService.GoBackAsync();
        }


        /// <summary>
        /// Splits on single spaces, so repeated spaces yield empty words. "Welcome to your sewing
        /// hub" gives ("Welcome to your ", "sewing hub"), a two-word input gives (" ", both words),
        /// and a one-word input comes back whole with an empty second part.
        /// </summary>
        public (string, string) SplitLastTwoWords(string input)
        {
            var words = input.Split(' ');

            if (words.Length >= 2)
            {
                var lastWord = words[^1];
                var secondToLastWord = words[^2];
                
                var firstPart = string.Join(' ', words, 0, words.Length - 2);
                var lastTwoWords = secondToLastWord + " " + lastWord;

                return (firstPart + " ", lastTwoWords);
            }

            return (input, string.Empty);
        }

        /// <summary>
        /// Split always returns at least one element, so "Start sewing now" gives ("Start sewing ",
        /// "now") and "Hello" gives (" ", "Hello").
        /// </summary>
        public (string, string) SplitLastWord(string input)
        {
            var words = input.Split(' ');

            if (words.Length >= 1)
            {
                var lastWord = words[^1];
                var firstPart = string.Join(' ', words, 0, words.Length - 1);

                return (firstPart + " ", lastWord);
            }

            return (input, string.Empty);
        }
        #endregion
    }
}
