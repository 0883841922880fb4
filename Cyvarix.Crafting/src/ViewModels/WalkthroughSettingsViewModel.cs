/*
 * Runs the walkthrough settings screen, where each of four commands calls a private handler that
 * may log a page-view event, change a walkthrough preference and then navigate. Every handler
 * catches any exception, writes its message to the console and returns, so a failed navigation
 * still lets the command complete normally.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Animations;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

public class WalkthroughSettingsViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public IAsyncRelayCommand GoBackCommand =>
        new AsyncRelayCommand(async () => await OnGoBackCommand());

    public IAsyncRelayCommand WalkThroughPageCommand =>
        new AsyncRelayCommand(async () => await OnWalkthroughCommand());

    public IAsyncRelayCommand CraftingWalkThroughPageCommand =>
        new AsyncRelayCommand(async () => await OnCraftingWalkThroughCommand());
    
    public IAsyncRelayCommand AppIntroCommand =>
        new AsyncRelayCommand(async () => await OnAppIntroCommand());

    public WalkthroughSettingsViewModel(
        IAnalytics analytics,
        INavigationService navigationService,
        IWalkthroughPreference walkthroughPreference
    )
        : base(analytics, navigationService)
    {
        _navigationService = navigationService;
        _walkthroughPreference = walkthroughPreference;
    }

    private async Task OnGoBackCommand()
    {
        try
        {
            await _navigationService.NavigateAsync("..");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }

    private async Task OnWalkthroughCommand()
    {
        try
        {
            TriggerSettingsWalkthroughViewEvent();
            // The flag is set before leaving, so coach marks are already enabled when the earlier
            // page appears. Each ".." step pops one level, which returns two pages up rather than
            // one.
            _walkthroughPreference.AppTourCoachMarkEnabled = true;
            await _navigationService.NavigateAsync("..");
            await _navigationService.NavigateAsync("..");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }

    private async Task OnCraftingWalkThroughCommand()
    {
        try
        {
            TriggerSettingsWalkthroughViewEvent();
            // Walkthrough state is reset before navigating, so the crafting home page opens with
            // its walkthroughs cleared.
            _walkthroughPreference.ResetCraftingWalkthroughs();
            await _navigationService.NavigateAsync("CraftingMachineHomePage");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }
    
    private async Task OnAppIntroCommand()
    {
        try
        {
            await _navigationService.NavigateAsync("SewnetOnboardingPage");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }
    
    /// <summary>
    /// Both walkthrough handlers call this before touching preferences, logging one page_view event
    /// tagged settings_walkthrough.
    /// </summary>
    public void TriggerSettingsWalkthroughViewEvent()
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object> { { "page_name", "settings_walkthrough" } });
    }

}
