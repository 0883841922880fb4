/*
 * The app intro carousel: each slide pairs a theme-specific Lottie animation, read from an
 * embedded resource, with a localized description. The first and third slides are always present,
 * and the second appears only when AllowFunction allows "qr_code_regions". Navigation to the page
 * records "tutorial_begin" and may show the navigation controls. The first time the last slide
 * becomes current, "tutorial_complete" is recorded. Commands move to registration, login or back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp.Extended.UI.Controls;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class AppIntroPageViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly II18n _i18n;
        private readonly INavigationService _navigationService;
        private bool _showNavigation;
        private bool _didComplete;

        /// <summary>
        /// The toolkit generates the public Intro property with change notification from this
        /// field.
        /// </summary>
        [ObservableProperty]
        private ICollection<AppIntroPageIntroItem> _intro;

        public AppIntroPageViewModel(II18n i18n, INavigationService navigation, IAnalytics analytics)
            :base (analytics, navigation)
        {
            _i18n = i18n;
            _navigationService = navigation;
            // Slides are built once, so the theme is read only at construction. A later theme
            // switch does not reload the animations.
            Intro = MakeAnimations();

            RaisePropertyChanged(nameof(Intro));

            // Animation0 is computed from Intro and has no setter, so it must be notified
            // explicitly.
            RaisePropertyChanged(nameof(Animation0));
        }

        public IAsyncRelayCommand RegisterAccountCommand
        {
            get
            {
                // Each read creates a new command instance; the same holds for LoginCommand and
                // GoBackCommand.
                return new AsyncRelayCommand(OnRegisterAccountCommand);
            }
        }

        public IAsyncRelayCommand LoginCommand
        {
            get
            {
                return new AsyncRelayCommand(OnLoginCommand);
                
            }
        }

        public IAsyncRelayCommand GoBackCommand
        {
            get
            {
                return new AsyncRelayCommand(OnGoBackCommand);

            }
        }

        public SKLottieImageSource Animation0
        {
            get
            {
                // The constructor always yields at least two slides. The empty branch only matters
                // if Intro is later replaced with an empty collection.
                if (Intro.Count() != 0)
                {
                    return Intro.ElementAt(0).Animation;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// MSN Logo with text that changes based on the theme.
        /// </summary>
        public string MsnLogoSvgForTheme
        {
            get
            {
                // Any theme other than Dark, including Unspecified, picks the first file name.
                if (Microsoft.Maui.Controls.Application.Current.RequestedTheme != AppTheme.Dark)
                {
                    return "msnLogoDark.svg";
                }
                else
                {
                    return "msnLogoLight.svg";
                }
            }
        }

        /// <summary>
        /// Property to add "_dark" to requests for resources (icons and animations) when in dark mode.
        /// </summary>
        private string Theme
        {
            get
            {
                // For example, "intro_1" + "_dark" gives the resource name
                // "Cyvarix.Crafting.Resources.Animations.intro_1_dark.json".
                if (Microsoft.Maui.Controls.Application.Current.RequestedTheme != AppTheme.Dark)
                {
                    // Light and Unspecified both map to no suffix.
                    return string.Empty;
                }
                else
                {
                    return "_dark";
                }
            }
        }

        public Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            Analytics.TrackEvent("tutorial_begin");
            // A missing key leaves the out value null, and a non-bool value also fails the
            // pattern. In both cases ShowNavigation keeps its current value, which starts as
            // false.
            parameters.TryGetValue("ShowNavigation", out var showNavigation);

            if (showNavigation is bool showNavigationBool)
            {
                ShowNavigation = showNavigationBool;
            }
            
            return Task.CompletedTask;
        }

        public bool ShowNavigation
        {
            get => _showNavigation;
            // Set only from navigation parameters.
            private set => SetProperty(ref _showNavigation, value);
        }

        /// <summary>
        /// Built anew on every read and used by the carousel to report the current slide.
        /// </summary>
        public ICommand CurrentItemChanged => new Command<AppIntroPageIntroItem>(OnCurrentItemChanged);

        protected override string ScreenName => "app_intro";

        private void OnCurrentItemChanged(AppIntroPageIntroItem item)
        {
            foreach (var (carouselItem, index) in Intro.Select((c, index) => (c, index)))
            {
                // Only the slide that is reference-equal to the reported item is enabled. An item
                // not found in Intro leaves every slide disabled.
                carouselItem.IsEnabled = ReferenceEquals(item, carouselItem);
            }

            // The flag limits "tutorial_complete" to one event per view model instance. Reaching
            // the last slide is detected by comparing animation references.
            if (!_didComplete && ReferenceEquals(item.Animation, Intro.Last().Animation))
            {
                _didComplete = true;
                Analytics.TrackEvent("tutorial_complete");
            }
        }

        private async Task OnRegisterAccountCommand()
        {
            // The leading "/" makes these absolute routes.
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
                // ".." goes back one level. Failures are written to the console and not rethrown.
                await _navigationService.NavigateAsync("..");
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
        }

        private SKLottieImageSource MakeSKLottieImageSourceInThisAssembly(string name)
        {
            // Load the animation file from embedded resources
            var assembly = GetType().Assembly;
            // For example, name "intro_3_dark" gives
            // "Cyvarix.Crafting.Resources.Animations.intro_3_dark.json".
            var jsonFilePath = $"Cyvarix.Crafting.Resources.Animations.{name}.json";
            var resourceStream = assembly.GetManifestResourceStream(jsonFilePath);

            if (resourceStream == null)
            {
                // A missing resource leaves that slide's Animation null instead of throwing.
                return null;
            }

            // Read the Lottie JSON from the embedded resource
            using var memoryStream = new MemoryStream();
            // The bytes are copied once, so each call of the Stream delegate below returns a fresh
            // MemoryStream over them. This lets the animation be loaded more than once.
            resourceStream.CopyTo(memoryStream);
            var lottieBytes = memoryStream.ToArray();


            // Create the SKLottieImageSource with a stream function that reads the embedded resource
            var animationSource = new SKStreamLottieImageSource
            {
                Stream = (cancellationToken) => Task.FromResult<Stream>(new MemoryStream(lottieBytes)),
            };

            return animationSource;
        }

        private ICollection<AppIntroPageIntroItem> MakeAnimations()
        {
            // ToArray runs the iterator once, so resources are read a single time and Intro keeps
            // the same item instances. OnCurrentItemChanged relies on those fixed instances for
            // its reference comparisons.
            return GetIntroAnimations().ToArray();
        }

        private IEnumerable<AppIntroPageIntroItem> GetIntroAnimations()
        {
            yield return new AppIntroPageIntroItem
            {
                Animation = MakeSKLottieImageSourceInThisAssembly("intro_1" + Theme),
                Description = _i18n.GetString("app_intro_description_1", null),
            };

            // With this check the carousel holds either two or three slides.
            if (AllowFunction.AllowOld("qr_code_regions"))
            {
                yield return new AppIntroPageIntroItem
                {
                    Animation = MakeSKLottieImageSourceInThisAssembly("intro_2" + Theme),
                    Description = _i18n.GetString("app_intro_description_2", null),
                };
            }

            yield return new AppIntroPageIntroItem
            {
                Animation = MakeSKLottieImageSourceInThisAssembly("intro_3" + Theme),
                Description = _i18n.GetString("app_intro_description_3", null),
            };
        }
    }

    public partial class AppIntroPageIntroItem : ObservableObject
    {
        /// <summary>
        /// The toolkit generates IsEnabled with change notification. OnCurrentItemChanged sets it
        /// so that exactly the current slide is enabled.
        /// </summary>
        [ObservableProperty]
        private bool _isEnabled;

        public SKLottieImageSource Animation { get; set; }
        public string Description { get; set; }

    }
}
