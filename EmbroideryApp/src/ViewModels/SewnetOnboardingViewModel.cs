/*
 * Builds the three onboarding pages from localized strings and tracks which page is showing. Each
 * title is split so that its last words go into TitlePrimary. Descriptions differ between phones
 * and other devices. Each image name is built from the current theme, the page number and an iOS
 * suffix. A theme change rewrites those image names by text replacement. Position drives the
 * button text and which labels are visible. Next and Skip end on the same finish step: on the
 * first run it marks onboarding as visited and opens the login intro page, and on later runs it
 * goes back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;
using EmbroideryApp.Services;

namespace EmbroideryApp.ViewModels;

public class CoachMarkItemsChangedEventArgs : EventArgs
{
    public int ItemCount { get; }

    public CoachMarkItemsChangedEventArgs(int count)
    {
        ItemCount = count;
    }
}

public partial class SewnetOnboardingViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly INavigationService _navigationService;
    private readonly II18n _i18n;


    [ObservableProperty]
    private string _buttonText;

    [ObservableProperty]
    private int _position;

    public ObservableRangeCollection<SewnetOnboardingModel> OnbaordingScreens { get; set; } = [];

    [ObservableProperty]
    private bool _welcomeLabelVisibility = true;

    [ObservableProperty]
    private bool _skipButtonVisibility = true;

    [ObservableProperty]
    private string _currentTheme;
    
    public SewnetOnboardingViewModel(INavigationService navigationService, IAnalytics analytics,
        ISettingsService settingsService, II18n i18N): base(analytics, navigationService)
    {
        // _i18n is assigned first because the title splits below read strings through it; the
        // other two services are assigned only at the end of the constructor.
        _i18n = i18N;
        (string firstTitle, string firstTitleLast) = SplitLastTwoWords(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag1));
        (string secondTitle, string secondTitleLast) = SplitLastTwoWords(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag2_v2));
        
        
        (string thirdTitle, string thirdTitleLast) = SplitLastWord(_i18n.GetString(LanguageKeys.cyvarix_onboarding_title_pag3));

        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
     
        PixelsToDp((float)displayInfo.Width);
        PixelsToDp((float)displayInfo.Height);
        // The generated CurrentTheme setter calls OnCurrentThemeChanged, so a system theme switch
        // also rewrites every screen's image name.
        Application.Current.RequestedThemeChanged += (s, e) =>
        {
            CurrentTheme = e.RequestedTheme.ToString().ToLower();
        };
            
        // Set before the screens are built so their image names contain the theme. The change here
        // goes from null, while the collection is still empty, so OnCurrentThemeChanged loops over
        // nothing.
        CurrentTheme = Application.Current.RequestedTheme.ToString().ToLower();

        string firstDescription;
        string secondDescription;
        // Every idiom other than phone, such as tablet or desktop, takes the tablet descriptions.
        if (DeviceInfo.Idiom != DeviceIdiom.Phone)
        {
            firstDescription =
                _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag1_v1_tablet);
            secondDescription =
                _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag2_v3_tablet);
        }
        else
        {
            firstDescription =
                _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag1_v1);
            secondDescription =
                _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag2_v3);
        }

        // On the phone viewport the newline pushes the highlighted words onto their own line. The
        // image name is "dark_ob_1_ios" for the dark theme on iOS, and "dark_ob_1" elsewhere.
        OnbaordingScreens.Add(new SewnetOnboardingModel()
        {
            Index = 0,
            Title = firstTitle + (DisplayUtility.ViewportSize.Equals(ViewportSize.Phone) ? "\n" : ""),
            TitlePrimary = firstTitleLast,
            Description = firstDescription,
            Image = $"{CurrentTheme}_ob_1{(DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")}"
        });

        OnbaordingScreens.Add(new SewnetOnboardingModel()
        {
            Index = 1,
            Title = secondTitle,
            TitlePrimary = secondTitleLast,
            Description = secondDescription,
            Image = $"{CurrentTheme}_ob_2{(DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")}"
        });

        OnbaordingScreens.Add(new SewnetOnboardingModel()
        {
            Index = 2,
            Title = thirdTitle,
            TitlePrimary = thirdTitleLast,
            Description = _i18n.GetString(LanguageKeys.cyvarix_onboarding_desc_pag3),
            Image = $"{CurrentTheme}_ob_3{(DeviceInfo.Platform == DevicePlatform.iOS ? "_ios" : "")}"
        });

        // Set here because Position starts at 0, and OnPositionChanged runs only when Position
        // changes.
        ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_get_started);
        _settingsService = settingsService;
        _navigationService = navigationService;
    }

    /// <summary>
    /// Divides by the display density and truncates: 1080 px at density 2.75 gives 392.7, which
    /// becomes 392.
    /// </summary>
    public static int PixelsToDp(float pixelValue)
    {
        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        return (int)(pixelValue / displayInfo.Density);
    }

    [RelayCommand]
    private async Task NextAsync()
    {
        // With three screens the last index is 2. Removing the current page before navigating
        // keeps onboarding out of the back stack.
        if (Position >= OnbaordingScreens.Count - 1)
        {
            if (!_settingsService.IsOnboardingVisited)
            {
                _settingsService.IsOnboardingVisited = true;
                _navigationService.RemoveCurrentPage();
                await _navigationService.NavigateAsync(nameof(LoginIntroPage));
                return;
            }

            await _navigationService.GoBackAsync();
        }
        else
        {
            // The generated setter runs OnPositionChanged, which updates the button text and
            // visibility.
            Position += 1;
        }
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        // Takes the same finish path as Next on the last page, whatever the current position.
        if (!_settingsService.IsOnboardingVisited)
        {
            _settingsService.IsOnboardingVisited = true;
            _navigationService.RemoveCurrentPage();
            await _navigationService.NavigateAsync(nameof(LoginIntroPage));
            return;
        }

        await _navigationService.GoBackAsync();
    }

    /// <summary>
    /// Both flags are reset on every change and then set per page. The last page hides Skip, page 0
    /// shows the welcome label, and middle pages get the "continue" text.
    /// </summary>
    partial void OnPositionChanged(int value)
    {
        SkipButtonVisibility = true;
        WelcomeLabelVisibility = false;
        if (value == OnbaordingScreens.Count - 1)
        {
            SkipButtonVisibility = false;
             ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_got_it);
            return;
        }

        if (value == 0)
        {
            WelcomeLabelVisibility = true;
            ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_get_started);
            return;
        }
        ButtonText = _i18n.GetString(LanguageKeys.cyvarix_onboarding_continue);
    }

    partial void OnCurrentThemeChanged (string oldValue, string newValue)
    {
        foreach (var screen in OnbaordingScreens)
        {
            // Replaces every occurrence of the old theme text, for example "light_ob_2_ios"
            // becomes "dark_ob_2_ios". This works because each name begins with the lowercased
            // theme.
            screen.Image = screen.Image.Replace(oldValue, newValue);
        }
    }

    /// <summary>
    /// Splits on single spaces. For "a b c", part1 is "a " with a trailing space and part2 is "b
    /// c". For "a b", part1 is " ". With fewer than two words the input comes back unchanged with
    /// an empty part2.
    /// </summary>
    public (string Part1, string Part2) SplitLastTwoWords(string input)
    {
        string[] words = input.Split(' ');

        if (words.Length >= 2)
        {
            string lastWord = words[^1];
            string secondLastWord = words[^2];
            string part1 = string.Join(' ', words, 0, words.Length - 2);
            string part2 = secondLastWord + " " + lastWord;
            return (part1 + " ", part2);
        }
        else
        {
            return (input, string.Empty);
        }
    }

    /// <summary>
    /// For "Ready to sew" this returns ("Ready to ", "sew"). A single word like "Hello" returns ("
    /// ", "Hello").
    /// </summary>
    public (string Part1, string Part2) SplitLastWord(string input)
    {
        string[] words = input.Split(' ');

        if (words.Length >= 1)
        {
            string lastWord = words[^1];
            string part1 = string.Join(' ', words, 0, words.Length - 1);
            return (part1 + " ", lastWord);
        }
        else
        {
            return (input, string.Empty);
        }
    }
}
