/*
 * Drives the intro carousel, which ends in choices to register, log in, or go back. The
 * constructor builds the slides once from embedded Lottie animations, using the dark variants when
 * the app theme is dark. The second slide is included only when
 * AllowFunction.AllowOld("qr_code_regions") passes. When the carousel's current item changes, only
 * that item is enabled, and reaching the last slide tracks tutorial_complete once per instance.
 * tutorial_begin is tracked on every navigation to the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp.Extended.UI.Controls;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using quasaBex.App.Shared.Services;


using EmbroideryApp.Extensions;

namespace EmbroideryApp.ViewModels
{
    public partial class AppIntroPageViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly II18n _i18n;
        private readonly INavigationService _navigationService;

        public AppIntroPageViewModel(II18n i18n, INavigationService navigation, IAnalytics analytics)
            : base(analytics, navigation)
        {
            _i18n = i18n;
            _navigationService = navigation;

            // Intro is assigned through its generated property; Animation0 is derived from it and
            // is raised by hand.
            Intro = MakeAnimations();

            RaisePropertyChanged(nameof(Intro));
            RaisePropertyChanged(nameof(Animation0));
        }

        /// <summary>
        /// Each read builds a new command.
        /// </summary>
        public IAsyncRelayCommand RegisterAccountCommand => new AsyncRelayCommand(OnRegisterAccountCommand);
        public IAsyncRelayCommand LoginCommand => new AsyncRelayCommand(OnLoginCommand);
        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        /// <summary>
        /// Null only if Intro is empty, which does not happen here because two slides are yielded
        /// unconditionally.
        /// </summary>
        public SKLottieImageSource Animation0 => Intro.Count > 0 ? Intro.ElementAt(0).Animation : null;

        public string MsnLogoSvgForTheme => Application.Current.RequestedTheme switch
        {
            AppTheme.Dark => "msnLogoLight.svg",
            _ => "msnLogoDark.svg"
        };

        /// <summary>
        /// Appended to resource names, so "intro_1" becomes "intro_1_dark" under the dark theme.
        /// </summary>
        private string Theme => Application.Current.RequestedTheme == AppTheme.Dark ? "_dark" : string.Empty;

        public Task OnNavigatedTo(Dictionary<string, object?> parameters)
        {

            Analytics.TrackEvent("tutorial_begin");

            // ShowNavigation changes only when the parameter is a bool; otherwise it keeps its
            // current value, false at first.
            parameters.TryGetValue(nameof(ShowNavigation), out var show);
            if (show is bool b)
                ShowNavigation = b;

            return Task.CompletedTask;
        }

        private bool _showNavigation = false;
        public bool ShowNavigation
        {
            get => _showNavigation;
            private set => SetProperty(ref _showNavigation, value);
        }

        public ICommand CurrentItemChanged => new Command<AppIntroPageIntroItem>(
            OnCurrentItemChanged);

        protected override string ScreenName => "app_intro";

        private bool _didComplete;

        /// <summary>
        /// Enables only the item that is the same instance as the selected one. The completion
        /// check compares animation sources with the last slide's, and _didComplete keeps the event
        /// to one per instance.
        /// </summary>
        private void OnCurrentItemChanged(AppIntroPageIntroItem item)
        {
            foreach (var (element, index) in Intro.Select((c, index) => (c, index)))
            {
                element.IsEnabled = element == item;
            }
            if (!_didComplete && item.Animation == Intro.Last().Animation)
            {
                _didComplete = true;
                Analytics.TrackEvent("tutorial_complete");
            }
        }

        private async Task OnRegisterAccountCommand()
        {
            await _navigationService.NavigateAsync("/RegisterAccountPage");
        }

        private async Task OnLoginCommand()
        {
            await _navigationService.NavigateAsync("/LoginPage");
        }

        private async Task OnGoBackCommand()
        {
            try
            {
                // Navigates back; a failure is only written to the console.
                await _navigationService.NavigateAsync("..");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in OnNavigatedTo {ex.Message}");
            }
        }

        /// <summary>
        /// The name maps to an embedded resource path, e.g. "intro_3_dark" gives
        /// "EmbroideryApp.Resources.Animations.intro_3_dark.json". Returns null when no such
        /// resource exists. The bytes are copied once, so every Stream call returns a fresh
        /// MemoryStream and the animation can be loaded repeatedly.
        /// </summary>
        private SKLottieImageSource? MakeSKLottieImageSourceInThisAssembly(string name)
        {
            var assembly = GetType().Assembly;
            var path = $"EmbroideryApp.Resources.Animations.{name}.json";
            var stream = assembly.GetManifestResourceStream(path);

            if (stream == null)
            {
                return null;
            }

            var ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] bytez = ms.ToArray();

            return new SKStreamLottieImageSource
            {
                Stream = (cancellationToken) => Task.FromResult<Stream>(new MemoryStream(bytez))
            };
        }

        [ObservableProperty]
        ICollection<AppIntroPageIntroItem> _intro;

        /// <summary>
        /// Turned into an array so the iterator runs once; later enumeration by Last and ElementAt
        /// sees the same item instances.
        /// </summary>
        private ICollection<AppIntroPageIntroItem> MakeAnimations()
        {
            return MakeAnimations2().ToArray();
        }

        private IEnumerable<AppIntroPageIntroItem> MakeAnimations2()
        {
            yield return new AppIntroPageIntroItem
            {
                Animation = MakeSKLottieImageSourceInThisAssembly("intro_1" + Theme),
                Description = _i18n.GetString("app_intro_description_1")
            };

            // With this check failing, the carousel has two slides instead of three.
            if (AllowFunction.AllowOld("qr_code_regions"))
            {
                yield return new AppIntroPageIntroItem
                {
                    Animation = MakeSKLottieImageSourceInThisAssembly("intro_2" + Theme),
                    Description = _i18n.GetString("app_intro_description_2")
                };
            }

            yield return new AppIntroPageIntroItem
            {
                Animation = MakeSKLottieImageSourceInThisAssembly("intro_3" + Theme),
                Description = _i18n.GetString("app_intro_description_3")
            };
        }
    }

    public partial class AppIntroPageIntroItem
        : ObservableObject
    {
        public SKLottieImageSource? Animation { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Set by OnCurrentItemChanged so only the current slide is enabled.
        /// </summary>
        [ObservableProperty]
        bool _isEnabled;
    }
}
