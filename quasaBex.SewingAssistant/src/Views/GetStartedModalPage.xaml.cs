/*
 * Shows the get-started modal bound to the injected view model. Each time the page appears, it
 * registers coach-mark events on the learn items view if the new-user walkthrough preference is
 * off, then loads learnings.
 */
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

/// <summary>Modal UI announcing to new users</summary>
public partial class GetStartedModalPage : BasePage
{
    private readonly GetStartedViewModel _getStartedViewModel;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public GetStartedModalPage(GetStartedViewModel getStartedViewModel,
        IWalkthroughPreference walkthroughPreference)
    {
        InitializeComponent();
        BindingContext = getStartedViewModel;

        _walkthroughPreference = walkthroughPreference;
        _getStartedViewModel = getStartedViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Coach-mark registration only happens when the NewUserWalkthrough preference is false.
        if (!_walkthroughPreference.NewUserWalkthrough)
        {
            learnItemsView.RegisterCoachMarkEvents();
        }

        await LoadLearningsAsync();
    }

    private async Task LoadLearningsAsync()
    {
        try
        {
            await _getStartedViewModel.LoadLearnings();
        }
        catch (Exception ex)
        {
            // A failed load is only written to the console, so the page still opens.
            Console.WriteLine($"Error loading learnings: {ex.Message}");
        }
        finally
        {
            // Runs in finally so the indicator is hidden after both success and failure.
            learnItemsView.HideLoadingIndicator();
        }
    }
}
