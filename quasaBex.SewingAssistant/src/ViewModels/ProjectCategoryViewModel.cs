/*
 * Builds the tab strip and the category list for a project category screen of the selected
 * machine. The machine ID is read from settings at construction and translated through the
 * project-reader machine mapping into the ID the category provider factory takes. Both loading
 * methods repeat that translation and then ask the provider for the subcategories of a given
 * category. LoadSubcategoryTabs turns subcategories without projects into tabs and keeps the
 * user's tab selection by name. LoadProjects lists every subcategory with its count of projects
 * that pass the fabric filter. Two flags switch between a loading indicator and the collection,
 * and navigating to the page puts them back into the loading state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using Microsoft.Maui;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class ProjectCategoryViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly ICategoryProviderFactory _categoryProviderFactory;
        private readonly IProjectIconsInS3 _projectIconsInS3;
        private readonly IProjectJOSProvider _projectProvider;

        [ObservableProperty] private string _selectedMachineID;
        [ObservableProperty] private string _selectedFabric;
        [ObservableProperty] private TabModel selectedTab;
        [ObservableProperty] private string selectedMainCategoryTabID;
        private Thickness _categoryDetailMargin;
        public Thickness CategoryDetailMargin
        {
            get => _categoryDetailMargin;
            set => SetProperty(ref _categoryDetailMargin, value);
        }
        /// <summary>
        /// Lower-cased two-letter code of the current UI culture, passed to the provider to request
        /// localized category names; for example, a German UI gives "de".
        /// </summary>
        public string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

        public ObservableRangeCollection<TabModel> Tabs { get; set; } = new ObservableRangeCollection<TabModel>();
        /// <summary>
        /// These two flags are always set together in opposite states: true and false while
        /// loading, false and true when loading is done.
        /// </summary>
        [ObservableProperty] private bool _loadingCollectionEnabled = true;
        [ObservableProperty] private bool _collectionEnabled;
        public ObservableRangeCollection<ProjectCategory> LearningDetails { get; set; } =
            new ObservableRangeCollection<ProjectCategory>();

        public ProjectCategoryViewModel(INavigationService navigationService, ISettingsService settingsService,
                                  IAnalytics analytics, ICategoryProviderFactory categoryProviderFactory,
                                  IProjectIconsInS3 projectIconsInS3, IProjectJOSProvider projectProvider) : base(analytics, navigationService)
        {
            _categoryProviderFactory = categoryProviderFactory;
            _projectIconsInS3 = projectIconsInS3;
            _projectProvider = projectProvider;
            SelectedMachineID = settingsService.SelectedMachineId;
        }

        /// <summary>
        /// Rebuilds Tabs from scratch and returns how many tabs there are, adjusting the selection
        /// and the detail margin to match.
        /// </summary>
        public async Task<int> LoadSubcategoryTabs(string categoryId)
        {
            Tabs.Clear();
            // Any exception from the mapping, provider or naming steps is swallowed. Tabs then
            // keeps whatever was added before the failure, and an empty result takes the zero-tab
            // path below.
            try
            {
                var mapping = Constants.MakeProjectReaderMachineMapping();
                var machineId = mapping[SelectedMachineID];
                var provider = _categoryProviderFactory.CreateProvider(machineId);
                var subcategories = provider.SubcategoriesForCategory(categoryId);
                foreach (var subcategory in subcategories)
                {
                    // Only subcategories flagged as not containing projects become tabs, and every
                    // tab gets Position 0.
                    if (!subcategory.ContainsProjects)
                    {
                        var name = provider.NameOfCategory(subcategory.CategoryID, LangCode);
                        Tabs.Add(new TabModel { ID = subcategory.CategoryID, TabName = name, Position = 0 });
                    }
                }
            }
            catch (Exception) { }
            // With no tabs, the selection is cleared and the detail margin gets a top of 10.
            // Otherwise the margin is 16 horizontally and 0 vertically.
            if (Tabs.Count == 0)
            {
                SelectedTab = null;
                CategoryDetailMargin = new Thickness(16, 10, 16, 0);
                return 0;
            }
            else
            {
                CategoryDetailMargin = new Thickness(16, 0);
            }

            // The previous selection is matched by TabName rather than by reference, because every
            // TabModel was just recreated. For example, a tab named "Basics" is selected again if
            // the new list still has a tab with that name.
            var current = SelectedTab;
            if (current == null)
            {
                SelectedTab = Tabs.First();
            }
            else
            {
                // If no tab has the old name, the first tab is selected.
                SelectedTab = Tabs.FirstOrDefault(tab => tab.TabName == current.TabName) ?? Tabs.First();
            }

            return Tabs.Count;
        }

        /// <summary>
        /// Fills LearningDetails with one entry per subcategory of categoryID and returns the entry
        /// count.
        /// </summary>
        public async Task<int> LoadProjects(string categoryID, string fabricId)
        {
            LoadingCollectionEnabled = true;
            CollectionEnabled = false;

            LearningDetails.Clear();

            
            // For a machine ID missing from the mapping, the lookup is skipped, the list stays
            // empty, the method returns 0 and the loading state is still cleared.
            if (Constants.MakeProjectReaderMachineMapping().ContainsKey(SelectedMachineID))
            {
                var mapping = Constants.MakeProjectReaderMachineMapping();
                var provider = _categoryProviderFactory.CreateProvider(mapping[SelectedMachineID]);
                var subcategories = provider.SubcategoriesForCategory(categoryID);
                foreach (var subcategory in subcategories)
                {
                    var category = provider.LookupCategory(subcategory.CategoryID);
                    // The count includes only projects that pass the filter for fabricId. Unlike
                    // the tabs, subcategories are listed here whether or not they contain
                    // projects.
                    var filteredProjects = category.GetFilteredProjects(fabricId);
                    var name = provider.NameOfCategory(category.CategoryID, LangCode);
                    LearningDetails.Add(new ProjectCategory { MachineID = SelectedMachineID, CategoryID = category.CategoryID, Name = name, FilteredProjectCount = filteredProjects.Count() });
                }
            }

            LoadingCollectionEnabled = false;
            CollectionEnabled = true;

            return LearningDetails.Count;
        }

        /// <summary>
        /// Puts the page back into the loading state on each navigation to it.
        /// </summary>
        async Task INavigationParameterReceiver.OnNavigatedTo(System.Collections.Generic.Dictionary<string, object> parameters)
        {
            LoadingCollectionEnabled = true;
            CollectionEnabled = false;
        }
    }
}
