/*
 * Drives a new-user lesson carousel for the machine chosen in settings, holding two parallel
 * lists: LearningDetails (numbered steps) and LearnCarouselItems (lesson headings and IDs), both
 * indexed by CarouselPosition. Loading fills both lists from the learning repository and numbers
 * the steps from 1. Navigation commands and taps then move CarouselPosition, and its generated
 * change hook keeps the page label, heading, selection flags, button states and stored completion
 * status in step. On compact viewports a tapped step opens a separate carousel page instead of
 * moving in place. Playing a video sets a flag that makes the next LoadLessons call keep the
 * current state.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using System.Windows.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.Walkthrough;
using Application = Microsoft.Maui.Controls.Application;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class GetStartedViewModel : ViewModelBase
{
    private readonly ILearningRepository _learningRepository;
    private readonly INavigationService _navigationService;
    private readonly ISettingsService _settingsService;
    private readonly IMachineRepository _machineRepository;
    private readonly ISewingWalkthrough _sewingWalkthrough;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public GetStartedViewModel(INavigationService navigationService, ILearningRepository learningRepository, IAnalytics analytics, ISettingsService settingsService, IMachineRepository machineRepository, ISewingWalkthrough sewingWalkthrough, IWalkthroughPreference walkthroughPreference) : base(analytics, navigationService)
    {
        _learningRepository = learningRepository;
        _navigationService = navigationService;
        _settingsService = settingsService;
        _machineRepository = machineRepository;
        _sewingWalkthrough = sewingWalkthrough;
        _walkthroughPreference = walkthroughPreference;


        // The load is started without being awaited, so the constructor returns before the lists
        // are filled.
        InitializeAsync(settingsService.SelectedMachineId);

        // A walkthrough with no item list gives an empty coach-mark collection.
        coachMarkList = _sewingWalkthrough.NewUserWalkthroughItems == null ? new List<CoachMarkItem>() : _sewingWalkthrough.NewUserWalkthroughItems;

        CoachMarkItems.ReplaceRange(coachMarkList);

        _walkthroughPreference = walkthroughPreference;
    }

    /// <summary>
    /// Expression-bodied, so each read of the property builds a new command object.
    /// </summary>
    public ICommand GoToPartsView => new AsyncRelayCommand(NavigateToPartsView);

    public ICommand CoachMarkDismissed => new AsyncRelayCommand(CoachMarkDismiss);

    /// <summary>
    /// Records the dismissal in the walkthrough preference; the work is synchronous, so an already
    /// completed task is returned.
    /// </summary>
    private Task CoachMarkDismiss()
    {
        _walkthroughPreference.NewUserWalkthrough = true;

        return Task.CompletedTask;
    }

    [ObservableProperty] private Machine selectedMachine;
    /// <summary>
    /// Number of lesson headings, cached from LearnCarouselItems at load time; it bounds GoToNext
    /// and supplies the total in the page label.
    /// </summary>
    int carouselCount = 0;
    /// <summary>
    /// Set when a video page is pushed; it tells the next LoadLessons call to skip its reload.
    /// </summary>
    bool navigatingBackFromVideo = false;
    [ObservableProperty]
    private string _carouselHeading;
    [ObservableProperty]
    private int? _carouselItemNo;
    [ObservableProperty]
    private int _carouselPosition;
    [ObservableProperty]
    private bool _collectionEnabled;
    [ObservableProperty]
    private bool _prevLessonEnabled;
    [ObservableProperty]
    private bool _nextButtonVisible = true;
    [ObservableProperty]
    private string _carouselPageNo;
    [ObservableProperty]
    private LearningDetail _selectedLearnItem;
    [ObservableProperty]
    private Learning _selectedLearningItem;
    [ObservableProperty]
    private bool _loadingCollectionEnabled = true;

    List<CoachMarkItem> coachMarkList = new();

    public ObservableRangeCollection<CoachMarkItem> CoachMarkItems { get; set; } = new();

    public ObservableRangeCollection<Learning> LearnCarouselItems { get; set; } = new();

    public ObservableRangeCollection<LearningDetail> LearningDetails { get; set; } = new();

    public async Task InitializeAsync(string machineId)
    {
        // An empty or null ID leaves every list and property untouched.
        if (!string.IsNullOrEmpty(machineId))
        {
            try
            {
                // The collection stays disabled until loading succeeds; a failure or an empty
                // detail list leaves it disabled.
                CollectionEnabled = false;
                var stepNumber = 1;

                SelectedMachine = await _machineRepository.GetMachineByID(machineId);

                var mID = await _learningRepository.GetNewUserLearningDetailsByMachineID(machineId);
                // Step numbers are 1-based in list order; OnItemTapped and NavigateToDetailPage
                // subtract 1 to get the carousel index.
                mID.ForEach(ml =>
                {
                    ml.StepNumber = stepNumber++;
                });

                LearningDetails.ReplaceRange(mID);

                var mLearnings = await _learningRepository.GetNewUserLearningByMachineID(machineId);
                LearnCarouselItems.ReplaceRange(mLearnings);

                // With no details, the heading and page label stay unset, while the carousel items
                // already loaded are kept.
                if (LearningDetails.Count == 0)
                {
                    return;
                }

                carouselCount = LearnCarouselItems.Count;

                // With seven lessons the label reads "01 / 07".
                CarouselPageNo = 1.ToString("D2") + " / " + carouselCount.ToString("D2");
                CarouselHeading = LearnCarouselItems[0].Name;
                CarouselItemNo = LearnCarouselItems[0].LearnItemNumber;

                LearningDetails[0].IsSelected = true;
                SelectedLearnItem = LearningDetails[0];
                SelectedLearningItem = LearnCarouselItems[0];
                // When the position is already 0, the generated setter skips
                // OnCarouselPositionChanged, which is why the first item is set up by hand above.
                CarouselPosition = 0;
                CollectionEnabled = true;
                // Only non-compact layouts reload the steps here and mark the first lesson
                // completed.
                if (DisplayUtility.ViewportSize != ViewportSize.Compact)
                    await LoadLearnings();
            }
            catch (Exception e)
            {
                // Failures are only written to the console; whatever state was set before the
                // exception remains.
                Console.WriteLine(e.Message);
            }
        }
    }

    [RelayCommand]
    private async Task CloseBtnTappedAsync()
    {
        await _navigationService.PopModalAsync();
    }

    /// <summary>
    /// Marks the step done locally, then persists completion for the machine currently in settings;
    /// the index must be valid in LearningDetails.
    /// </summary>
    private async Task UpdateCompletionStatus(string learnId, int index)
    {
        LearningDetails[index].Completed = true;
        await _learningRepository.UpdateCompletionStatus(_settingsService.SelectedMachineId,learnId, true);
    }

    [RelayCommand]
    private void GoToNext()
    {
        // Stops at the last lesson. The pre-increment assigns CarouselPosition, which runs
        // OnCarouselPositionChanged before the new index is used below.
        if (CarouselPosition < carouselCount - 1)
        {
            LearningDetails[CarouselPosition].IsSelected = false;
            LearningDetails[++CarouselPosition].IsSelected = true;
            SelectedLearnItem = LearningDetails[CarouselPosition];
            SelectedLearningItem = LearnCarouselItems[CarouselPosition];
        }
    }

    [RelayCommand]
    private void GoToPrevious()
    {
        // Stops at the first lesson; the pre-decrement goes through the setter and its change hook
        // in the same way as GoToNext.
        if (CarouselPosition > 0)
        {
            LearningDetails[CarouselPosition].IsSelected = false;
            LearningDetails[--CarouselPosition].IsSelected = true;
            SelectedLearnItem = LearningDetails[CarouselPosition];
            SelectedLearningItem = LearnCarouselItems[CarouselPosition];
        }
    }

    [RelayCommand]
    private async Task TapLearnItemAsync(LearningDetail learnItem)
    {
        await OnItemTapped(learnItem);
    }

    public async Task OnItemTapped(LearningDetail learnItem)
    {
        // Compact layouts open the separate carousel page instead of moving the in-place
        // selection.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            await NavigateToDetailPage(learnItem);
        }
        else
        {
            LearningDetails[CarouselPosition].IsSelected = false;
            // StepNumber is 1-based, so step 3 becomes position 2; the setter's hook then updates
            // the label and completion.
            CarouselPosition = learnItem.StepNumber - 1;
            LearningDetails[CarouselPosition].IsSelected = true;
            SelectedLearnItem = LearningDetails[CarouselPosition];
            SelectedLearningItem = LearnCarouselItems[CarouselPosition];
        }
    }

    [RelayCommand]
    [Obsolete]
    public async Task LearningDoneAsync()
    {
        if(SelectedMachine != null)
        {
            var machine = await _machineRepository.GetMachineByID(SelectedMachine.ID);
            machine.Selected = 2;
            await _machineRepository.UpdateMachineSelectedStatus(machine); 
        }

        MessagingCenter.Send<GetStartedViewModel>(this, "Completed");
    }

    public async Task NavigateToDetailPage(LearningDetail learnItem)
    {
        // The position passed is zero-based, matching CarouselPosition.
        var navigationParams = new Dictionary<string, object>
        {
            { "selectedMachineId",learnItem.MachineID },
            {"selectedCarouselPosition", learnItem.StepNumber - 1 }
        };
        await _navigationService.NavigateAsync("GettingStartedCarousal", navigationParams);
    }

    /// <summary>
    /// Reads steps for the machine in settings and needs LearnCarouselItems to be loaded already,
    /// since it marks the first carousel lesson completed by that lesson's ID.
    /// </summary>
    public async Task LoadLearnings()
    {
        var stepNumber = 1;
        var lID = await _learningRepository.GetNewUserLearningDetailsByMachineID(_settingsService.SelectedMachineId);
        lID.ForEach(ld =>
        {
            ld.StepNumber = stepNumber++;
        });

        LearningDetails.ReplaceRange(lID);
        if (LearningDetails.Count > 0)
        {
            LearningDetails[0].IsSelected = true;
            await UpdateCompletionStatus(LearnCarouselItems[0].ID, 0);
        }

    }

    /// <summary>
    /// Does nothing until a machine has been loaded; the page-view event is sent before navigation
    /// starts.
    /// </summary>
    private async Task NavigateToPartsView()
    {
        if(SelectedMachine != null)
        {
            var navigationParams = new Dictionary<string, object>
            {
                { "CurrentMachine", SelectedMachine}
            };

            TriggerNewUserPartsViewEvent(SelectedMachine.Name);
            await _navigationService.NavigateAsync("NewUserWizardModalPage", navigationParams);
        }
    }

    public void TriggerNewUserPartsViewEvent(string selectedMachine)
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object>
        {
            { "page_name", "sewing_new_user_parts" },
            {"machine_name", selectedMachine}
        });
    }

    [RelayCommand]
    private void VideoTapped(string videoUrl)
    {
        // Without internet access or a URL the tap is ignored and the flag stays clear.
        var hasConnection = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

        if (!hasConnection || videoUrl == null)
        {
            return;
        }
        else
        {
            navigatingBackFromVideo = true;
            // The push is not awaited, so the command returns as soon as navigation starts.
            Shell.Current.Navigation.PushAsync(new MediaView(videoUrl, true, true, false));
        }
    }

    public async Task<int> LoadLessons(string selectedMachineId, bool isMachineSwitching = true)
    {
        // On return from MediaView the reload is skipped, so the carousel keeps its place. The
        // flag is set in VideoTapped and cleared on the next call, whether or not a reload runs.
        if (!navigatingBackFromVideo)
        {
            LoadingCollectionEnabled = true;
            CollectionEnabled = false;
            var stepNumber = 1;
            var mID = await _learningRepository.GetNewUserLearningDetailsByMachineID(selectedMachineId);
            mID.ForEach(ld =>
            {
                ld.StepNumber = stepNumber++;
            });
            LearningDetails.ReplaceRange(mID);

            var mLearnings = await _learningRepository.GetNewUserLearningByMachineID(selectedMachineId);
            LearnCarouselItems.ReplaceRange(mLearnings);


            // Only a machine switch resets the carousel to the first lesson; otherwise the earlier
            // position is reused against the new lists.
            if (LearningDetails.Count > 0 & isMachineSwitching)
            {
                CarouselPosition = 0;
            }

            carouselCount = LearnCarouselItems.Count;

            // Re-marks the current step as selected in the replaced list, but only when a step had
            // been selected before.
            if (LearningDetails.Count > 0 && SelectedLearnItem != null)
            {
                LearningDetails[CarouselPosition].IsSelected = true;
            }

            LoadingCollectionEnabled = false;
            CollectionEnabled = true;

            navigatingBackFromVideo = false;
        }
        else
        {
            navigatingBackFromVideo = false;
        }

        // The count is returned even when the reload is skipped, and then reflects the lists
        // already shown.
        return LearningDetails.Count;
    }


    /// <summary>
    /// Generated hook for CarouselPosition, run only when the value actually changes. Every move
    /// through the setter updates the label, heading, selection, buttons and completion here, so
    /// newValue must be a valid index into both lists.
    /// </summary>
    partial void OnCarouselPositionChanged(int oldValue, int newValue)
    {
        CarouselPageNo = (newValue + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
        CarouselHeading = LearnCarouselItems[newValue].Name;
        CarouselItemNo = LearnCarouselItems[newValue].LearnItemNumber;
        SelectedLearnItem = LearningDetails[newValue];
        SelectedLearningItem = LearnCarouselItems[newValue];
        PrevLessonEnabled = true;

        // Next shows on every position but the last, and Previous is enabled on every position but
        // the first; with three lessons, position 2 hides Next and position 0 disables Previous.
        if(newValue < LearnCarouselItems.Count - 1)
        {
            NextButtonVisible = true;
        }

        if (newValue == 0)
        {
            PrevLessonEnabled = false;
        }
        if (newValue == LearnCarouselItems.Count - 1)
        {
            NextButtonVisible = false;
        }
        // The old index may fall outside a list that has shrunk after a reload, so it is checked
        // before being cleared.
        if (LearningDetails.Count > oldValue)
        {
            LearningDetails[oldValue].IsSelected = false;
        }
        LearningDetails[newValue].IsSelected = true;

        // Viewing a lesson counts as completing it. The persistence call is not awaited, so the
        // hook does not wait for the repository.
        UpdateCompletionStatus(LearnCarouselItems.ElementAt(newValue).ID, newValue);
    }

}
