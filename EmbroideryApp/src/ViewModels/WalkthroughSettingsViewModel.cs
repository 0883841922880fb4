/*
 * Backs a settings screen from which the user can replay the app tour, the crafting walkthroughs
 * or the app intro. Each command records nothing else and navigates once its preference flags are
 * set. Every handler catches any exception and writes it to the console, so a failed navigation
 * leaves the user on this page without an error reaching the command.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels
{
    public class WalkthroughSettingsViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IWalkthroughPreference _walkthroughPreference;

        /// <summary>
        /// Each read of these command properties builds a new AsyncRelayCommand, so a binding gets
        /// a fresh instance with no shared running state.
        /// </summary>
        public IAsyncRelayCommand GoBackCommand =>
            new AsyncRelayCommand(OnGoBackCommand );

        public IAsyncRelayCommand WalkThroughPageCommand =>
            new AsyncRelayCommand(OnWalkthroughCommand);

        public IAsyncRelayCommand CraftingWalkThroughPageCommand =>
            new AsyncRelayCommand(OnCraftingWalkThroughCommand);

        public IAsyncRelayCommand AppIntroCommand => 
            new AsyncRelayCommand(OnAppIntroCommand);

        public WalkthroughSettingsViewModel(IAnalytics analytics, INavigationService navigationService, IWalkthroughPreference walkthroughPreference) : base(analytics, navigationService)
        {
            _navigationService = navigationService;
            _walkthroughPreference = walkthroughPreference;
        }

        async Task OnGoBackCommand()
        {
            try
            {
                await _navigationService.NavigateAsync("..");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in {nameof(OnNavigatedTo)} {ex.Message}");
            }
        }

        /// <summary>
        /// Re-enables the app tour and then pops two levels of the navigation stack.
        /// </summary>
        async Task OnWalkthroughCommand()
        {
            try
            {
                TriggerSettingsWalkthroughViewEvent();
                // The flag is set before navigating, so it already holds when the page two levels
                // back appears.
                _walkthroughPreference.AppTourCoachMarkEnabled = true;
                await _navigationService.NavigateAsync("..");
                await _navigationService.NavigateAsync("..");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in {nameof(OnNavigatedTo)} {ex.Message}");
            }
        }

        /// <summary>
        /// Resets the crafting walkthrough state before opening the crafting home page, so that
        /// page finds the walkthroughs reset when it loads.
        /// </summary>
        async Task OnCraftingWalkThroughCommand()
        {
            try
            {
                TriggerSettingsWalkthroughViewEvent();
                _walkthroughPreference.ResetCraftingWalkthroughs();
                await _navigationService.NavigateAsync("CraftingMachineHomePage");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in {nameof(OnNavigatedTo)} {ex.Message}");
            }
        }

        async Task OnAppIntroCommand()
        {
            try
            {
                await _navigationService.NavigateAsync("SewnetOnboardingPage");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in {nameof(OnNavigatedTo)} {ex.Message}");
            }
        }

        /// <summary>
        /// Logs a page_view event named settings_walkthrough; both walkthrough commands call it
        /// before changing preferences.
        /// </summary>
        public void TriggerSettingsWalkthroughViewEvent()
        {
            Analytics.TrackEvent("page_view", new Dictionary<string, object>
            {
                { "page_name", "settings_walkthrough" }
            });
        }
    }
}
