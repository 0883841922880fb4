/*
 * Fills the shared LearningDetails list with Project items for a machine and category from one of
 * three sources, and opens the details page for a chosen item. LoadProjects maps the machine ID,
 * reads projects through the category provider and fetches an icon path for each one. It skips the
 * reload when it is called again with the same arguments. LoadCMProjects and LoadAdvancedFeature
 * read from their repositories, swap the whole list at once and clear the cache key.
 */
using quasaBex.SewingAssistant.Views;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Helpers;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Interfaces;

namespace quasaBex.SewingAssistant.ViewModels;
public class CMProjectGroupViewModel : ViewModelBase
{
    private readonly ICategoryProviderFactory _categoryProviderFactory;
    private readonly IProjectIconsInS3 _projectIcons;
    private readonly ILearningRepository _learningRepository;
    private readonly IAdvancedFeatureRepository _advancedFeatureRepository;
    private readonly INavigationService _navigationService;
    public bool IsProjectReaderMachine;
    public bool IsAdvanceFeatureTab;
	/// <summary>
	/// Computed again on every read from the current UI culture, so a culture change affects names
	/// on later loads; for example, a German UI culture yields "de".
	/// </summary>
	public string LangCode { get
        {
            return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
        } }
    public ObservableRangeCollection<Project> LearningDetails { get; set; } = new ObservableRangeCollection<Project>();
    /// <summary>
    /// Stays null until a LoadProjects call finishes, then holds its arguments so that an identical
    /// repeat call returns the current count without reloading.
    /// </summary>
    private (string machineID, string groupId, string fabricFilter)? _learningDetailsCacheKey;

    public CMProjectGroupViewModel(INavigationService navigationService, ICategoryProviderFactory categoryProviderFactory,IStringLocalization projectReaderStringLocalization,
        IAnalytics analytics,      IProjectIconsInS3 projectIcons,IPageDialogService dialogService, ILearningRepository learningRepository, IAdvancedFeatureRepository advancedFeatureRepository)
        : base(analytics,navigationService)
    {
        _categoryProviderFactory = categoryProviderFactory;
        _projectIcons = projectIcons;
        _learningRepository = learningRepository;
        _advancedFeatureRepository = advancedFeatureRepository;
        _navigationService = navigationService;
    }

    public async Task<int> LoadProjects(string selectedMachineID, string groupId, string fabricFilter)
    {
        
        var cacheKey = (selectedMachineID, groupId, fabricFilter);
        // A null key, as on the first call or after either other loader, never matches, so the
        // list is rebuilt.
        if (cacheKey.Equals(_learningDetailsCacheKey))
            return LearningDetails.Count;
        IsProjectReaderMachine = true;
        LearningDetails.Clear();
        // The key is cleared before loading, so if reading a project or looking up an icon throws
        // partway, the half-filled list is never treated as cached later.
        _learningDetailsCacheKey = null;

        // The incoming machine ID is translated to the ID that the provider and the icon store
        // use, while each item keeps the original ID in Machine.
        var machineID = Constants.MakeProjectReaderMachineMapping()[selectedMachineID];
        var projects = _categoryProviderFactory.CreateProvider(machineID)
            .LookupCategory(groupId)
            .GetFilteredProjects(fabricFilter);
        foreach (var project in projects)
        {
            
            var langcode = (LangCode);
            var name = project.GetName(langcode);
                // Items are added one at a time as each icon path is awaited, instead of in one
                // batch as in the other loaders.
                LearningDetails.Add(new Project()
                {

                    ID = project.ProjectID,
                    Name = name,
                    ImageSourceOrURI = await _projectIcons.GetPathForIconFile(machineID, project.ProjectID),
                    Machine = selectedMachineID
                });
            
        }
        _learningDetailsCacheKey = cacheKey;
        return LearningDetails.Count;
    }

    public async Task<int> LoadCMProjects(string selectedMachineID, string cartegoryId)
    {
        IsProjectReaderMachine = false;
        // The list is about to hold other content, so a following LoadProjects call with its
        // earlier arguments must rebuild it.
        _learningDetailsCacheKey = null;
        var projects = await _learningRepository.GetLearningByMachineIDAndCategoryID(selectedMachineID,cartegoryId);
        List<Project> dataList = new List<Project>();
        foreach (var project in projects)
        {
            dataList.Add(new Project()
            {
                
                ID = project.ID,
                Name = project.Name,
                ImageSourceOrURI = project.ImagePath,
                Machine = selectedMachineID
            });
        }
        // Replaces the whole list at once; an empty result leaves it empty and returns 0.
        LearningDetails.ReplaceRange(dataList);
        return LearningDetails.Count;
    }
    public async Task<int> LoadAdvancedFeature(string selectedMachineID, string cartegoryId)
    {
        _learningDetailsCacheKey = null;
        IsProjectReaderMachine = false;
        var projects = await _advancedFeatureRepository.GetAdvancedFeatureByMachineIDAndCategory(selectedMachineID,cartegoryId);
        List<Project> dataList = new List<Project>();
        foreach (var project in projects)
        {
            dataList.Add(new Project()
            {
                ID = project.ID,
                Name = project.Name,
                ImageSourceOrURI = project.ImagePath,
                Machine = selectedMachineID
            });
        }
        LearningDetails.ReplaceRange(dataList);
        return LearningDetails.Count;
    }


    public async Task GoToProjectDetails(Project project)
    {
            var parameters = new Dictionary<string, object>
            {
                { "ProjectID", project.ID },
                { "SelectedTab", IsAdvanceFeatureTab==true?"AdvancedFeature":"GetStarted"}
            };
              await _navigationService.NavigateAsync(nameof(CategoryProjectDetailsPage),parameters);

            
    }
}
