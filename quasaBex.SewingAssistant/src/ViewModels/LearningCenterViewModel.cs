/*
 * Builds the learning center screen for the selected machine: its tabs and tiles, an optional
 * technique list and the first-run coach marks. LoadTabs checks whether the machine id maps to a
 * project-reader machine. If it does, the tabs come from that machine's top-level categories plus
 * a vault entry; if not, they come from the fabric, learning and advanced-feature repositories.
 * Tabs and Tiles are built side by side and replaced together, and the previous selection is
 * restored by tab name. LoadTechniques fills TechniqueDetails only for non-compact viewports, and
 * coach mark visibility is decided once in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Walkthrough;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class LearningCenterViewModel : ViewModelBase
    {
        /// <summary>
        /// Read fresh on each access, so category names follow the UI culture at call time; a
        /// German UI yields "de".
        /// </summary>
        public string LangCode
        {
            get
            {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
            }
        }

        readonly IFabricRepository _fabricRepository;
        readonly ILearningRepository _learningRepository;
        readonly ITechniqueRepository _techniqueRepository;
        readonly IAdvancedTechniqueRepository _advancedTechniqueRepository;
        readonly IAdvancedFeatureRepository _advancedFeatureRepository;
        readonly ICategoryProviderFactory _categoryProviderFactory;
        readonly IStringLocalization _stringLocalization;
        readonly IProjectInformationProvider _projectInformationProvider;
        readonly SAII18n _sAII18N;
        private readonly SewingAssistant.Walkthrough.ISewingWalkthrough _sewingWalkthrough;
        private readonly IWalkthroughPreference _walkthroughPreference;

        /// <summary>
        /// LoadTabs reselects this by TabName after rebuilding Tabs, since the TabModel instances
        /// are recreated on each load.
        /// </summary>
        [ObservableProperty]
        TabModel selectedTab;

        [ObservableProperty]
        bool _isCoachMarkVisible;

        /// <summary>
        /// A plain field, so the UI is not notified when LoadTabs changes it.
        /// </summary>
        public bool IsProjectReaderMachine;

        /// <summary>
        /// Set only for non-project-reader machines; a project-reader load leaves the previous
        /// value in place.
        /// </summary>
        public bool IsMultipleCategoryAvailable;

        public ObservableRangeCollection<TabModel> Tabs { get; set; } = new ();
        /// <summary>
        /// Holds the same entries as Tabs in the same order; the tile copies carry the font icons.
        /// </summary>
        public ObservableRangeCollection<TabModel> Tiles { get; set; } = new ();
        
        public ObservableRangeCollection<Technique> TechniqueDetails { get; set; } = new ();    
        
        public ObservableRangeCollection<CoachMarkItem> LearningCenterCoachMarks { get; set; } = new ObservableRangeCollection<CoachMarkItem>();

        public LearningCenterViewModel(
            INavigationService navigationService,
            IAnalytics analytics,
            ISettingsService settingsService,
            ILearningRepository learningRepository,
            ICategoryProviderFactory categoryProviderFactory,
            IProjectInformationProvider projectInformationProvider,
            IFabricRepository fabricRepository,
            ITechniqueRepository techniqueRepository,
            IAdvancedTechniqueRepository advancedTechniqueRepository,
            IAdvancedFeatureRepository advancedFeatureRepository,
            IStringLocalization stringLocalization,
            SAII18n sAII18N,
            ISewingWalkthrough sewingWalkthrough,
            IWalkthroughPreference walkthroughPreference
            ) : base(analytics, navigationService)
        {
            _fabricRepository = fabricRepository;
            _learningRepository = learningRepository;
            _categoryProviderFactory = categoryProviderFactory;
            _stringLocalization = stringLocalization;
            _techniqueRepository = techniqueRepository;
            _advancedTechniqueRepository = advancedTechniqueRepository;
            _advancedFeatureRepository = advancedFeatureRepository;
            _projectInformationProvider = projectInformationProvider;
            _sAII18N = sAII18N;

            _sewingWalkthrough = sewingWalkthrough;
            // Copied once at construction; later changes to the walkthrough's list are not picked
            // up.
            LearningCenterCoachMarks.ReplaceRange(_sewingWalkthrough.LearningCenterCoachMarks);
            _walkthroughPreference = walkthroughPreference;
            // Shown only while the walkthrough has not been dismissed and the machine does not map
            // to a project-reader id.
            IsCoachMarkVisible = !walkthroughPreference.LearningCenterWalkthrough && !IsJoyOs(settingsService.SelectedMachineId);
            // The walkthrough is marked as seen only when it is dismissed (CoachMarkDismissed), so a
            // tour hidden for a project-reader machine still shows on other machines.
        }

        /// <summary>
        /// True only when the id has a non-empty project-reader mapping; a missing or empty
        /// mapping, or any exception from building or querying the mapping, gives false.
        /// </summary>
        public bool IsJoyOs(string machineId)
        {
            var projectReaderMachineId = string.Empty;
            try
            {
                if (Constants.MakeProjectReaderMachineMapping().TryGetValue(machineId, out var mapping))
                {
                    projectReaderMachineId = mapping;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
            return !String.IsNullOrEmpty(projectReaderMachineId);
        }

        [RelayCommand]
        public void CoachMarkDismissed()
        {
            // The preference is set before hiding, so the tour does not come back on the next
            // construction.
            _walkthroughPreference.LearningCenterWalkthrough = true;
            IsCoachMarkVisible = false;
        }

        /// <summary>
        /// Load the tabs of the current machine
        /// </summary>
        public async Task<int> LoadTabs(string machineId)
        {
            // Returns the category count (vault excluded) for project-reader machines, fabrics
            // plus learning entries otherwise, and 0 for an empty id or when an exception hits
            // before the count is set.
            var projectCount = 0;
            var tabs = new List<TabModel>();
            var tiles = new List<TabModel>();
            // Captured before the collections are replaced so the selection can be matched by name
            // afterwards.
            var selected = SelectedTab;

            if (String.IsNullOrEmpty(machineId))
            {
                SelectedTab = null;
                Tabs.ReplaceRange(tabs);
                Tiles.ReplaceRange(tiles);
                return projectCount;
            }

            try
            {
                // A mapping failure is logged and the machine is then treated as a regular one.
                string projectReaderMachineId = null;
                try
                {
                    if (Constants.MakeProjectReaderMachineMapping().TryGetValue(machineId, out var mapping))
                    {
                        projectReaderMachineId = mapping;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                if (!string.IsNullOrEmpty(projectReaderMachineId))
                {
                    IsProjectReaderMachine = true;
                    var categoryProvider = _categoryProviderFactory.CreateProvider(projectReaderMachineId);
                    // An empty parent id asks for the top-level categories.
                    var categories = categoryProvider.SubcategoriesForCategory("");
                    foreach (var category in categories)
                    {
                        var categoryName = categoryProvider.NameOfCategory(category.CategoryID, LangCode);
                        var categoryIcon = _projectInformationProvider.IconForCategoryIDOrNull(category.CategoryID, categoryName);

                        tabs.Add(new TabModel() { ID = category.CategoryID, TabName = categoryName, Position = 0, TabImage = categoryIcon});

                        tiles.Add(new TabModel() { ID = category.CategoryID, TabName = categoryName, Position = 0, TabImage = categoryIcon});
                    }

                    // add vault tab
                    var translatedString = _stringLocalization.GetTranslatedStringFromKey("pr_vault_category_title", null);
                    // The vault entry is always appended last with ID "0"; only its tile gets an
                    // icon.
                    tabs.Add(new TabModel() { ID = "0", TabName = translatedString, Position = 0});
                    tiles.Add(new TabModel() { ID = "0", TabName = translatedString, Position = 0, TabImage = FontIcons.Vault_24});

                    projectCount = categories.Count();
                }
                else
                {
                    IsProjectReaderMachine = false;
                    selected = SelectedTab;

                    // get available lists
                    if (!String.IsNullOrEmpty(machineId))
                    {
                        var fabrics = await _fabricRepository.GetFabricsByMachineID(machineId);
                        var learn = await _learningRepository.GetLearningByMachineID(machineId);
                        var adv = await _advancedFeatureRepository.GetAdvancedFeatureByMachineID(machineId);

                        // Positions are fixed per kind, not renumbered, so a machine with only
                        // learning and advanced entries gets positions 1 and 2.
                        if (fabrics.Count > 0)
                        {
                            tabs.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_sewing_assistant_tab_title), Position = 0 });

                            tiles.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_sewing_assistant_tab_title), TabImage = FontIcons.Stitch_24, Position = 0 });
                        }

                        if (learn.Count > 0)
                        {
                            tabs.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_getstarted_tab_title), Position = 1 });

                            tiles.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_getstarted_tab_title), TabImage = FontIcons.Getting_started_24, Position = 1 });
                        }

                        if (adv.Count > 0)
                        {
                            tabs.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_advanced_feature_tab_title), Position = 2 });

                            tiles.Add(new TabModel() { TabName = _sAII18N.GetString2(LanguageKeys.sewing_assistant_advanced_feature_tab_title), TabImage = FontIcons.Features_24, Position = 2 });
                        }

                        // True only for more than one category; zero or one gives false.
                        if ((await _learningRepository.GetCategoryList(machineId)).Count > 1)
                        {
                            IsMultipleCategoryAvailable = true;
                        }
                        else
                        {
                            IsMultipleCategoryAvailable = false;
                        }

                        // Advanced features add tabs but are not counted.
                        projectCount = fabrics.Count + learn.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                // Partial results are still published. If GetCategoryList throws, the three
                // repository tabs appear, the count stays 0, and IsMultipleCategoryAvailable keeps
                // its old value.
                Console.WriteLine(ex.ToString());
            }

            Tabs.ReplaceRange(tabs);
            Tiles.ReplaceRange(tiles);
            
            if (selected == null)
            {
                SelectedTab = Tabs.FirstOrDefault();
            }
            else
            {
                // If no new tab has the old name, SelectedTab becomes null rather than the first
                // tab.
                SelectedTab = Tabs.FirstOrDefault(tab => tab.TabName == selected.TabName);
            }

            return projectCount;
        }

        public async Task<int> LoadTechniques(string machineId)
        {
            // On compact viewports this returns 0 and leaves TechniqueDetails as it was.
            if (quasaBex.App.Shared.Utility.DisplayUtility.ViewportSize != quasaBex.App.Shared.Utility.ViewportSize.Compact)
            {
                string projectReaderMachineId = null;
                try
                {
                    if (Constants.MakeProjectReaderMachineMapping().TryGetValue(machineId, out var mapping))
                    {
                        projectReaderMachineId = mapping;
                    }
                }
                catch
                {
                    // Unlike LoadTabs, a mapping failure here stops the load without touching
                    // TechniqueDetails.
                    return 0;
                }

                if (!string.IsNullOrEmpty(projectReaderMachineId))
                {
                    // Project-reader machines show no techniques, so any list from an earlier
                    // machine is cleared.
                    TechniqueDetails.Clear();
                    return 0;
                }

                var techniques = await _techniqueRepository.GetTechniqueByMachineID(machineId);
                var advTechniques = await _advancedTechniqueRepository.GetAdvancedTechniqueByMachineID(machineId);

                // Basic techniques keep the default IsAdvanced and carry no Category.
                var newTechs = techniques.Select(technique => new Technique
                {
                    ID = technique.ID,
                    Name = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description,
                    FontIconName = technique.FontIconName,
                }).ToList();

                var oldtechniques = advTechniques.Select(technique => new Technique
                {
                    ID = technique.ID,
                    Name = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description,
                    FontIconName = technique.FontIconName,
                    IsAdvanced = true,
                    Category = technique.Category
                }).ToList();

                // Basic techniques come first, then advanced; with 5 basic and 3 advanced the list
                // has 8 items and 8 is returned.
                var allTechniques = newTechs.Concat(oldtechniques).ToList(); 
                TechniqueDetails.ReplaceRange(allTechniques);
                return TechniqueDetails.Count;
            }
            return 0;
        }
    }
}
