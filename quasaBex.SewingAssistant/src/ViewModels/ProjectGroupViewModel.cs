/*
 * Lists the projects of one project group for a machine, with localized names and icon paths, and
 * caches the result by request. LoadProjects maps the app's machine ID to the project-reader ID
 * and looks up the group through a provider from the factory. It then applies the fabric filter
 * and awaits an icon path for each project. The arguments of the last completed request are kept,
 * so a repeated call with the same three values returns the existing list without rebuilding it.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;
using Microsoft.Maui.ApplicationModel;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class ProjectGroupViewModel : ViewModelBase
    {
        private readonly ICategoryProviderFactory _categoryProviderFactory;
        private readonly IProjectIconsInS3 _projectIcons;
        [ObservableProperty] private string selectedProjectGroupTabID;

        public string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

        public ObservableRangeCollection<Project> LearningDetails { get; set; } =
            new ObservableRangeCollection<Project>();

        public ProjectGroupViewModel(INavigationService navigationService, ICategoryProviderFactory categoryProviderFactory, IStringLocalization projectReaderStringLocalization,
                                  IAnalytics analytics, IProjectIconsInS3 projectIcons, IPageDialogService dialogService) : base(analytics, navigationService)
        {
            _categoryProviderFactory = categoryProviderFactory;
            _projectIcons = projectIcons;
        }

        (string machineID, string groupId, string fabricFilter)? _learningDetailsCacheKey;
        public async Task<int> LoadProjects(string selectedMachineID, string groupId, string fabricFilter)
        {
            var key = (selectedMachineID, groupId, fabricFilter);
            // Tuple equality compares all three strings by value, so two calls in a row with
            // ("m1", "g2", "cotton") hit the cache on the second call.
            if (key == _learningDetailsCacheKey)
            {
                return LearningDetails.Count;
            }

            LearningDetails.Clear();
            // The key is cleared before rebuilding. If the mapping, the lookup or an icon fetch
            // then throws, the next call does not treat the partial list as cached.
            _learningDetailsCacheKey = null;

            var machineID = Constants.MakeProjectReaderMachineMapping()[selectedMachineID];
            var provider = _categoryProviderFactory.CreateProvider(machineID);
            var category = provider.LookupCategory(groupId);
            var projects = category.GetFilteredProjects(fabricFilter);

            foreach (var p in projects)
            {
                var name = p.GetName(LangCode);
                
                LearningDetails.Add(new Project
                {
                    ID = p.ProjectID,
                    Name = name,
                    ImageSourceOrURI = await _projectIcons.GetPathForIconFile(machineID, p.ProjectID),
                    Machine = selectedMachineID
                });
            }
            // The key is recorded only after every project has been added, so the cache marks a
            // complete list.
            _learningDetailsCacheKey = key;
            return LearningDetails.Count;
        }
    }
}
