/*
 * Loads and shows sewing-machine learning content for the machine chosen in settings. If that
 * machine id is in the project-reader mapping, a category provider built for the mapped id
 * supplies subcategory tabs, names and fabric-filtered project counts; otherwise the learning
 * repository supplies category counts. LoadProjects fills LearningDetails, and LoadProjectDetails
 * loads one learning's JSON steps into LearningSteps for a carousel. GoToNext and GoToPrevious
 * then move that carousel through the shared CarouselPosition and carouselCount fields. Opening a
 * video sets a flag that makes the next LoadProjects call skip reloading, so the list stays as it
 * was on return.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views;
using Newtonsoft.Json;
using System.Globalization;
using System.Text.Json;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class CMProjectCategoryViewModel : ViewModelBase, INavigationParameterReceiver
{
    private readonly ICategoryProviderFactory _categoryProviderFactory;
    private readonly IProjectIconsInS3 _projectIconsInS3;
    private readonly IProjectJOSProvider _projectProvider;
    private readonly ILearningRepository _learningRepository;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Backing field for the detail area's margin, which the load methods switch depending on
    /// whether tabs exist and on viewport size.
    /// </summary>
    private Microsoft.Maui.Thickness _categoryDetailMargin;
    public Microsoft.Maui.Thickness CategoryDetailMargin
    {
        get => _categoryDetailMargin;
        set => SetProperty(ref _categoryDetailMargin, value);
    }

    /// <summary>
    /// Lower-cased two-letter UI language code passed to the provider for localized category names;
    /// a German UI culture gives "de".
    /// </summary>
    public string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

    [ObservableProperty]
    private string _selectedMachineID;

    [ObservableProperty]
    TabModel selectedTab;

    public ObservableRangeCollection<TabModel> Tabs { get; set; } = new ObservableRangeCollection<TabModel>();

    [ObservableProperty]
    private ProjectDetails _selectedProjectDetails;

    [ObservableProperty]
    private bool _loadingCollectionEnabled = true;

    [ObservableProperty]
    private bool _collectionEnabled;
 
    [ObservableProperty]
    private string _projectHeading = "";

    /// <summary>
    /// Whether the selected machine has a project-reader mapping; set by the constructor,
    /// CheckIfIsProjectReaderMachine and LoadProjects.
    /// </summary>
    public bool IsProjectReaderMachine;

    // The parts a PartsView bound to this view model lists, and those selected among them.
    public ObservableRangeCollection<Part> Parts { get; } = new ObservableRangeCollection<Part>();
    public List<Part> SelectedParts { get; } = new List<Part>();
    public event EventHandler<PartModifiedEventArgs> PartsListChanged;
    public event EventHandler<PartModifiedEventArgs> PartIsSelectedChanged;
    public event EventHandler DataLoaded;


    /// <summary>
    /// Takes the machine id from settings once at construction; CheckIfIsProjectReaderMachine
    /// re-reads it later.
    /// </summary>
    public CMProjectCategoryViewModel(INavigationService navigationService, ISettingsService settingsService, IAnalytics analytics
        , ICategoryProviderFactory categoryProviderFactory, IProjectIconsInS3 projectIconsInS3
        , IProjectJOSProvider projectProvider, ILearningRepository learningRepository) :
        base(analytics, navigationService)
    {
        _categoryProviderFactory = categoryProviderFactory;
        _projectIconsInS3 = projectIconsInS3;
        _projectProvider = projectProvider;
        _learningRepository = learningRepository;
        _settingsService = settingsService;
        SelectedMachineID = settingsService.SelectedMachineId;

        // Any exception from building or querying the mapping is logged and treated as a machine
        // without project-reader content.
        try
        {
            if (Constants.MakeProjectReaderMachineMapping().TryGetValue(SelectedMachineID, out var _))
            {
                IsProjectReaderMachine = true;
            }
            else
            {
                IsProjectReaderMachine = false;
            }
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.ToString());
            IsProjectReaderMachine = false;
        }

    }

    /// <summary>
    /// Rebuilds Tabs from the provider's subcategories for categoryId and returns the tab count,
    /// completing synchronously.
    /// </summary>
    public Task<int> LoadSubcategoryTabs(string categoryId)
    {
        Tabs.Clear();

        // The indexer lookup throws for a machine missing from the mapping; the empty catch then
        // leaves Tabs empty, so the method falls through to the no-tabs branch and returns 0.
        try
        {
            var pr_machineID = Constants.MakeProjectReaderMachineMapping()[SelectedMachineID];
            var provider = _categoryProviderFactory.CreateProvider(pr_machineID);
            var subcategories = provider.SubcategoriesForCategory(categoryId);

            foreach (var subcat in subcategories)
            {
                // Only subcategories without projects of their own become tabs.
                if (subcat.ContainsProjects == false)
                {
                    var subcatName = provider.NameOfCategory(subcat.CategoryID, LangCode);
                    Tabs.Add(new TabModel
                    {
                        ID = subcat.CategoryID,
                        TabName = subcatName,
                        Position = 0
                    });
                }
            }
        }
        catch (Exception) { }
        // With no tabs, the selection is cleared and the margin gets top spacing in place of the
        // tab strip.
        if (Tabs.Count == 0)
        {
            SelectedTab = null;
            CategoryDetailMargin = new Microsoft.Maui.Thickness(16, 10, 16, 0);
            return Task.FromResult(0);
        }

        // Tabs present: 16 left and right, no vertical spacing.
        CategoryDetailMargin = new Microsoft.Maui.Thickness(16, 0);
        // Keep the previous selection before it is replaced. The tabs are new instances, so they
        // are matched by TabName. If that name is gone, the first tab is selected.
        var selected = SelectedTab;
        if (selected == null)
        {
            SelectedTab = Tabs.First();
        }
        else
        {
            SelectedTab = Tabs.FirstOrDefault(tab => tab.TabName == selected.TabName) ?? Tabs.First();
        }
        return Task.FromResult(Tabs.Count);
    }

    /// <summary>
    /// Same check as the constructor, but first refreshes SelectedMachineID from settings so a
    /// machine change since construction is picked up.
    /// </summary>
    public bool CheckIfIsProjectReaderMachine()
    {
        SelectedMachineID = _settingsService.SelectedMachineId;
        try
        {
            if (Constants.MakeProjectReaderMachineMapping().TryGetValue(SelectedMachineID, out var _))
            {
                IsProjectReaderMachine = true;
            }
            else
            {
                IsProjectReaderMachine = false;
            }
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.ToString());
            IsProjectReaderMachine = false;
        }
        return IsProjectReaderMachine;
    }

    [ObservableProperty]
    private int categoryCount = 1;

    public ObservableRangeCollection<ProjectCategory> LearningDetails { get; set; } = new ObservableRangeCollection<ProjectCategory>();
    public ObservableRangeCollection<ProjectDetails> LearningSteps { get; set; } = new ObservableRangeCollection<ProjectDetails>();

    /// <summary>
    /// Fills LearningDetails with one ProjectCategory per subcategory or repository category and
    /// returns how many were added, selecting the first.
    /// </summary>
    public async Task<int> LoadProjects(string categoryID, string fabricId)
    {
        // Returning from MediaView leaves the loaded list untouched; the flag is cleared so only
        // the first call after the video is skipped, and 1 is returned rather than a count.
        if (navigatingBackFromVideo)
        {
            navigatingBackFromVideo = false;
            return 1;
        }

        LoadingCollectionEnabled = true;
        CollectionEnabled = false;
        LearningDetails.Clear();

        // Project-reader branch: each subcategory is looked up as a full category and its projects
        // are counted after filtering by fabricId.
        if (Constants.MakeProjectReaderMachineMapping().ContainsKey(SelectedMachineID))
        {
            var pr_machineID = Constants.MakeProjectReaderMachineMapping()[SelectedMachineID];
            var provider = _categoryProviderFactory.CreateProvider(pr_machineID);

            var subcategories = provider.SubcategoriesForCategory(categoryID);
            IsProjectReaderMachine = true;

            foreach (var subcategory in subcategories)
            {
                var category = provider.LookupCategory(subcategory.CategoryID);
                var filteredProjects = category.GetFilteredProjects(fabricId);
                var projectname = provider.NameOfCategory(category.CategoryID, LangCode);

                LearningDetails.Add(new ProjectCategory
                {
                    MachineID = SelectedMachineID,
                    CategoryID = category.CategoryID,
                    Name = projectname,
                    FilteredProjectCount = filteredProjects.Count()
                });
            }
        }
        else
        {
            // Repository branch: only compact viewports keep side margins.
            if (DisplayUtility.ViewportSize != ViewportSize.Compact)
            {
                CategoryDetailMargin = new Microsoft.Maui.Thickness(0, 10, 0, 0);
            }
            else
            {
                CategoryDetailMargin = new Microsoft.Maui.Thickness(16, 10, 16, 0);
            }

            var categoryDetailsList = await _learningRepository.GetCategoryList(SelectedMachineID);
            var projectCategories = new List<ProjectCategory>();

            foreach (var category in categoryDetailsList)
            {
                // Entries without a count or a category string are dropped; the category string
                // serves as both ID and display name.
                if (category.Count.HasValue && !string.IsNullOrEmpty(category.Category))
                {
                    projectCategories.Add(new ProjectCategory
                    {
                        MachineID = SelectedMachineID,
                        CategoryID = category.Category,
                        Name = category.Category,
                        FilteredProjectCount = category.Count.Value
                    });
                }
            }
            // ReplaceRange swaps the whole list in one step; CategoryCount is updated only in this
            // branch.
            LearningDetails.ReplaceRange(projectCategories);
            CategoryCount = LearningDetails.Count; 
        }
        LoadingCollectionEnabled = false;
        CollectionEnabled = true;

        // Setting the selection runs OnSelectedProjectCategoryChanged, which marks the first item
        // IsSelected.
        if (LearningDetails.Count > 0)
        {
            SelectedProjectCategory = LearningDetails.First();
        }
        return LearningDetails.Count;
    }


    [ObservableProperty]
    private Learning _currentlearningDetails;

    /// <summary>
    /// Loads one learning by id, sets the heading and turns its Steps JSON into carousel pages;
    /// returns the step count, or 0 when the learning is not found.
    /// </summary>
    public async Task<int> LoadProjectDetails(string projectID)
    {
        LoadingCollectionEnabled = true;
        var projectDetails = await _learningRepository.GetLearningByID(projectID);

        if (projectDetails == null)
        {
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return 0;
        }

        // Old steps are cleared only after a learning was found, so a missing id keeps the
        // previous steps on screen.
        LearningSteps.Clear();
        CurrentlearningDetails = projectDetails;
        ProjectHeading = projectDetails.Name;
        try
        {
            // Steps is a JSON array of ProjectDetails; parse errors are swallowed by the catch
            // below.
            var steps = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProjectDetails>>(CurrentlearningDetails.Steps);
            if (steps != null && steps.Count > 0)
            {
                LearningSteps.AddRange(steps);
                SelectedProjectDetails = steps.FirstOrDefault();
            }

            CarouselPosition = 0;
            carouselCount = steps != null ? steps.Count : 0;
            // Always starts at page one: five steps give "01 / 05". The progress indicator and
            // Next button appear only with two or more steps.
            CarouselPageNo = "01" + " / " + carouselCount.ToString("D2");
            IsProgressIndicatorVisible = carouselCount > 1;
            NextButtonEnabled = carouselCount > 1;
        }
        catch (Exception) { }


        LoadingCollectionEnabled = false;
        return carouselCount;
    }

    [ObservableProperty]
    private string _carouselPageNo;

    [ObservableProperty]
    private bool _prevButtonEnabled;

    [ObservableProperty]
    private bool _nextButtonEnabled;

    [ObservableProperty]
    private bool _isProgressIndicatorVisible;

    [ObservableProperty]
    private int _carouselPosition;
    /// <summary>
    /// Number of steps in LearningSteps, shared by the load method and both navigation commands.
    /// </summary>
    private int carouselCount;

    [RelayCommand]
    public void GoToNext()
    {
        // Advances one step unless already on the last. The pre-increment updates CarouselPosition
        // before indexing, so with 3 steps at position 0 it shows step index 1 and "02 / 03"; a
        // second call reaches index 2, "03 / 03", and disables Next.
        if (CarouselPosition < carouselCount - 1)
        {
            SelectedProjectDetails = LearningSteps[++CarouselPosition];
            CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");

            PrevButtonEnabled = true;
            if (CarouselPosition < carouselCount - 1)
            {
                NextButtonEnabled = true;
            }

            if (CarouselPosition == carouselCount - 1)
            {
                NextButtonEnabled = false;
            }
        }
    }

    [RelayCommand]
    public void GoToPrevious()
    {
        // Mirror of GoToNext: with 3 steps at position 2 a call moves to index 1 and "02 / 03",
        // enables Next, and Prev turns off only on reaching position 0.
        if (CarouselPosition > 0)
        {
            SelectedProjectDetails = LearningSteps[--CarouselPosition];
            CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
            PrevButtonEnabled = true;
            if (CarouselPosition < carouselCount - 1)
            {
                NextButtonEnabled = true;
            }
            if (CarouselPosition == 0)
            {
                PrevButtonEnabled = false;
            }
        }
    }

    /// <summary>
    /// Set by VideoTapped and consumed by LoadProjects.
    /// </summary>
    private bool navigatingBackFromVideo;

    [RelayCommand]
    async Task VideoTapped(string videoUrl)
    {
        // A null URL does nothing; otherwise the flag is set before the push so the reload
        // triggered on return is suppressed.
        if (videoUrl != null)
        {
            navigatingBackFromVideo = true;
            await Shell.Current.Navigation.PushAsync(new MediaView(videoUrl, true, true));
        }
    }

    [ObservableProperty]
    private ProjectCategory _selectedProjectCategory;

    /// <summary>
    /// Moves the IsSelected mark from the previous category to the new one, so only the assigned
    /// category is marked.
    /// </summary>
    partial void OnSelectedProjectCategoryChanged(ProjectCategory oldValue, ProjectCategory newValue)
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
    /// Only switches the view into its loading state; the parameters are not read here.
    /// </summary>
    Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
    {
        LoadingCollectionEnabled = true;
        CollectionEnabled = false;
        return Task.CompletedTask;
    }
}
