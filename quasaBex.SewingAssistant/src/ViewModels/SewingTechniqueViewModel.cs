/*
 * Drives the sewing-technique screen. It loads the categories for the selected machine, fills
 * TechniqueDetails with basic and advanced techniques filtered by category or by fabric, and pages
 * through the steps of one advanced technique. Category taps go through CategoryTap into
 * LoadProjects, which picks category mode or fabric mode from its arguments. When Basic Sewing is
 * tapped and no fabric is chosen yet, the FabricSwitchTapped event hands control to its subscriber
 * instead. LoadCategories must run before SetSelectedCategory or SetCategory, because both look up
 * entries in SewingCategories. LoadProjectDetails fills LearningSteps and the carousel counters
 * that NextTapped and PreviousTapped then move through.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.Walkthrough;
using Newtonsoft.Json;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class SewingTechniqueViewModel : ViewModelBase
{
    #region Member Variables

    readonly ITechniqueRepository _techniqueRepository;
    /// <summary>
    /// Supplies categories, advanced techniques and their step data; _techniqueRepository supplies
    /// the basic techniques.
    /// </summary>
    readonly IAdvancedTechniqueRepository _advancedTechniqueRepository;
    readonly IWalkthroughPreference _walkthroughPreference;
    readonly ISettingsService _settingsService;
    readonly INavigationService _navigationService;
    readonly SAII18n _sAI18N;

    #endregion

    #region Properties and Other Members

    /// <summary>
    /// The expression-bodied getter builds a new command object each time the property is read; the
    /// tapped CategoryDetail arrives as the command parameter.
    /// </summary>
    public ICommand CategoryTapped => new AsyncRelayCommand<CategoryDetail>(CategoryTap);

    /// <summary>
    /// Raised by CategoryTap when Basic Sewing is chosen but no fabric is selected, so a subscriber
    /// can obtain one before techniques are loaded.
    /// </summary>
    public EventHandler<EventArgs> FabricSwitchTapped;
    [ObservableProperty] private bool _isSewingSelected = true;

    [ObservableProperty] private bool _loadingCollectionEnabled = true;

    /// <summary>
    /// Machine whose categories are held in SewingCategories; LoadCategories compares against it to
    /// skip a reload.
    /// </summary>
    [ObservableProperty] string selectedMachineID;

    [ObservableProperty] CategoryDetail selectedCategory;

    /// <summary>
    /// Fabric filter used for Basic Sewing; set by LoadProjects and cleared by
    /// ResetCategorySelection.
    /// </summary>
    [ObservableProperty] SelectionData selectedFabric;

    [ObservableProperty] bool isCoachMarkVisible;

    [ObservableProperty] bool isFabricVisble;

    [ObservableProperty] bool isSewingProjectVisible;

    [ObservableProperty] bool collectionEnabled;

    [ObservableProperty] string projectHeading = "";

    [ObservableProperty] AdvancedTechnique currentlearningDetails;

    [ObservableProperty] ProjectDetails selectedProjectDetails;

    [ObservableProperty] string carouselPageNo;

    [ObservableProperty] bool nextButtonEnabled = true;

    [ObservableProperty] bool nextButtonVisible = true;

    [ObservableProperty] bool isProgressIndicatorVisible;

    [ObservableProperty] bool isFooterVisible;

    [ObservableProperty] int carouselPosition;

    [ObservableProperty] bool prevLessonEnabled;

    [ObservableProperty] Technique selectedTechnique;

    /// <summary>
    /// Number of steps in LearningSteps, set by LoadProjectDetails; the navigation methods keep
    /// CarouselPosition between 0 and carouselCount - 1.
    /// </summary>
    int carouselCount;

    /// <summary>
    /// Category in effect before the latest CategoryTap or SetSelectedCategory, kept so
    /// RevertCategory can restore it; null means no category was selected.
    /// </summary>
    CategoryDetail PreviousSelectedCategory;

    public ICommand GoToNext => new AsyncRelayCommand(NextTapped);

    public ICommand GoToPrevious => new AsyncRelayCommand(PreviousTapped);

    public ICommand RevertToSewing => new AsyncRelayCommand(SewingTapped);

    public ObservableRangeCollection<Technique> TechniqueDetails { get; set; } = new();

    public ObservableRangeCollection<CoachMarkItem> SewingCoachMarks { get; set; } = new();

    public ObservableRangeCollection<CategoryDetail> SewingCategories { get; set; } = new();

    public ObservableRangeCollection<AdvancedTechnique> LearningDetails { get; set; } = new();

    public ObservableRangeCollection<ProjectDetails> LearningSteps { get; set; } = new();

    #endregion


    #region Constructors

    /// <summary>
    /// The coach mark is shown only while the stored walkthrough flag is false, and on compact
    /// viewports the fabric panel starts hidden.
    /// </summary>
    public SewingTechniqueViewModel(INavigationService navigationService, ISettingsService settingsService,
        ITechniqueRepository techniqueRepository, IAdvancedTechniqueRepository advancedTechniqueRepository, IAnalytics analytics, ISewingWalkthrough sewingWalkthrough,
        IWalkthroughPreference walkthroughPreference, SAII18n sAI18N) : base(analytics, navigationService)
    {
        _techniqueRepository = techniqueRepository;
        _advancedTechniqueRepository = advancedTechniqueRepository;
        SelectedMachineID = settingsService.SelectedMachineId;
        _navigationService = navigationService;
        SewingCoachMarks.ReplaceRange(sewingWalkthrough.SewingCoachMarks);
        _walkthroughPreference = walkthroughPreference;
        IsCoachMarkVisible = !walkthroughPreference.SewingWalkthrough;
        _settingsService = settingsService;
        _sAI18N = sAI18N;
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            IsFabricVisble = false;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Clears the IsSelected flag on the category being replaced and sets it on the new one, so the
    /// highlight follows SelectedCategory.
    /// </summary>
    partial void OnSelectedCategoryChanged(CategoryDetail oldValue, CategoryDetail newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }

        if (newValue != null)
        {
            newValue.IsSelected = true;
        }
    }

    /// <summary>
    /// Moves one step forward. Example with five steps at position 1: the position becomes 2, the
    /// label reads "03 / 05" and Next stays enabled; two more taps reach position 4, where Next is
    /// disabled. At the last step a tap does nothing.
    /// </summary>
    private Task NextTapped()
    {
        if (CarouselPosition < carouselCount - 1)
        {
            // The pre-increment updates CarouselPosition before indexing, so the shown step and
            // the position always match.
            SelectedProjectDetails = LearningSteps[++CarouselPosition];
            CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
            PrevLessonEnabled = true;
            if (CarouselPosition < carouselCount - 1)
            {
                NextButtonEnabled = true;
            }

            if (CarouselPosition == carouselCount - 1)
            {
                NextButtonEnabled = false;
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirror of NextTapped: after stepping back the position is below the last index, so Next is
    /// re-enabled, and Previous is disabled once position 0 is reached.
    /// </summary>
    private Task PreviousTapped()
    {
        if (CarouselPosition > 0)
        {
            SelectedProjectDetails = LearningSteps[--CarouselPosition];
            CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
            PrevLessonEnabled = true;
            if (CarouselPosition < carouselCount - 1)
            {
                NextButtonEnabled = true;
            }

            if (CarouselPosition == 0)
            {
                PrevLessonEnabled = false;
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Leaves the project detail view and returns to the unfiltered list of all categories.
    /// </summary>
    private Task SewingTapped()
    {
        IsSewingProjectVisible = false;
        ResetCategorySelection();

        return Task.CompletedTask;
    }

    private async Task CategoryTap(CategoryDetail selectedCategory)
    {
        IsProgressIndicatorVisible = false;
        // Saved before anything changes so RevertCategory can undo this tap.
        PreviousSelectedCategory = SelectedCategory;
        
        if (selectedCategory != null)
        {
            IsSewingSelected = false;
            SelectedCategory = selectedCategory;
            SelectedCategory.IsSelected = true;
        }
        
        // A null tap also takes this branch, since null differs from "Basic Sewing"; LoadProjects
        // then falls into fabric mode and returns 0 if no fabric is chosen.
        if (selectedCategory?.DefaultCategory != "Basic Sewing")
        {
            IsFabricVisble = false;
            await LoadProjects(_settingsService.SelectedMachineId, null, selectedCategory);
        }
        else
        {
            if (DisplayUtility.ViewportSize != ViewportSize.Compact && SelectedFabric != null)
            {
                IsFabricVisble = true;
            }

            // Basic Sewing lists techniques per fabric, so it loads directly only when a fabric is
            // already chosen; otherwise loading waits for the FabricSwitchTapped subscriber.
            if(SelectedFabric != null)
            {
                await LoadProjects(_settingsService.SelectedMachineId, SelectedFabric);
            }
            else
            {
                FabricSwitchTapped?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Restores the category saved by CategoryTap or SetSelectedCategory; with nothing saved it
    /// returns to the sewing view with no category.
    /// </summary>
    public void RevertCategory()
    {
        if (PreviousSelectedCategory != null)
        {
            SelectedCategory = PreviousSelectedCategory;
            SelectedCategory.IsSelected = true;
        }
        else
        {
            SelectedCategory = null;
            IsSewingSelected = true;
        }
    }

    /// <summary>
    /// Clears category, fabric and the saved previous category, then reloads every category's
    /// techniques for the machine; the reload is skipped while no machine ID is known. Being async
    /// void, callers cannot await the reload.
    /// </summary>
    public async void ResetCategorySelection()
    {
        if (SelectedCategory != null)
        {
            SelectedCategory.IsSelected = false;
        }

        SelectedCategory = null;
        SelectedFabric = null;
        PreviousSelectedCategory = null;
        IsSewingSelected = true;
        IsFabricVisble = false;
        if (SelectedMachineID != null)
        {
            await LoadProjectsForAllCategories(SelectedMachineID);
        }
    }

    /// <summary>
    /// The name must match a Category in SewingCategories, otherwise First throws; a null name
    /// changes nothing except the saved previous category.
    /// </summary>
    public async Task SetSelectedCategory(string selectedCategory)
    {
        PreviousSelectedCategory = SelectedCategory;

        if (selectedCategory != null)
        {
            SelectedCategory =
                SewingCategories.First(category => category.Category == selectedCategory);
            SelectedCategory.IsSelected = true;
            IsSewingSelected = false;
            await LoadProjectsForSelectedCategory();
        }
    }

    /// <summary>
    /// Selects the Basic Sewing entry that LoadCategories adds, so it must run after categories are
    /// loaded; it loads no techniques itself.
    /// </summary>
    public void SetCategory()
    {
        SelectedCategory =
            SewingCategories.First(category => category.DefaultCategory == "Basic Sewing");
        SelectedCategory.IsSelected = true;
        IsSewingSelected = false;
    }

    [RelayCommand]
    public void CoachMarkDismissed()
    {
        // Persisting the flag makes the constructor hide the coach mark on later visits.
        _walkthroughPreference.SewingWalkthrough = true;
        IsCoachMarkVisible = false;
    }

    /// <summary>
    /// Returns 0 without querying when this machine's categories are already loaded; after a reload
    /// it returns the category count.
    /// </summary>
    public async Task<int> LoadCategories(string selectedMachineID)
    {
        if (SelectedMachineID == selectedMachineID && SewingCategories.Count > 0)
        {
            return 0;
        }
        

        var categories = await _advancedTechniqueRepository.GetCategoryListByMachineID(selectedMachineID);
        // The Basic Sewing entry gets a localized label but keeps the fixed DefaultCategory key
        // that the rest of this class compares against.
        categories.Add(new CategoryDetail()
        {
            Category= _sAI18N.GetString2(LanguageKeys.sewing_assisatant_basic_sewing),
            DefaultCategory = "Basic Sewing"
        });

        // DistinctBy keeps the first entry per key, so a Basic Sewing category already returned by
        // the repository wins over the one appended above; sorting is by the key, not by the
        // localized label.
        categories = categories.DistinctBy(category => category.DefaultCategory).OrderBy(category => category.DefaultCategory).ToList();

        SewingCategories.ReplaceRange(categories);
        SelectedMachineID = selectedMachineID;
        return SewingCategories.Count;
    }

    public async Task<int> LoadProjectsForSelectedCategory()
    {
        // Takes the machine from settings rather than from SelectedMachineID.
        return await LoadProjects(_settingsService.SelectedMachineId, null, SelectedCategory);
    }

    /// <summary>
    /// Lists basic techniques first and advanced ones after, marking the latter IsAdvanced and,
    /// unlike LoadProjects, copying each Category.
    /// </summary>
    public async Task<int> LoadProjectsForAllCategories(string selectedMachineID)
    {
        TechniqueDetails.Clear();
        var techniques = await _techniqueRepository.GetTechniqueByMachineID(selectedMachineID);
        var advancedTechniques = await _advancedTechniqueRepository.GetAdvancedTechniqueByMachineID(selectedMachineID);

        foreach (var technique in techniques)
        {
            TechniqueDetails.Add(new Technique()
            {
                ID = technique.ID,
                Name = technique.Name,
                Image = technique.Image,
                Description = technique.Description,
                FontIconName = technique.FontIconName,
                Category = technique.Category
            });
        }

        foreach (var technique in advancedTechniques)
        {
            TechniqueDetails.Add(new Technique()
            {
                ID = technique.ID,
                Name = technique.Name,
                Image = technique.Image,
                Description = technique.Description,
                FontIconName = technique.FontIconName,
                IsAdvanced = true,
                Category = technique.Category
            });
        }

        return TechniqueDetails.Count;
    }

    /// <summary>
    /// Category mode applies when no fabric filter is passed and a category is given; otherwise the
    /// list is filtered by SelectedFabric. A passed fabric takes precedence over a category and
    /// replaces SelectedFabric. Returns the number of techniques listed.
    /// </summary>
    public async Task<int> LoadProjects(string selectedMachineID, SelectionData fabricFilter = null,
        CategoryDetail category = null)
    {
        // Resets the carousel controls because any previously opened project is no longer shown.
        IsSewingProjectVisible = false;
        IsProgressIndicatorVisible = false;
        PrevLessonEnabled = false;
        NextButtonEnabled = true;
        if (fabricFilter != null)
        {
            SelectedFabric = fabricFilter;
        }

        SelectedMachineID = selectedMachineID;
        TechniqueDetails.Clear();

        var categoryName = category?.DefaultCategory;

        if (fabricFilter == null && categoryName != null)
        {
            IsFabricVisble = false;
            SelectedCategory = category;
            // Basic Sewing is the only category that also lists the basic techniques; every
            // category then gets its own advanced techniques.
            if (categoryName == "Basic Sewing")
            {
                var techniques = await _techniqueRepository.GetTechniqueByMachineID(selectedMachineID);

                foreach (var technique in techniques)
                {
                    TechniqueDetails.Add(new Technique()
                    {
                        ID = technique.ID,
                        Name = technique.Name,
                        Image = technique.Image,
                        Description = technique.Description,
                        FontIconName = technique.FontIconName,
                    });
                }
            }

            var advancedTechniques =
                await _advancedTechniqueRepository.GetAdvancedTechniqueByMachineIDAndCategory(selectedMachineID,
                    categoryName);
            foreach (var technique in advancedTechniques)
            {
                TechniqueDetails.Add(new Technique()
                {
                    ID = technique.ID,
                    Name = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description,
                    FontIconName = technique.FontIconName,
                    IsAdvanced = true
                });
            }
        }
        else
        {
            // Fabric mode can reuse an earlier fabric; with none, the list stays empty and 0 is
            // returned.
            if (SelectedFabric == null)
            {
                return 0;
            }

            var techniques =
                await _techniqueRepository.GetTechniqueByMachineIDAndFabricID(selectedMachineID, SelectedFabric.ID);

            // Advanced techniques of the Basic Sewing category are appended after the fabric
            // matches and are not filtered by fabric.
            var advancedTechniques =
                await _advancedTechniqueRepository.GetAdvancedTechniqueByMachineIDAndCategory(selectedMachineID,
                    "Basic Sewing");

            foreach (var technique in techniques)
            {
                TechniqueDetails.Add(new Technique()
                {
                    ID = technique.ID,
                    Name = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description,
                    FontIconName = technique.FontIconName,
                });
            }

            if (DisplayUtility.ViewportSize != ViewportSize.Compact)
            {
                IsFabricVisble = true;
            }
            
            foreach (var technique in advancedTechniques)
            {
                TechniqueDetails.Add(new Technique()
                {
                    ID = technique.ID,
                    Name = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description,
                    FontIconName = technique.FontIconName,
                    IsAdvanced = true
                });
            }
        }

        return TechniqueDetails.Count;
    }

    /// <summary>
    /// Loads one advanced technique and turns its Steps JSON into LearningSteps for the carousel;
    /// returns the step count, or 0 when the ID is not found. The two collection flags bracket the
    /// load so the view can show a loading state.
    /// </summary>
    public async Task<int> LoadProjectDetails(string projectID)
    {
        LoadingCollectionEnabled = true;
        CollectionEnabled = false;
        var learningDetails =
            await _advancedTechniqueRepository.GetAdvancedTechniqueByID(projectID);

        if (learningDetails == null)
        {
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return 0;
        }

        LearningSteps.Clear();
        CurrentlearningDetails = learningDetails;
        ProjectHeading = learningDetails.Name;

        try
        {
            // Steps holds a JSON array of ProjectDetails; a JSON null yields a null list, which is
            // treated below as zero steps.
            var stepList = JsonConvert.DeserializeObject<List<ProjectDetails>>(CurrentlearningDetails.Steps);

            if (stepList is {Count: > 0})
            {
                LearningSteps.AddRange(stepList);
                SelectedProjectDetails = stepList.FirstOrDefault();
            }

            CarouselPosition = 0;
            carouselCount = stepList?.Count ?? 0;
            // For example, three steps give "01 / 03"; the progress indicator and Next appear only
            // when there is more than one step.
            CarouselPageNo = 1.ToString("D2") + " / " + carouselCount.ToString("D2");
            IsProgressIndicatorVisible = carouselCount > 1;
            NextButtonEnabled = carouselCount > 1;
        }
        catch (Exception)
        {
        }

        IsFooterVisible = true;
        LoadingCollectionEnabled = false;
        CollectionEnabled = true;
        return carouselCount;
    }

    /// <summary>
    /// A null URL is ignored; otherwise a MediaView is pushed onto the current Shell navigation
    /// stack without awaiting it.
    /// </summary>
    [RelayCommand]
    private void VideoTapped(string videoUrl)
    {
        if (videoUrl != null)
        {
            Shell.Current.Navigation.PushAsync(new MediaView(videoUrl, true, true, false));
        }
    }

    public async Task GoToProjectDetails(Technique technique)
    {
        // The details page receives the technique ID as ProjectID and opens on its
        // AdvancedTechnique tab.
        var parameters = new Dictionary<string, object>
        {
            {"ProjectID", technique.ID }, {"SelectedTab", "AdvancedTechnique"  }
        };

        await _navigationService.NavigateAsync("CategoryProjectDetailsPage", parameters);
    }

    #endregion
}
