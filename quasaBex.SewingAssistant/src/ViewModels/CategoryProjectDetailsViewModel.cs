/*
 * Drives a step-by-step carousel page that shows the steps of a learning project, an advanced
 * technique or an advanced feature. OnNavigatedTo reads a project ID and a tab name, then calls
 * one of three loaders, which fetch a record from its repository and deserialize its JSON Steps
 * into the shared LearningSteps collection. Each loader resets the carousel to the first step and
 * stores the step count in carouselCount. The position-change handler and the next/previous
 * commands then use that count to keep the page label and button states consistent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Views;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;


namespace quasaBex.SewingAssistant.ViewModels;
public partial class CategoryProjectDetailsViewModel : ViewModelBase, INavigationParameterReceiver
{

    private readonly INavigationService _navigationService;
    /// <summary>
    /// Shared by all three loaders. It is cleared only after a lookup succeeds, so a missing record
    /// leaves the previously shown steps in place.
    /// </summary>
    public ObservableRangeCollection<ProjectDetails> LearningSteps { get; set; } = new ObservableRangeCollection<ProjectDetails>();
    private readonly ILearningRepository _learningRepository;
    private readonly IAdvancedTechniqueRepository _advancedTechniqueRepository;
    private readonly IAdvancedFeatureRepository _advancedFeatureRepository;

    [ObservableProperty]
    Learning _learningDetails;

    /// <summary>
    /// Kept only as a private field. Unlike LearningDetails, changes to it raise no property
    /// notification.
    /// </summary>
    AdvancedTechnique _advancedTechnique;
    AdvancedFeature _advancedFeature;

    [ObservableProperty]
    private string _projectHeading = "";

    [ObservableProperty]
    private int _carouselPosition;

    [ObservableProperty]
    private string _carouselPageNo;

    [ObservableProperty]
    private bool _prevLessonEnabled;

    [ObservableProperty]
    private bool _nextButtonVisible = true;

    [ObservableProperty]
    private bool _isProgressIndicatorVisible;

    [ObservableProperty]
    private bool _collectionEnabled;

    /// <summary>
    /// Set as the opposite of CollectionEnabled throughout loading: true while a fetch is in
    /// progress, false once the steps are in place.
    /// </summary>
    [ObservableProperty]
    private bool _loadingCollectionEnabled = true;

    /// <summary>
    /// Number of steps from the most recent successful load. The position handler and GoToNext read
    /// it to find the last page (carouselCount - 1).
    /// </summary>
    int carouselCount;

    public CategoryProjectDetailsViewModel(INavigationService navigationService,
                                           IAnalytics analytics,
                                           ILearningRepository learningRepository,
                                           IAdvancedTechniqueRepository advancedTechniqueRepository,
                                           IAdvancedFeatureRepository advancedFeatureRepository)
        : base(analytics, navigationService)
    {
        _learningRepository = learningRepository;
        _navigationService = navigationService;
        _advancedTechniqueRepository = advancedTechniqueRepository;
        _advancedFeatureRepository= advancedFeatureRepository;
        
    }

    /// <summary>
    /// Returns the number of steps loaded, or 0 when no learning has this ID.
    /// </summary>
    public async Task<int> LoadProjectDetails(string projectID)
    {
        LoadingCollectionEnabled = true;
        CollectionEnabled = false;

        Learning SelectedLearning = await _learningRepository.GetLearningByID(projectID);

        if (SelectedLearning == null)
        {
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return 0;
        };

        LearningSteps.Clear();

        LearningDetails = SelectedLearning;


        ProjectHeading = SelectedLearning.Name;

        // Any deserialization failure is swallowed here, so the loading flags below are still
        // switched back to the loaded state.
        try
        {
            List<ProjectDetails> projectDetails = JsonConvert.DeserializeObject<List<ProjectDetails>>(LearningDetails.Steps);
            if (projectDetails != null)
            {
                // Add or update items in the collection using AddRange
                LearningSteps.AddRange(projectDetails);
            }

            //Update Progress indicator
            CarouselPosition = 0;

            carouselCount = projectDetails?.Count ?? 0;
            // Formats the count with at least two digits, so 7 steps gives "01 / 07" and 12 steps
            // gives "01 / 12".
            CarouselPageNo = "01" + " / " + carouselCount.ToString("D2");
            // The indicator and next button appear only when there is more than one step to move
            // through.
            IsProgressIndicatorVisible = carouselCount > 1;

            NextButtonVisible = carouselCount > 1;

        }
        catch (Exception)
        {
        }

        LoadingCollectionEnabled = false;
        CollectionEnabled = true;

        return carouselCount;
    }



    public async Task<int> LoadAdvancedTechnique(string advancedTechniqueID)
    {
        LoadingCollectionEnabled = true;
        CollectionEnabled = false;

       AdvancedTechnique advancedTechnique = await _advancedTechniqueRepository.GetAdvancedTechniqueByID(advancedTechniqueID);

        if (advancedTechnique == null)
        {
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return 0;
        };

        LearningSteps.Clear();

        _advancedTechnique = advancedTechnique;
        

        ProjectHeading = advancedTechnique.Name;

        // Unlike LoadProjectDetails, this call has no surrounding try block.
        List<ProjectDetails> projectDetails = JsonConvert.DeserializeObject<List<ProjectDetails>>(_advancedTechnique.Steps);
            if (projectDetails != null)
            {
                // Add or update items in the collection using AddRange
                LearningSteps.AddRange(projectDetails);
            }

        //Update Progress indicator
        CarouselPosition = 0;
        carouselCount = projectDetails?.Count ?? 0;
        CarouselPageNo = "01" + " / " + carouselCount.ToString("D2");
        IsProgressIndicatorVisible = carouselCount > 1;
        NextButtonVisible = carouselCount > 1;

        LoadingCollectionEnabled = false;
        CollectionEnabled = true;

        return carouselCount;
    }

    public async Task<int> LoadAdvancedFeature(string advancedFeatureID)
    {
        LoadingCollectionEnabled = true;
        CollectionEnabled = false;

        AdvancedFeature advFeature = await _advancedFeatureRepository.GetAdvancedFeatureByID(advancedFeatureID);

        if (advFeature == null)
        {
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return 0;
        }    

        LearningSteps.Clear();

        _advancedFeature = advFeature;
        
        ProjectHeading = _advancedFeature.Name;

        List<ProjectDetails> projectDetails = JsonConvert.DeserializeObject<List<ProjectDetails>>(_advancedFeature.Steps);
        if (projectDetails != null)
        {
            // Add or update items in the collection using AddRange
            LearningSteps.AddRange(projectDetails);
        }

        //Update Progress indicator
        CarouselPosition = 0;
        carouselCount = projectDetails?.Count ?? 0;
        CarouselPageNo = "01" + " / " + carouselCount.ToString("D2");
        IsProgressIndicatorVisible = carouselCount > 1;
        NextButtonVisible = carouselCount > 1;

        LoadingCollectionEnabled = false;
        CollectionEnabled = true;

        return carouselCount;
    }

    /// <summary>
    /// Runs whenever CarouselPosition changes, whether the user swiped or a command moved it. With
    /// 5 steps, moving to 2 shows "03 / 05" with both buttons active. Moving to 4 hides next, and
    /// moving to 0 disables previous.
    /// </summary>
    partial void OnCarouselPositionChanged(int oldValue, int newValue)
    {
        CarouselPageNo = (newValue + 1).ToString("D2") + " / " + carouselCount.ToString("D2");

        PrevLessonEnabled = true;
        // Checked independently of the later tests. With a single step at position 0, both the
        // previous and next checks fire, so both buttons end up off.
        if (newValue < carouselCount - 1)
        {
            NextButtonVisible = true;
        }
        if (newValue == 0)
        {
            PrevLessonEnabled = false;
        }
        if (newValue == carouselCount - 1)
        {
            NextButtonVisible = false;
        }
    }

    [RelayCommand]
    public void GoToNext()
    {
        // Does nothing on the last page, so the position never goes past carouselCount - 1.
        if (CarouselPosition < carouselCount - 1)
        {
            if (CarouselPosition == 0)
            {
                //Carousel Position Workaround
                //Carouselview - it won't call OnCarouselPositionChanged when clicking PossitionChanged for the first time ever.
                CarouselPosition++;
                // Starting at 0, the position steps through 1, 0 and then 1 after the increment
                // below. Each step raises the change handler, and the net result is one page
                // forward.
                CarouselPosition--;

            }

            CarouselPosition++;
        }
    }

    [RelayCommand]
    public void GoToPrevious()
    {
        // Stops at the first page, so the position never goes below 0.
        if (CarouselPosition > 0)
        {
            CarouselPosition--;
        }
    }

    [RelayCommand]
    public async Task LearningDoneAsync()
    {
        // Closes the modal page the same way GoBackAsync does.
        await _navigationService.PopModalAsync();
    }

    [RelayCommand]
    public async Task GoBackAsync()
    {
        await _navigationService.PopModalAsync();
    }

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // Both values must be present. If either is null, nothing is loaded and the carousel keeps
        // its current state.
        parameters.TryGetValue("ProjectID", out string projectID);
        parameters.TryGetValue("SelectedTab", out string selectedTab);

        if(projectID != null && selectedTab != null)
        {
            // A tab name matching none of these three branches loads nothing. The same ID is
            // passed to whichever repository matches the tab.
            if (selectedTab == "GetStarted")
            {
                await LoadProjectDetails(projectID);
            }
            else if (selectedTab == "AdvancedTechnique")
            {
                await LoadAdvancedTechnique(projectID);
            }
            else if (selectedTab == "AdvancedFeature")
            {
                await LoadAdvancedFeature(projectID);
            }
        }

        return;
    }

    [RelayCommand]
    private void VideoTapped(string videoUrl)
    {
        // A null URL is ignored. Otherwise a MediaView is pushed onto the Shell navigation stack
        // without awaiting the push.
        if (videoUrl != null)
        {
            Shell.Current.Navigation.PushAsync(new MediaView(videoUrl, true, true, false));
        }
    }


}
