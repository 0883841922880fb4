using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;

namespace quasaBex.SewingAssistant.ViewModels;

/// <summary>
/// The getting-started lessons as the home page's learn tab shows them; the tab's arrows step
/// through the lessons with GoToPreviousLesson and GoToNextLesson.
/// </summary>
public partial class LearnTabViewModel : GetStartedViewModel
{
    public LearnTabViewModel(INavigationService navigationService, ILearningRepository learningRepository, IAnalytics analytics, ISettingsService settingsService, IMachineRepository machineRepository, ISewingWalkthrough sewingWalkthrough, IWalkthroughPreference walkthroughPreference)
        : base(navigationService, learningRepository, analytics, settingsService, machineRepository, sewingWalkthrough, walkthroughPreference)
    {
    }

    [RelayCommand]
    private void GoToPreviousLesson() => GoToPreviousCommand.Execute(null);

    [RelayCommand]
    private void GoToNextLesson() => GoToNextCommand.Execute(null);
}
