using CommunityToolkit.Maui.Views;
using FFImageLoading.Extensions;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;
using The49.Maui.BottomSheet;
using System.Collections.Generic;
using System.Linq;
using quasaBex.SewingAssistant.Walkthrough;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.App.Shared.Enums;
using Microsoft.Maui.Accessibility;
using quasaBex.SewingAssistant.Views.ContentViews;

namespace quasaBex.SewingAssistant.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HomePage : BasePage
{
    /// <summary>
    /// Navigation flags: each is true while a particular full-screen view, or one level of a nested
    /// learning view, sits in contentRow in place of the tab content. Several can be true together.
    /// For example, _isLearningCenterLoaded stays set while a sewing or project subview opened from
    /// the learning center is showing, so OnBackButtonPressed checks the deeper flags before it.
    /// </summary>
    private bool _isFAQLoaded;
    private bool _isLearningCenterLoaded;
    private bool _isProjectReaderCategoriesLoaded;
    private bool _isProjectReaderGroupsLoaded;
    private bool _isProjectReaderUserLoaded;
    private bool _isManualLoaded;
    private bool _isProductPageLoaded;
    /// <summary>
    /// Set for the length of DownloadPDFFile's retry-alert sequence and of a carousel completion
    /// sheet, and reset when those flows return, so a second alert or completion sheet is not
    /// stacked on top of the first.
    /// </summary>
    private bool isAlertShowing = false;
    /// <summary>
    /// True from the creation of the compact machine-switch bottom sheet until its Dismissed event
    /// fires. Machine_Switch_Tapped will not build a second sheet while it is set, and the sheet's
    /// selection handler checks it before dismissing.
    /// </summary>
    private bool isSwitchMachineBottomSheetShowing = false;
    private bool _isSewingAssistantLoaded;
    private bool _isSewingtechniqueLoaded;
    private bool _isLearnTabLoaded;
    private bool _isNewUserLoaded;
    private bool _isCMProjectReaderCategoriesLoaded;
    private bool _isCMProjectGroupLoaded;
    private bool _isAdvancedFeatureViewLoaded;
    private bool _isAdvancedFeatureGroupLoaded;
    private bool _isSewingCategoryLoaded;

    private bool _isDesignBookletLoaded;
    private bool _isFabricSelectionProcessing = false;
    /// <summary>
    /// True while a machine change is in flight. LoadData passes it to both lesson loaders and uses
    /// it to send nested learning views back to the learning center home. The machine-selection
    /// handlers ignore picks while it is set, and OnAppearing clears it.
    /// </summary>
    private bool _isMachineSwitching;
    /// <summary>
    /// Built on demand on compact viewports by ShowLearningCompleteBottomSheetAsync and set back to
    /// null by LearningCompleteBottomSheet_Dismissed. OnBackButtonPressed dismisses it when it is
    /// loaded.
    /// </summary>
    LearningCompleteBottomSheet learningCompleteBottomSheet = null;
    /// <summary>
    /// The manual and booklet viewers are rebuilt by LoadData whenever the matching load returns 1.
    /// The PdfSelected and DesignBookletSelected handlers add whichever instance is current to
    /// contentRow.
    /// </summary>
    private PDFViewer manual;
    private PDFViewer designBooklet;
    /// <summary>
    /// Rebuilt in LoadData whenever the product URL load returns 1. Back handling asks it whether
    /// its web view has history before leaving the product page.
    /// </summary>
    private ProductPageView _productPageView;

    /// <summary>
    /// With an initial count of 1 and a maximum of 1, WaitAsync admits one caller at a time.
    /// Further callers wait until the finally block releases it, which also happens when the flow
    /// throws.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Machine name attached to analytics events across the page. OnAppearing is the place that
    /// assigns it; the switch handlers pass the new machine's name straight to LoadData and to
    /// their own analytics trigger instead.
    /// </summary>
    private string selectedMachineName = string.Empty;

    bool IsFabricSelected;
    /// <summary>
    /// Wrapper grids for the tab views, each filled on its first selection. myMachine also serves
    /// as the fallback content: most back, reload and FAQ-close paths put it back into contentRow
    /// and show the tab strip again.
    /// </summary>
    Grid accessories = new Grid();
    Grid parts = new Grid();
    Grid myMachine = new Grid();
    Grid stitches = new Grid();
    Grid sewingAssistant = new Grid();

    /// <summary>
    /// Lazy wrappers defer building a view or view model until .Value is first read.
    /// InitializeEventHandlers reads many of them, so those instances are created during
    /// construction; the others wait until a tab, a flow or LoadData needs them.
    /// </summary>
    private readonly Lazy<MyMachineView> myMachineView;
    private readonly Lazy<MachineViewModel> machineViewModel;
    private readonly HomePageViewModel _homepageViewModel;
    private readonly Lazy<SewingAssistantViewModel> sewingAssistantViewModel;
    private readonly Lazy<SewingAssistantView> sewingAssistantView;
    private readonly Lazy<PartsView> _partsView;
    private readonly Lazy<AccessoriesView> _accessoriesTabView;
    private readonly Lazy<StitchesView> _stitchesView;
    /// <summary>
    /// Not readonly: LoadData can replace this field, and _newUserGetStartedView, with new
    /// instances built on the reinitialised lesson view models.
    /// </summary>
    private Lazy<LearnTabView> _learnTabView;
    private readonly Lazy<LearnTabViewModel> _learnTabViewModel;
    private readonly Lazy<PartsViewModel> _partsViewModel;
    private readonly Lazy<GetStartedViewModel> _getStartedViewModel;
    private readonly Lazy<StitchesViewModel> _stitchesViewModel;
    private readonly Lazy<AccessoriesViewModel> _accessoriesViewModel;

    private readonly IMachineRepository machineRepository;
    private readonly ISettingsService settingsService;
    private readonly INavigationService navigationService;
    private readonly IStringLocalization _stringLocalization;
    private AddMachineBottomSheet addMachineBottomSheet;
    private CommonSelectorBottomSheet fabricSelectionBottomSheet;
    /// <summary>
    /// Coach mark anchors filled by CalculateCoachmarkPositions. Steps 0 to 2 are placed from the
    /// switcher and tab-strip coordinates. Later steps add the myMachine offsets to positions
    /// reported by the machine view.
    /// </summary>
    private double mainTabY = 0;
    private double switchMachineY = 0;
    private double switchMachineX = 0;
    private double mainTabX = 0;
    private double myMachineOffsetX = 0;
    private double myMachineOffsetY = 0;
    /// <summary>
    /// While false, placements caused by layout jump straight into place.
    /// MyMachineCoachmark_IndexChanging sets it true before a step change so that later steps
    /// animate, and CalculateCoachmarkPositions sets it false again on non-compact layouts.
    /// </summary>
    private bool animateMyMachineCoachmark = false;
    private int previousCoachMarkIndex = 0;
    private Lazy<FAQView> _fAQView;
    private Lazy<LearningCenterHome> _learningCenterHome;
    private Lazy<ProjectCategoryView> _projectCategoryView;
    private Lazy<ProjectGroupView> _projectGroupView;
    private Lazy<ProjectVaultView> _projectVaultView;
    private Lazy<SewingTechniqueView> _sewingTechniqueView;
    private Lazy<NewUserGetStartedView> _newUserGetStartedView;
    private Lazy<SewingCategoryView> _sewingCategoryView;
    private readonly SAII18n _sAI18N;
    private readonly IDataServices _dataServices;
    private readonly Lazy<FAQViewModel> _fAQViewModel;
    private readonly Lazy<LearningCenterViewModel> _learningCenterViewModel;
    private readonly ProjectCategoryViewModel _projectCategoryViewModel;
    private readonly ProjectGroupViewModel _projectGroupViewModel;
    private readonly ProjectVaultViewModel _projectVaultViewModel;
    private readonly Lazy<PDFViewerViewModel> _pDFViewerViewModel;
    private readonly Lazy<ProductPageViewModel> _productPageViewModel;
    private readonly IProjectInformationProvider _projectInformationProvider;

    /// <summary>
    /// Pointer side for the machine-view steps 3 to 5, looked up by ResetMyMachinePointerPosition
    /// with the index after the single-tab shift. Example: with one tab, step 2 becomes index 3, so
    /// in landscape its pointer is TopCentered.
    /// </summary>
    private static readonly Dictionary<int, CoachMarkPointerPosition> LandscapeMappings = new()
    {
        { 3, CoachMarkPointerPosition.TopCentered },
        { 4, CoachMarkPointerPosition.BottomRight },
        { 5, CoachMarkPointerPosition.BottomCentered },
    };
    /// <summary>
    /// Portrait counterpart, used on non-desktop devices with a non-compact viewport. Index 6 has
    /// no entry in either table, so at step 6 the pointer keeps whatever side was last set.
    /// </summary>
    private static readonly Dictionary<int, CoachMarkPointerPosition> PortraitMappings = new()
    {
        { 3, CoachMarkPointerPosition.LeftCentered },
        { 4, CoachMarkPointerPosition.BottomLeft },
        { 5, CoachMarkPointerPosition.BottomRight },
    };
    /// <summary>
    /// A walkthrough preference flag reads true once that walkthrough is complete. Most checks in
    /// this page negate it to decide whether a coach mark, an overlay or a walkthrough handler is
    /// active.
    /// </summary>
    private readonly ISewingWalkthrough _sewingWalkthrough;
    private readonly IWalkthroughPreference _walkthroughPreference;

    private readonly Lazy<CMProjectCategoryView> _CMProjectCategoryView;
    private readonly Lazy<CMProjectGroupView> _CMProjectGroupView;
    private readonly Lazy<AdvancedFeatureCategoryView> _advancedFeatureCategoryView;
    private readonly Lazy<CMProjectCategoryViewModel> _CMProjectCategoryViewModel;
    private readonly Lazy<CMProjectGroupViewModel> _CMProjectGroupViewModel;
    private readonly Lazy<AdvancedFeatureViewModel> _advancedFeatureViewModel;
    private readonly Lazy<SewingTechniqueViewModel> _sewingTechniqueViewModel;

    private List<CoachMarkItem> LearningCenterSewingCoachMark = new List<CoachMarkItem>();

    /// <summary>
    /// Every collaborator arrives by dependency injection. The homepage view model becomes the
    /// binding context, all fields are assigned, and only then are the handlers wired, because the
    /// wiring dereferences the Lazy fields straight away.
    /// </summary>
    public HomePage(Lazy<MyMachineView> myMachineView, Lazy<SewingAssistantView> sewingAssistantView, IMachineRepository machineRepository, ISettingsService settingsService, Lazy<MachineViewModel> machineViewModel, HomePageViewModel homePageViewModel, Lazy<SewingAssistantViewModel> sewingAssistantViewModel, INavigationService navigationService, IStringLocalization stringLocalization, Lazy<LearnTabViewModel> learnTabViewModel, Lazy<PartsView> partsView, Lazy<StitchesView> stitchesView, Lazy<AccessoriesView> accessoriesView, Lazy<LearnTabView> learnTabView, Lazy<GetStartedViewModel> getStartedViewModel, Lazy<PartsViewModel> partsViewModel, Lazy<StitchesViewModel> stitchesViewModel, Lazy<AccessoriesViewModel> accessoriesViewModel, Lazy<FAQView> fAQView, Lazy<FAQViewModel> fAQViewModel, Lazy<LearningCenterHome> learningCenter, Lazy<ProjectCategoryView> projectCategoryView, Lazy<ProjectGroupView> projectGroupView, Lazy<ProjectVaultView> projectVaultView, Lazy<SewingTechniqueView> sewingTechniqueView, Lazy<NewUserGetStartedView> newUserGetStartedView, Lazy<SewingCategoryView> sewingCategoryView, Lazy<LearningCenterViewModel> learningCenterViewModel, ProjectCategoryViewModel projectCategoryViewModel, ProjectGroupViewModel projectGroupViewModel, ProjectVaultViewModel projectVaultViewModel, Lazy<PDFViewerViewModel> pDFViewerViewModel, Lazy<ProductPageViewModel> productPageViewModel, Lazy<CMProjectCategoryView> cMProjectCategoryView, Lazy<CMProjectCategoryViewModel> cMProjectCategoryViewModel, Lazy<CMProjectGroupView> cMProjectGroupView, Lazy<CMProjectGroupViewModel> cMProjectGroupViewModel, Lazy<AdvancedFeatureCategoryView> advancedFeatureCategoryView, Lazy<AdvancedFeatureViewModel> advancedFeatureViewModel, Lazy<SewingTechniqueViewModel> sewingTechniqueViewModel, IDataServices dataServices, IProjectInformationProvider projectInformationProvider, SAII18n sAI18N, ISewingWalkthrough sewingWalkthrough, IWalkthroughPreference walkthroughPreference)
    {
        // InitializeComponent has to run first: it creates the named XAML elements, such as
        // coachmark, contentRow and the side sheets, that the handler wiring and the opacity line
        // below reference.
        InitializeComponent();
        BindingContext = homePageViewModel;
        this.myMachineView = myMachineView;
        this.sewingAssistantView = sewingAssistantView;
        this.machineRepository = machineRepository;
        this.settingsService = settingsService;
        this.machineViewModel = machineViewModel;
        this.sewingAssistantViewModel = sewingAssistantViewModel;
        this.navigationService = navigationService;
        _learnTabViewModel = learnTabViewModel;
        _homepageViewModel = homePageViewModel;
        _partsViewModel = partsViewModel;
        _getStartedViewModel = getStartedViewModel;
        _stitchesViewModel = stitchesViewModel;
        _accessoriesViewModel = accessoriesViewModel;
        _productPageViewModel = productPageViewModel;
        _partsView = partsView;
        _accessoriesTabView = accessoriesView;
        _stitchesView = stitchesView;
        _learnTabView = learnTabView;
        _dataServices = dataServices;
        _stringLocalization = stringLocalization;
        _fAQView = fAQView;
        _fAQViewModel = fAQViewModel;
        _learningCenterHome = learningCenter;
        _projectCategoryView = projectCategoryView;
        _projectGroupView = projectGroupView;
        _projectVaultView = projectVaultView;
        _sewingTechniqueView = sewingTechniqueView;
        _newUserGetStartedView = newUserGetStartedView;
        _sewingCategoryView = sewingCategoryView;
        _projectVaultViewModel = projectVaultViewModel;
        _learningCenterViewModel = learningCenterViewModel;
        _projectCategoryViewModel = projectCategoryViewModel;
        _projectGroupViewModel = projectGroupViewModel;
        _pDFViewerViewModel = pDFViewerViewModel;
        // Bool fields already start as false, so these assignments restate the initial state; the
        // flags not listed here start false as well.
        _isFAQLoaded = false;
        _isLearningCenterLoaded = false;
        _isNewUserLoaded = false;
        _isProjectReaderCategoriesLoaded = false;
        _isProjectReaderGroupsLoaded = false;
        _isProjectReaderUserLoaded = false;
        _isManualLoaded = false;
        _isProductPageLoaded = false;
        _isSewingAssistantLoaded = false;
        _isSewingtechniqueLoaded = false;
        _isDesignBookletLoaded = false;
        _isCMProjectReaderCategoriesLoaded = false;
        _isCMProjectGroupLoaded = false;
        _isAdvancedFeatureGroupLoaded = false;
        _isAdvancedFeatureViewLoaded = false;
        _projectInformationProvider = projectInformationProvider;
        _sAI18N = sAI18N;
        _sewingWalkthrough = sewingWalkthrough;
        _walkthroughPreference = walkthroughPreference;
        _CMProjectCategoryView = cMProjectCategoryView;
        _CMProjectCategoryViewModel = cMProjectCategoryViewModel;
        _CMProjectGroupView = cMProjectGroupView;
        _CMProjectGroupViewModel = cMProjectGroupViewModel;
        _advancedFeatureCategoryView = advancedFeatureCategoryView;
        _advancedFeatureViewModel = advancedFeatureViewModel;
        _sewingTechniqueViewModel = sewingTechniqueViewModel;
        // Wiring comes after every field assignment, because most handlers are attached to
        // instances obtained through the Lazy fields assigned above.
        InitializeEventHandlers();
        // This list holds only the sewing-settings step and is used by
        // SewingAssistantSideSheet_Displayed.
        LearningCenterSewingCoachMark.Add(_sewingWalkthrough.SewingSettingsWalkthroughItem);
        // The coach mark starts fully transparent and is faded in once positioned, so it never
        // appears at a stale location.
        coachmark.Opacity = 0;
    }

    /// <summary>
    /// Handler for the machine view's size changes, attached in OnAppearing. It records anchor
    /// coordinates from the current layout bounds, then re-places the coach mark at its present
    /// step. Example on a wide layout: with switchMachine.Bounds.Right at 900 and
    /// CoachMark.ContentWidth at 300, step 0 is placed at x 600, under the switcher.
    /// </summary>
    private void CalculateCoachmarkPositions(object sender, EventArgs e)
    {
        switchMachineY = switchMachine.Bounds.Bottom;
        // The machine view reports positions relative to itself, so the content row's top within
        // the page is stored here and added later in PositionMyMachineCoachMark.
        myMachineOffsetY = homePageGrid.Bounds.Y + contentRow.Bounds.Y;
        mainTabY = homePageGrid.Bounds.Y + mainTab.Bounds.Bottom;
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            // On compact layouts, step 0 and the machine-view steps are pinned to x 0 and the tab
            // step sits 20 units to the left. Step 2 adds 20 back to mainTabX, so it lands at x 0.
            switchMachineX = 0;
            mainTabX = -20;
            myMachineOffsetX = 0;
        }
        else
        {
            // On larger viewports the coach mark's right edge is aligned with the machine
            // switcher. On small viewports it is pinned to x = 0 instead.
            switchMachineX = switchMachine.Bounds.Right - CoachMark.ContentWidth;
            mainTabX = mainTab.Bounds.X;
            myMachineOffsetX = 64;
            animateMyMachineCoachmark = false;
            // Portrait tablets use a smaller horizontal offset (48 instead of 64); desktop keeps
            // 64 regardless of orientation.
            if (DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Portrait && DeviceInfo.Idiom != DeviceIdiom.Desktop)
            {
                myMachineOffsetX = 48;
            }
        }

        // Placing without animation also refreshes the pointer side for the current step.
        ResetCoachMarkPosition(coachmark.CoachMarkIndex);
    }

    /// <summary>
    /// Wires handlers from child views, view models, XAML sheets and the messaging center once, at
    /// construction. Other handlers are attached later elsewhere, including the walkthrough ones in
    /// OnAppearing, the learn-tab back handler in LoadData and those on sheets created per call.
    /// </summary>
    [Obsolete]
    private void InitializeEventHandlers()
    {
        // The navigation flags below record which full-screen view replaced the tabs. Back
        // handling, tab selection and LoadData all read them to restore or unwind the view.
        myMachineView.Value.FAQSelected += (sender, args) =>
        {
            _isFAQLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_fAQView.Value);
            // The overlay is shown while the tips walkthrough is unfinished; the FAQ view's
            // CoachMarkDismissed handler hides it again.
            transparentOverlayLC.IsVisible = !_walkthroughPreference.TipsAndTricksWalkthrough;
            _homepageViewModel.TriggerTipsAndTricksViewEvent(selectedMachineName);
        };

        // As with FAQ, the learning center replaces the tab content and hides the tab strip. Its
        // flag stays set while deeper learning views are opened from it.
        myMachineView.Value.LearningCenterTapped += (sender, args) =>
        {
            _isLearningCenterLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_learningCenterHome.Value);
            // Coach marks for the learning center are skipped when IsJoyOs is true for the
            // selected machine.
            if (!_learningCenterViewModel.Value.IsJoyOs(settingsService.SelectedMachineId))
            {
                _learningCenterHome.Value.FadeInCoachMark();
                transparentOverlayLC.IsVisible = !_walkthroughPreference.LearningCenterWalkthrough;
            }
        };

        myMachineView.Value.MoreMachineTapped += (sender, args) =>
        {
            // The more-machine action only opens the delete side sheet; the deletion itself runs
            // from the deleteMachineView handler below.
            deleteMachineSidesheet.ShowSideSheet();
        };

        deleteMachineView.DeleteMachine += async (_, _) =>
        {
            // The machine is deselected and the page navigates back before the side sheet is
            // closed.
            await DeleteMachine();
            deleteMachineSidesheet.DismissSideSheet();
        };

        myMachineView.Value.DeleteMachine += async (sender, args) =>

        {
            // This path has no side sheet to close after the deletion.
            await DeleteMachine();
        };

        myMachineView.Value.NewUserTapped += async (sender, e) =>
        {
            // The row is emptied and the spinner started before the new-user view is built.
            contentRow.Children.Clear();
            mainTab.IsVisible = false;
            ShowLoadingIndicator();
            // InvokeOnMainThreadAsync awaits the queued work, so HideLoadingIndicator below runs
            // only after the view has been added.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                _isNewUserLoaded = true;
                contentRow.Children.Add(_newUserGetStartedView.Value);
                // The dismissed handler is attached on every tap, so repeated visits add duplicate
                // handlers. Each only hides the overlay.
                _newUserGetStartedView.Value.NewUserCoachMarkDismissed += (_, _) =>
                {
                    transparentOverlayLC.IsVisible = false;
                };
                transparentOverlayLC.IsVisible = !_walkthroughPreference.NewUserWalkthrough;
            });
            HideLoadingIndicator();
        };

        _learningCenterHome.Value.LearningCenterTabTapped += async (sender, args) =>
        {
            // The Position of the tapped tab model selects the branch; any other position does
            // nothing.
            TabModel selectedItem = args.SelectedItem;
            // Positions 0, 1 and 2 are the sewing, get-started and advanced-feature tabs of the
            // learning center, as the analytics keys and loaded views show.
            if (selectedItem.Position == 0)
            {
                // Homepage techniques, homepage data and the pending technique are cleared so that
                // the sewing flow starts fresh. A technique passed with the tap is set again on
                // the paths below.
                _homepageViewModel.ClearTechniques();
                _homepageViewModel.ClearData();
                _homepageViewModel.TriggerLearningCenterTabClicked("sewing_learning_center_sewing", selectedMachineName);
                _sewingTechniqueViewModel.Value.SelectedTechnique = null;
                // Small viewports go to a category list first; larger ones go straight to
                // techniques.
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    // The category flag makes later back presses and fabric-popup dismissal return
                    // to the category list rather than to the learning center home.
                    _isSewingCategoryLoaded = true;
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_sewingCategoryView.Value);
                }
                else
                {
                    Technique? selectedTechnique = args.SelectedTechnique;

                    // Advanced techniques open their detail directly, with no fabric choice.
                    if (selectedTechnique != null && selectedTechnique.IsAdvanced)
                    {
                        // Fabrics for the whole machine are loaded, not only those matching the
                        // technique, before its detail is shown.
                        await sewingAssistantViewModel.Value.LoadFabrics(settingsService.SelectedMachineId);
                        _isSewingtechniqueLoaded = true;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_sewingTechniqueView.Value);
                        _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(false);
                        _sewingTechniqueView.Value.showDetailedTechnique(selectedTechnique, selectedTechnique.Category);
                    }
                    else
                    {
                        if (selectedTechnique != null)
                        {
                            // Keeping the technique on the technique view model lets
                            // fabricView.ItemSelected open its assistant sheet once a fabric is
                            // picked. The fabric list is first narrowed to those offered for that
                            // technique.
                            _sewingTechniqueViewModel.Value.SelectedTechnique = selectedTechnique;
                            await sewingAssistantViewModel.Value.LoadFabricsByTechnique(settingsService.SelectedMachineId, selectedTechnique);
                            ShowFabricPopUp();

                        }
                        else
                        {
                            // With no technique, every fabric for the machine is loaded and no
                            // picker opens.
                            await sewingAssistantViewModel.Value.LoadFabrics(settingsService.SelectedMachineId);
                        }

                        _isSewingtechniqueLoaded = true;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_sewingTechniqueView.Value);
                        // The technique view's category selection is reset on each entry from this
                        // tab.
                        _sewingTechniqueViewModel.Value.ResetCategorySelection();
                        if (_homepageViewModel.SelectedFabric != null)
                        {
                            _homepageViewModel.IsFabricSelected = true;
                            // The 51-unit top margin leaves room for the fabric bar, which is 51
                            // high and overlays the content row.
                            if (DisplayUtility.ViewportSize == ViewportSize.Compact || _learningCenterViewModel.Value.IsProjectReaderMachine)
                            {
                                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
                            }
                        }
                        else
                        {
                            // With no fabric chosen, the fabric-bar margin goes back to zero.
                            _homepageViewModel.IsFabricSelected = false;
                            homePageContentViewBorder.Margin = new Thickness(0);
                        }
                    }
                }
            }
            else if (selectedItem.Position == 1)
            {
                // Analytics key for the get-started tab, tagged with the current machine name.
                _homepageViewModel.TriggerLearningCenterTabClicked("sewing_learning_center_get_started", selectedMachineName);
                contentRow.Children.Clear();
                mainTab.IsVisible = false;
                ShowLoadingIndicator();
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Machines with several learning categories open the category list; the others
                    // open the single lesson list of the learn tab.
                    if (_learningCenterViewModel.Value.IsMultipleCategoryAvailable)
                    {
                        // On larger viewports the first category is preloaded and selected so its
                        // projects show beside the list. An empty list skips this.
                        if (DisplayUtility.ViewportSize != ViewportSize.Compact && _CMProjectCategoryViewModel.Value.LearningDetails.FirstOrDefault() != null)
                        {
                            // Projects for the first category are loaded before that category is
                            // marked selected.
                            await _CMProjectGroupViewModel.Value.LoadCMProjects(settingsService.SelectedMachineId, _CMProjectCategoryViewModel.Value.LearningDetails.FirstOrDefault().CategoryID);
                            _CMProjectCategoryViewModel.Value.SelectedProjectCategory = _CMProjectCategoryViewModel.Value.LearningDetails.FirstOrDefault();
                        }
                        // One group view model serves both the get-started categories and the
                        // advanced features. This flag tells it which one it is showing, and the
                        // position 2 branch sets it true.
                        _CMProjectGroupViewModel.Value.IsAdvanceFeatureTab = false;
                        _isCMProjectReaderCategoriesLoaded = true;
                        contentRow.Children.Add(_CMProjectCategoryView.Value);
                    }
                    else
                    {
                        _isLearnTabLoaded = true;
                        contentRow.Children.Add(_learnTabView.Value);
                    }
                });
                HideLoadingIndicator();
            }
            else if (selectedItem.Position == 2)
            {
                // The advanced-feature branch follows the same clear, spinner and main-thread
                // pattern as position 1, with the first feature category preloaded on larger
                // viewports.
                contentRow.Children.Clear();
                mainTab.IsVisible = false;
                ShowLoadingIndicator();
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    _CMProjectGroupViewModel.Value.IsAdvanceFeatureTab = true;
                    if (DisplayUtility.ViewportSize != ViewportSize.Compact && _advancedFeatureViewModel.Value.ProjectCategories.FirstOrDefault() != null)
                    {
                        await _CMProjectGroupViewModel.Value.LoadAdvancedFeature(settingsService.SelectedMachineId, _advancedFeatureViewModel.Value.ProjectCategories.FirstOrDefault().CategoryID);
                        _advancedFeatureViewModel.Value.SelectedProjectCategory = _advancedFeatureViewModel.Value.ProjectCategories.FirstOrDefault();
                    }
                    _isAdvancedFeatureViewLoaded = true;
                    contentRow.Children.Add(_advancedFeatureCategoryView.Value);
                });
                HideLoadingIndicator();
            }
        };

        _learningCenterHome.Value.ProjectCategoryTapped += async (sender, args) =>
        {
            // The project-reader category view replaces the learning center home. Back from it
            // returns to that home and drops fabric data.
            _isProjectReaderCategoriesLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_projectCategoryView.Value);
            // The category's subcategories load as tabs (a selected tab loads its list); without tabs
            // the category's own list loads.
            _projectCategoryViewModel.SelectedMainCategoryTabID = args.SelectedItem.ID;
            // LoadSubcategoryTabs returns the number of subcategory tabs it loaded. Zero means
            // there are none, so the category's own projects load with the current fabric filter.
            if (await _projectCategoryViewModel.LoadSubcategoryTabs(args.SelectedItem.ID) == 0)
                await _projectCategoryViewModel.LoadProjects(args.SelectedItem.ID, _projectCategoryViewModel.SelectedFabric);
            // A fabric popup is shown only for categories that need a fabric choice. A null
            // TabName is passed as an empty string.
            if (_projectInformationProvider.IsCategoryRequiringFabricChoice(args.SelectedItem.ID, args.SelectedItem.TabName ?? ""))
            {
                // The popup load is awaited, so the fabric check below runs after this call has
                // returned.
                await _homepageViewModel.LoadFabricSelectionPopup();
            }
            if (_homepageViewModel.SelectedFabric != null)
            {
                // Unlike the sewing paths, this one applies the 51-unit margin on every viewport
                // once a fabric is set.
                _homepageViewModel.IsFabricSelected = true;
                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
            }
            else
            {
                _homepageViewModel.IsFabricSelected = false;
                homePageContentViewBorder.Margin = new Thickness(0);
            }
        };

        _sewingTechniqueView.Value.SewingTechinqueTapped += (sender, args) =>
        {
            Technique? selectedTechnique = args.Technique;

            // Small viewports replace the content with the assistant view; larger ones open it in
            // a side sheet. On larger viewports, advanced techniques do nothing here.
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                // On compact layouts the assistant view takes over the row, so its flag is set and
                // the fabric-bar margin removed.
                _isSewingAssistantLoaded = true;
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                homePageContentViewBorder.Margin = new(0);
                if (_homepageViewModel.SelectedFabric != null)
                {
                    // The analytics event fires only when a fabric is chosen, because it includes
                    // the fabric title.
                    sewingAssistantViewModel.Value.TriggerTechniqueSelectionEvent(selectedTechnique.Name, _homepageViewModel.SelectedFabric.Title, selectedMachineName);
                }

                // The technique is copied into a SelectionData for the assistant view model. This
                // path uses FontIconName for Image, while fabricView.ItemSelected uses the
                // technique's Image.
                sewingAssistantViewModel.Value.SelectedTechnique = new SelectionData
                {
                    ID = selectedTechnique.ID,
                    Title = selectedTechnique.Name,
                    Image = selectedTechnique.FontIconName,
                    Description = selectedTechnique.Description
                };
                contentRow.Children.Add(sewingAssistantView.Value);
            }
            else
            {
                if (!selectedTechnique.IsAdvanced)
                {
                    if (_homepageViewModel.SelectedFabric != null)
                    {
                        sewingAssistantViewModel.Value.TriggerTechniqueSelectionEvent(selectedTechnique.Name, _homepageViewModel.SelectedFabric.Title, selectedMachineName);
                    }
                    sewingAssistantViewModel.Value.SelectedTechnique = new SelectionData
                    {
                        ID = selectedTechnique.ID,
                        Title = selectedTechnique.Name,
                        Image = selectedTechnique.FontIconName,
                        Description = selectedTechnique.Description
                    };
                    // The assistant view is scrolled to the top before the sheet opens, so a newly
                    // chosen technique does not start mid-page.
                    sewingAssistantView.Value.ScrollToTop();
                    sewingAssistantSideSheet.ShowSideSheet();
                }
            }
        };

        _projectCategoryView.Value.ProjectCategoryTapped += (sender, args) =>
        {
            // Moving down a level clears the category flag and sets the group flag. Back from the
            // group view reverses both, which gives a two-step stack.
            _isProjectReaderCategoriesLoaded = false;
            _isProjectReaderGroupsLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_projectGroupView.Value);
        };

        _CMProjectCategoryView.Value.CMProjectCategoryTapped += (sender, args) =>
        {
            // The same two-level stack applies to the get-started categories and their project
            // groups.
            _isCMProjectReaderCategoriesLoaded = false;
            _isCMProjectGroupLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_CMProjectGroupView.Value);
        };

        _CMProjectCategoryView.Value.BackTapped += (sender, args) =>
        {
            // Back from the category list returns to the learning center home.
            // _isLearningCenterLoaded is not touched and is still true, so the tab strip stays
            // hidden.
            _isCMProjectReaderCategoriesLoaded = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_learningCenterHome.Value);
        };

        _advancedFeatureCategoryView.Value.AdvancedFeatureCategoryTapped += (sender, args) =>
        {
            // Advanced-feature categories open the shared group view, tracked by a separate group
            // flag, so back returns to the feature categories rather than the get-started ones.
            _isAdvancedFeatureViewLoaded = false;
            _isAdvancedFeatureGroupLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_CMProjectGroupView.Value);
        };

        _advancedFeatureCategoryView.Value.BackTapped += (sender, args) =>
        {
            _isAdvancedFeatureViewLoaded = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_learningCenterHome.Value);
        };

        _learningCenterHome.Value.ProjectUserTapped += async (sender, args) =>
        {
            // Vault synchronisation starts after the vault view is in the row. Back and the Home
            // button both cancel it.
            _isProjectReaderUserLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_projectVaultView.Value);
            await _projectVaultViewModel.StartVaultProjectSynchronization();
        };

        _sewingCategoryView.Value.SewingCategoryTapped += async (_, args) =>
        {
            // Advanced categories skip the fabric choice and load techniques by category alone.
            // The others open the fabric picker first.
            if (args.IsAdvanced)
            {
                await _homepageViewModel.LoadTechniues(null, args.Category);
                _isSewingtechniqueLoaded = true;
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                // The technique coach mark and the overlay are turned off for the advanced path.
                _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(false);
                transparentOverlayLC.IsVisible = false;
                contentRow.Children.Add(_sewingTechniqueView.Value);
            }
            else
            {
                // ShowFabricPopUp does not wait for a choice, so the fabric check below sees
                // whichever fabric was stored before the picker opened.
                ShowFabricPopUp();
                if (_homepageViewModel.SelectedFabric != null)
                {
                    _homepageViewModel.IsFabricSelected = true;
                    if (DisplayUtility.ViewportSize == ViewportSize.Compact || _learningCenterViewModel.Value.IsProjectReaderMachine)
                    {
                        homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
                    }
                }
                else
                {
                    _homepageViewModel.IsFabricSelected = false;
                    homePageContentViewBorder.Margin = new Thickness(0);
                }
            }
        };

        // Both coach-mark dismissals only hide the shared overlay.
        _learningCenterHome.Value.CoachMarkDismissed += (_, _) =>
        {
            transparentOverlayLC.IsVisible = false;
        };

        _fAQView.Value.CoachMarkDismissed += (_, _) =>
        {
            transparentOverlayLC.IsVisible = false;
        };

        myMachineView.Value.PdfSelected += async (sender, args) =>
        {
            // IsPdfFileDownloaded lives on the PDF view model. Once it is true, later taps skip
            // the download and go straight to the view checks.
            if (!_pDFViewerViewModel.Value.IsPdfFileDownloaded)
            {
                // While any PDF download is in progress, a second request is refused with an alert
                // rather than queued.
                if (_dataServices.IsPdfDownloading)
                {
                    await DisplayAlert("", _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_progress_alert), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_ok_button));
                    return;
                }
                // A machine without a user manual name does nothing on this tap.
                if (string.IsNullOrEmpty(_homepageViewModel?.SelectedMachine?.UserManual))
                {
                    return;
                }
                // The view model is marked downloaded only after a fetch succeeds. A failed or
                // cancelled download leaves it false, so the next tap tries again.
                if (await DownloadPDFFile(_homepageViewModel?.SelectedMachine.UserManual, _homepageViewModel?.SelectedMachine))
                {
                    _pDFViewerViewModel.Value.IsPdfFileDownloaded = true;
                }
                else
                {
                    return;
                }
            }
            // The manual opens only from the first tab with no other full-screen view active. The
            // download above may still have run.
            if (mainTab.SelectedTab.Position != 0 || _isFAQLoaded || _isLearningCenterLoaded || _isManualLoaded || _isProductPageLoaded || _isDesignBookletLoaded)
            {
                return;
            }
            // While the manual flag is set, tab selection is ignored and the next back press
            // returns to the machine tab.
            _isManualLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            // manual is the viewer built by the latest LoadData.
            contentRow.Children.Add(manual);
            _homepageViewModel.TriggerUserManualViewEvent(selectedMachineName);
        };

        myMachineView.Value.ProuductPageTapped += (sender, args) =>
        {
            // The product page view built by the latest LoadData fills the row, and the tab strip
            // is hidden.
            _isProductPageLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_productPageView);
            _homepageViewModel.TriggerProductPageViewEvent(selectedMachineName);
        };

        _homepageViewModel.SewingFabricTabChanged += (sender, args) =>
        {
            // Fabric choice from the homepage popup. The fabric image is taken from the homepage
            // view model's id lookup.
            _homepageViewModel.SelectedFabric = args.SelectedItem;
            // The indexer throws if the fabric id is missing from the lookup.
            _homepageViewModel.SelectedFabricImage = _homepageViewModel.FabricIdImageLookup[args.SelectedItem.ID];
            _homepageViewModel.IsFabricSelected = true;

            // The 51-unit fabric-bar margin is applied on compact layouts and for project-reader
            // machines; on other layouts the margin is left as it is.
            if (DisplayUtility.ViewportSize == ViewportSize.Compact || _learningCenterViewModel.Value.IsProjectReaderMachine)
            {
                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
            }
        };

        _homepageViewModel.SewingFabricTabChangedForMechanicalDevices += (sender, args) =>
        {
            _homepageViewModel.SelectedFabric = args.SelectedItem;
            // The mechanical-device variant maps the id with GetFabricFontIcon, so an unknown id
            // yields an empty icon.
            _homepageViewModel.SelectedFabricImage = GetFabricFontIcon(args.SelectedItem.ID);
            _homepageViewModel.IsFabricSelected = true;

            //small - mobile devices
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                // On compact layouts, choosing a fabric opens the technique view directly, with
                // the sewing coach mark and overlay shown while that walkthrough is unfinished.
                _isSewingtechniqueLoaded = true;
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(!_walkthroughPreference.SewingWalkthrough);
                transparentOverlayLC.IsVisible = !_walkthroughPreference.SewingWalkthrough;
                _sewingTechniqueView.Value.EnableCoachMark(1, -3);
                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
                contentRow.Children.Add(_sewingTechniqueView.Value);
            }
        };
        _homepageViewModel.SewingFabricTabDismissed += (sender, args) =>
        {
            // The tab strip is hidden in both cases; outside the category flow the row is also
            // switched.
            mainTab.IsVisible = false;
            // Dismissing the fabric popup outside the category flow returns to the learning center
            // home.
            if (!_isSewingCategoryLoaded)
            {
                contentRow.Children.Clear();
                _isLearningCenterLoaded = true;
                contentRow.Children.Add(_learningCenterHome.Value);
            }
        };

        _homepageViewModel.SewingCoachMarkDismissed += (_, _) =>
        {
            // The technique view's coach mark stays visible only while the sewing walkthrough is
            // unfinished; on compact layouts the assistant follows the same rule.
            _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(!_walkthroughPreference.SewingWalkthrough);
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                sewingAssistantViewModel.Value.IsCoachMarkVisible = !_walkthroughPreference.SewingWalkthrough;
            }
            transparentOverlayLC.IsVisible = false;
        };

        addMachineSidesheet.Dismissed += (sender, e) =>
        {
            addMachineView.UnsubscribeEvents();
        };

        sewingAssistantSideSheet.Displayed += async (sender, e) =>
        {
            // The web view height is recomputed once the sheet is on screen.
            await sewingAssistantView.Value.UpdateWebviewHeight();
        };

        sewingAssistantSideSheet.Dismissed += (_, _) =>
        {
            sewingAssistantView.Value.ResetHowToWebView();
        };

        sewingAssistantView.Value.FabricSwitchTapped += (sender, e) =>
        {
            // On compact layouts the assistant flag is cleared because the fabric popup follows.
            // On larger layouts the assistant sheet is closed first.
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                _isSewingAssistantLoaded = false;
            }
            else
            {
                sewingAssistantSideSheet.DismissSideSheet();
            }
            // The pending technique is dropped so that picking a fabric does not reopen the
            // assistant sheet through fabricView.ItemSelected.
            _sewingTechniqueViewModel.Value.SelectedTechnique = null;
            ShowFabricPopUp();
        };

        sewingAssistantView.Value.SewingCoachMarkChanged += (_, _) =>
        {
            // Returns from the assistant to the technique view with the fabric-bar margin, and
            // moves its coach mark on.
            contentRow.Children.Clear();
            contentRow.Children.Add(_sewingTechniqueView.Value);
            homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
            transparentOverlayLC.IsVisible = !_walkthroughPreference.SewingWalkthrough;
            _sewingTechniqueView.Value.EnableCoachMark(2, -3);
        };

        _sewingTechniqueView.Value.SewingCoachMarkIndexChanged += (sender, e) =>
        {
            // EventArgs.Empty marks a call that should not open fabric selection. Otherwise, with
            // a fabric set, the fabric picker is reopened.
            if (sewingAssistantViewModel.Value.SelectedFabric != null && e != EventArgs.Empty)
            {
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    // On compact layouts the view-model popup is used instead of the fabric side
                    // sheet, as in ShowFabricPopUp.
                    _homepageViewModel.LoadFabricSelectionPopupforMechanicalDevices();
                }
                else
                {
                    fabricSideSheet.ShowSideSheet();
                    _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(false);
                }
            }
            else if (sewingAssistantViewModel.Value.SelectedTechnique != null)
            {
                // Otherwise, when a technique is set, the assistant is shown: in the row on
                // compact layouts, and in its side sheet elsewhere.
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    contentRow.Children.Clear();
                    contentRow.Children.Add(sewingAssistantView.Value);
                }
                else
                {
                    sewingAssistantSideSheet.ShowSideSheet();
                }
            }
        };

        _sewingTechniqueView.Value.FabricSwitchTapped += async(sender, e) =>
        {
            // A technique passed with the tap narrows the fabrics to that technique and is kept
            // pending. Without one, all machine fabrics load.
            _isSewingAssistantLoaded = false;
            Technique? technique = e.Technique;

            if (technique != null)
            {
                _sewingTechniqueViewModel.Value.SelectedTechnique = technique;
                await sewingAssistantViewModel.Value.LoadFabricsByTechnique(settingsService.SelectedMachineId, technique);
            }
            else
            {
                await sewingAssistantViewModel.Value.LoadFabrics(settingsService.SelectedMachineId);
            }
            ShowFabricPopUp();
        };

        _sewingTechniqueViewModel.Value.FabricSwitchTapped += async (sender, e) =>
        {
            // The view model's own fabric switch reloads the full fabric list and passes no
            // technique.
            _isSewingAssistantLoaded = false;
            await sewingAssistantViewModel.Value.LoadFabrics(settingsService.SelectedMachineId);
            ShowFabricPopUp();
        };

        _sewingTechniqueView.Value.CoachMarkDismissed += (_, _) =>
        {
            transparentOverlayLC.IsVisible = false;
            // Once the sewing walkthrough is recorded as complete, the shared coach mark is
            // dismissed as well.
            if (_walkthroughPreference.SewingWalkthrough)
            {
                coachmark.Dismiss();
                // After the sewing walkthrough ends, the fabric sheet's coach-mark handlers are
                // detached so later openings show no hint.
                fabricSideSheet.Displayed -= FabricSideSheet_Displayed;
                fabricSideSheet.Dismissed -= FabricSideSheet_Dismissed;
            }
        };
        _newUserGetStartedView.Value.NewUserCoachMarkDismissed += (_, _) =>
        {
            transparentOverlayLC.IsVisible = false;
        };

        _sewingTechniqueView.Value.BackTapped += (sender, e) =>
        {
            // Back from the technique view goes to the learning center home and clears both sewing
            // flags.
            _isSewingAssistantLoaded = false;
            _isSewingtechniqueLoaded = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_learningCenterHome.Value);
            _learningCenterHome.Value.FadeInCoachMark();
        };

        _learnTabView.Value.BackTapped += (sender, e) =>
        {
            // This handler belongs to the LearnTabView created at construction. LoadData attaches
            // an equivalent one to each replacement view.
            _isLearnTabLoaded = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_learningCenterHome.Value);
        };

        sewingAssistantView.Value.TechniqueSwitchTapped += (sender, e) =>
        {
            // On compact layouts the row switches from the assistant to the technique view. Larger
            // layouts just close the assistant sheet, which leaves the technique view beneath it.
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                _isSewingtechniqueLoaded = true;
                _isSewingAssistantLoaded = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_sewingTechniqueView.Value);
                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
            }
            else
            {
                sewingAssistantSideSheet.DismissSideSheet();
            }
        };

        sewingAssistantView.Value.SewingCoachMarkDismissed += (_, _) =>
        {
            transparentOverlayLC.IsVisible = false;
            // Resetting the index to 0 leaves the shared coach mark at its first step for the next
            // walkthrough that uses it.
            coachmark.CoachMarkIndex = 0;
        };

        myMachineView.Value.DesignBookletSelected += async (sender, args) =>
        {
            // Same flow as PdfSelected, but tracked by IsDesignBookletDownloaded and the booklet
            // flag, with its own in-progress alert text.
            if (!_pDFViewerViewModel.Value.IsDesignBookletDownloaded)
            {
                if (_dataServices.IsPdfDownloading)
                {
                    await DisplayAlert("", _sAI18N.GetString2(LanguageKeys.sewing_assistant_design_booklet_download_progress_alert), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_ok_button));
                    return;
                }
                if (string.IsNullOrEmpty(_homepageViewModel?.SelectedMachine?.DesignBooklet))
                {
                    return;
                }
                // Passing false makes DownloadPDFFile build the booklet URL from the file name
                // instead of using the machine's manual URL.
                if (await DownloadPDFFile(_homepageViewModel.SelectedMachine.DesignBooklet, _homepageViewModel?.SelectedMachine, false))
                {
                    _pDFViewerViewModel.Value.IsDesignBookletDownloaded = true;
                }
                else
                {
                    return;
                }
            }
            if (mainTab.SelectedTab.Position != 0 || _isFAQLoaded || _isLearningCenterLoaded || _isManualLoaded || _isProductPageLoaded || _isDesignBookletLoaded)
            {
                return;
            }
            _isDesignBookletLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(designBooklet);
            _homepageViewModel.TriggeDesignBookletViewEvent();
        };

        // The handler is attached only when the walkthrough is unfinished at construction;
        // coachmark_Dismissed does not remove it.
        if (!_walkthroughPreference.MyMachineWalkthrough)
        {
            myMachineView.Value.MyMachineCoachMarkIndexChanged += PositionMyMachineCoachMark;
        }

        // On larger viewports, the assistant view is placed in its side sheet once. Small
        // viewports add it to the content row when needed.
        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
        {
            sewingAssistantSideSheetGrid.Children.Clear();
            sewingAssistantSideSheetGrid.Children.Add(sewingAssistantView.Value);
        }

        addMachineView.ItemSelected += async (sender, args) =>
        {
            // Picks made while a switch is still loading are ignored.
            if (_isMachineSwitching)
            {
                return;  
            }

            if (args.CurrentSelection.FirstOrDefault() is Machine newMachine)
            {
                _isMachineSwitching = true;
                // The stored machine id is updated before LoadData starts, so code that reads
                // settingsService.SelectedMachineId during the load sees the new machine.
                settingsService.SelectedMachineId = newMachine.ID;
                // LoadData is started before the sheet closes and the open detail views are
                // collapsed, so loading overlaps with these UI resets.
                var loadDataTask = LoadData(newMachine.ID, newMachine.Name);
                _homepageViewModel.TriggerMachineSwitchEvent(newMachine.Name);
                addMachineSidesheet.DismissSideSheet();
                // These checks form an else-if chain, so at most one open view is reset: the FAQ
                // query, or else the first visible detail pane.
                if (_isFAQLoaded)
                {
                    _fAQView.Value.ResetQuery();
                }
                else if (_CMProjectCategoryView.Value.IsLearnDetailItemVisible())
                {
                    _CMProjectCategoryView.Value.HideProjectDetail();
                }
                else if (_advancedFeatureCategoryView.Value.IsAdvanceFeatureDetailVisible())
                {
                    _advancedFeatureCategoryView.Value.HideAdvanceFeatureDetail();
                }
                else if (_sewingTechniqueView.Value.IsSewingProjectVisible())
                {
                    _sewingTechniqueView.Value.HideSewingProject();
                }
                // As on the small-viewport path, the switch flag is cleared only after LoadData
                // completes or fails.
                await loadDataTask.ContinueWith(t =>
                {
                    // Reading t.Exception observes the fault. The continuation itself finishes
                    // normally, so awaiting it does not throw into this handler.
                    if (t.Exception is not null)
                    {
                        Console.WriteLine("LoadData failed: " + t.Exception.Message);
                    }
                    _isMachineSwitching = false;
                });
            }
            // These fabric and technique resets run even when no machine was picked or re-entry
            // was blocked.
            sewingAssistantViewModel.Value.SelectedFabric = null;
            sewingAssistantViewModel.Value.SelectedTechnique = null;
            _sewingTechniqueViewModel.Value.SelectedFabric = null;
        };

        addMachineView.MachineAdded += async (sender, args) =>
        {
            // The switch flag is set but not cleared here. OnAppearing resets it when the page is
            // shown again after MachineListPage.
            _isMachineSwitching = true;
            addMachineSidesheet.DismissSideSheet();
            var parameters = new Dictionary<string, object>
            {
                { "shouldNavigateBack", true }

            };
            await navigationService.NavigateAsync("MachineListPage", parameters);
            // Fabric and technique selections are cleared once navigation to the machine list has
            // been awaited.
            sewingAssistantViewModel.Value.SelectedFabric = null;
            sewingAssistantViewModel.Value.SelectedTechnique = null;
            _sewingTechniqueViewModel.Value.SelectedFabric = null;
        };

        fabricView.ItemSelected += async (sender, args) =>
        {
            // This guards against a second selection while techniques load for the first one. The
            // flag is cleared only at the end, so an exception in LoadTechniues would leave it
            // set.
            if (_isFabricSelectionProcessing)
            {
                return;
            }
            _isFabricSelectionProcessing = true;
            // A deselection leaves CurrentSelection empty. No techniques load then, but the sheet
            // still closes and the technique view still opens.
            if (args.CurrentSelection.FirstOrDefault() is SelectionData selectedData)
            {
                await _homepageViewModel.LoadTechniues(selectedData, null);
            }
            fabricSideSheet.DismissSideSheet();
            // The technique view then replaces the row, with the tab strip hidden.
            _isSewingtechniqueLoaded = true;
            mainTab.IsVisible = false;
            contentRow.Children.Clear();
            contentRow.Children.Add(_sewingTechniqueView.Value);
            if (_sewingTechniqueViewModel.Value.SelectedTechnique != null)
            {
                Technique technique = _sewingTechniqueViewModel.Value.SelectedTechnique;
                sewingAssistantViewModel.Value.SelectedTechnique = new SelectionData
                {
                    ID = technique.ID,
                    Title = technique.Name,
                    Image = technique.Image,
                    Description = technique.Description
                };
                sewingAssistantView.Value.ScrollToTop();
                sewingAssistantSideSheet.ShowSideSheet();
                // The pending technique is consumed once its assistant sheet has been opened.
                _sewingTechniqueViewModel.Value.SelectedTechnique = null;
            }
            // EnableCoachMark is called on every pick; the overlay shows only while the sewing
            // walkthrough is unfinished.
            transparentOverlayLC.IsVisible = !_walkthroughPreference.SewingWalkthrough;
            _sewingTechniqueView.Value.EnableCoachMark(1, -2);
            _isFabricSelectionProcessing = false;
        };

        learningCompleteView.NavigateToSewingAssistant += async (_, _) =>
        {
            // Side-sheet completion path: all machine fabrics load, then the technique view opens
            // with both the technique and learning center flags set, so back returns through the
            // learning center home.
            await sewingAssistantViewModel.Value.LoadFabrics(settingsService.SelectedMachineId);
            _isSewingtechniqueLoaded = true;
            _isLearningCenterLoaded = true;
            contentRow.Children.Clear();
            contentRow.Children.Add(_sewingTechniqueView.Value);
            _sewingTechniqueViewModel.Value.ResetCategorySelection();
            learningCompletedSidesheet.DismissSideSheet();
            mainTab.IsVisible = false;
        };

        // GettingStartedCarousalViewModel completion shares the isAlertShowing field with
        // DownloadPDFFile, so a completion that arrives while a download alert is open is dropped.
        MessagingCenter.Subscribe<GettingStartedCarousalViewModel>(this, "Completed", async sender =>
        {
            if (!isAlertShowing)
            {
                isAlertShowing = true;
                await ShowLearningCompleteBottomSheetAsync();
                isAlertShowing = false;
            }
        });
    }

    /// <summary>
    /// Shows fabric choice. Compact layouts use the view-model popup; other layouts fill and open
    /// the fabric side sheet with the assistant view model's fabrics and mark the learning center's
    /// fabric sheet as displayed.
    /// </summary>
    [Obsolete]
    private void ShowFabricPopUp()
    {
        // On small viewports the fabric picker is a popup owned by the view model rather than the
        // side sheet.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            _homepageViewModel.LoadFabricSelectionPopupforMechanicalDevices();
            return;
        }
        fabricView.ItemsSource = sewingAssistantViewModel.Value.Fabrics;
        // The previous fabric is preselected only while the technique view is active. Entering
        // from elsewhere starts with no selection.
        if (sewingAssistantViewModel.Value.SelectedFabric != null && _isSewingtechniqueLoaded)
        {
            fabricView.SelectedItem = sewingAssistantViewModel.Value.SelectedFabric;
        }
        else
        {
            fabricView.SelectedItem = null;
        }
        fabricView.LoadFabrics();
        fabricView.ScrollToTop();
        fabricSideSheet.ShowSideSheet();
        // FabricSideSheet_Dismissed reports the sheet closed again, while that handler is
        // attached.
        _learningCenterHome.Value.SetFabricSheetDisplayedStatus(true);
        // A new Dismissed handler is attached each time the popup is shown and never removed, so
        // after several openings the category revert or set runs once per earlier call.
        fabricSideSheet.Dismissed += (sender, e) =>
        {
            // Closing with no fabric reverts the technique category choice; with a fabric, the
            // choice is confirmed.
            if (sewingAssistantViewModel.Value.SelectedFabric == null)
            {
                _sewingTechniqueViewModel.Value.RevertCategory();
            }
            else
            {
                _sewingTechniqueViewModel.Value.SetCategory();
            }

            // After the sewing walkthrough is complete, closing the sheet also opens the assistant
            // sheet for a pending technique.
            if (_walkthroughPreference.SewingWalkthrough)
            {
                fabricView.UnSubscribeEvents();
                if (sewingAssistantViewModel.Value.SelectedTechnique != null)
                {
                    sewingAssistantView.Value.ScrollToTop();
                    sewingAssistantSideSheet.ShowSideSheet();
                }
            }
        };
    }

    /// <summary>
    /// Shows the completion prompt after a get-started flow finishes. Compact layouts get a bottom
    /// sheet; larger ones get the machine tab plus the completion side sheet.
    /// </summary>
    [Obsolete]
    private async Task ShowLearningCompleteBottomSheetAsync()
    {
        // The semaphore allows one completion flow at a time, so two "Completed" messages cannot
        // create or show the sheet twice.
        await _semaphore.WaitAsync();
        try
        {
            if (DisplayUtility.ViewportSize.Equals(ViewportSize.Compact))
            {
                // The bottom sheet is reused while it exists. Its Dismissed handler clears the
                // field, so the next completion builds a new sheet and wires fresh handlers.
                if (learningCompleteBottomSheet == null)
                {
                    learningCompleteBottomSheet = new LearningCompleteBottomSheet();
                    // The sheet takes the machine currently held by the machine view model.
                    learningCompleteBottomSheet.SelectedMachine = machineViewModel.Value.SelectedMachine;
                    learningCompleteBottomSheet.NavigateToSewingAssistant += async (sender, args) =>
                    {
                        // The sheet is dismissed before the page moves to the sewing category
                        // list.
                        await learningCompleteBottomSheet.DismissAsync(true);
                        mainTab.IsVisible = false;
                        _isLearningCenterLoaded = true;
                        _homepageViewModel.ClearTechniques();
                        _homepageViewModel.ClearData();
                        // Entering through the category list means back and fabric dismissal later
                        // return to that list.
                        _isSewingCategoryLoaded = true;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_sewingCategoryView.Value);
                        if (_homepageViewModel.SelectedFabric != null)
                        {
                            _homepageViewModel.IsFabricSelected = true;
                            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                            {
                                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
                            }
                        }
                        else
                        {
                            _homepageViewModel.IsFabricSelected = false;
                            homePageContentViewBorder.Margin = new Thickness(0);
                        }
                    };

                    learningCompleteBottomSheet.Dismissed += LearningCompleteBottomSheet_Dismissed;
                }
                await learningCompleteBottomSheet.ShowAsync(true);
            }
            else
            {
                // The tab strip is shown and the new-user flag cleared, because the completion
                // flow leaves the new-user view.
                mainTab.IsVisible = true;
                _isNewUserLoaded = false;
                // On larger viewports, machine data is reloaded before the side sheet opens over
                // the machine tab, so that tab reflects the completed setup.
                await machineViewModel.Value.LoadMachineData(settingsService.SelectedMachineId);
                contentRow.Children.Clear();
                contentRow.Children.Add(myMachine);
                learningCompletedSidesheet.ShowSideSheet();
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private void LearningCompleteBottomSheet_Dismissed(object? sender, DismissOrigin e)
    {
        learningCompleteBottomSheet = null;
    }

    /// <summary>
    /// Swaps contentRow to the selected tab's view, matching tabs by their localized names and
    /// recording the choice on the view model.
    /// </summary>
    private void tabCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedItem = e.CurrentSelection.FirstOrDefault() as TabModel;
        // While a full-screen view such as FAQ, learning center, manual, product page, booklet or
        // new-user view is up, tab selection events are ignored, so content is not swapped
        // underneath it.
        if (selectedItem == null
            || _isFAQLoaded
            || _isLearningCenterLoaded
            || _isManualLoaded
            || _isProductPageLoaded
            || _isDesignBookletLoaded
            || _isNewUserLoaded)
        {
            return;
        }

        // The view model's selected tab is updated before the swap. LoadData later reuses it to
        // restore the same tab by name.
        _homepageViewModel.SelectedTab = selectedItem;

        // The swap is queued on the main thread, so HideLoadingIndicator at the end of this method
        // runs before the queued work shows the indicator. The indicator can stay visible
        // afterwards.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            contentRow.Children.Clear();
            ShowLoadingIndicator();

            // Tabs are told apart by their localized names; the machine tab is the one with an
            // empty name. Renaming a translation key's text changes which branch matches.
            if (selectedItem.TabName == "")
            {
                // Each tab view is wrapped once in its own grid and reused, so views are not
                // created again on every tab change.
                if (myMachine.Children.Count == 0)
                {
                    myMachine.Add(myMachineView.Value);
                }

                contentRow.Children.Add(myMachine);
            }
            else if (selectedItem.TabName == _sAI18N.GetString2(LanguageKeys.sewing_assistant_accessories_tab_title))
            {
                if (accessories.Children.Count == 0)
                {
                    accessories.Add(_accessoriesTabView.Value);
                }

                contentRow.Children.Add(accessories);
                _homepageViewModel.TriggerAccessoriesViewEvent(selectedMachineName);
            }
            else if (selectedItem.TabName == _sAI18N.GetString2(LanguageKeys.sewing_assistant_stitches_tab_title) || selectedItem.TabName == _sAI18N.GetString2(LanguageKeys.sewing_assistant_utility_stitches_tab_title))
            {
                // The stitches tab can carry either of two labels, because LoadData picks the
                // utility label for machines in the computerized list.
                if (stitches.Children.Count == 0)
                {
                    stitches.Add(_stitchesView.Value);
                }

                contentRow.Children.Add(stitches);
                _homepageViewModel.TriggerStitchesViewEvent(selectedMachineName);
            }
            else if (selectedItem.TabName == _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_tab_title))
            {
                if (parts.Children.Count == 0)
                {
                    parts.Add(_partsView.Value);
                }

                contentRow.Children.Add(parts);
                _homepageViewModel.TriggerPartsViewEvent(selectedMachineName);
            }
        });

        HideLoadingIndicator();
    }

    /// <summary>
    /// Visibility and animation of the spinner are switched together here, in HideLoadingIndicator
    /// and inline in LoadData.
    /// </summary>
    private void ShowLoadingIndicator()
    {
        loadIndicator.IsVisible = true;
        loadIndicator.IsRunning = true;
    }

    private void HideLoadingIndicator()
    {
        loadIndicator.IsVisible = false;
        loadIndicator.IsRunning = false;
    }

    private void TabItem_Tapped(object sender, EventArgs e)
    {
        if (sender is Border border)
        {
            var tabModel = border.BindingContext as TabModel;
        }
    }

    /// <summary>
    /// Opens machine switching. Compact layouts get a new bottom sheet each time, with handlers for
    /// selection, adding and dismissal. Larger layouts use the shared add-machine side sheet, whose
    /// handlers are wired at construction.
    /// </summary>
    [Obsolete]
    private async void Machine_Switch_Tapped(object sender, System.EventArgs e)
    {
        if (DisplayUtility.ViewportSize.Equals(ViewportSize.Compact))
        {
            // The flag blocks a second sheet while one is open. It is cleared only by the sheet's
            // Dismissed handler.
            if (!isSwitchMachineBottomSheetShowing)
            {
                isSwitchMachineBottomSheetShowing = true;
                // A new sheet instance is built for each opening, so the handlers below belong to
                // this instance.
                addMachineBottomSheet = new AddMachineBottomSheet();

                // Only machines with Selected greater than 0 are offered. If the stored id is
                // among them, it is preselected.
                IEnumerable<Machine> selectedMachines = (await machineRepository.GetAll()).Where(machine => machine.Selected > 0);

                addMachineBottomSheet.ItemsSource = selectedMachines;

                Machine selectedMachine = selectedMachines.Where(m => m.ID == settingsService.SelectedMachineId).FirstOrDefault();

                if (selectedMachine is not null)
                {
                    addMachineBottomSheet.SelectedItem = selectedMachine;
                }
                addMachineBottomSheet.LoadMachines();
                // The selection and add handlers are attached only after ShowAsync completes, so a
                // selection made before then is not handled.
                await addMachineBottomSheet.ShowAsync(true);

                addMachineBottomSheet.ItemSelected += async (s, args) =>
                {
                    // This blocks re-entry while a switch runs. The flag is reset only after
                    // LoadData finishes, whether it succeeded or failed.
                    if (_isMachineSwitching)
                    {
                        return; // Prevent re-entry during machine switch
                    }

                    if (args.CurrentSelection.FirstOrDefault() is Machine selectedMachine)
                    {
                        _isMachineSwitching = true;
                        settingsService.SelectedMachineId = selectedMachine.ID;
                        // Start loading data asynchronously and track task
                        var loadDataTask = LoadData(selectedMachine.ID, selectedMachine.Name);
                        _homepageViewModel.TriggerMachineSwitchEvent(selectedMachine.Name);
                        // The sheet is dismissed only while it is still marked as showing.
                        if (isSwitchMachineBottomSheetShowing)
                        {
                            await addMachineBottomSheet.DismissAsync(true);
                        }
                        // Unlike the side-sheet path, only the FAQ query is reset here; open
                        // detail panes are left as they are.
                        if (_isFAQLoaded)
                        {
                            _fAQView.Value.ResetQuery();
                        }
                        // Wait for LoadData to complete before resetting _isMachineSwitching
                        await loadDataTask.ContinueWith(t =>
                        {
                            if (t.Exception is not null)
                            {
                                Console.WriteLine("LoadData failed: " + t.Exception.Message);
                            }
                            _isMachineSwitching = false;
                        });
                    }
                };

                addMachineBottomSheet.MachineAdded += async (sender, args) =>
                {
                    // As in the side-sheet MachineAdded handler, the switch flag stays set until
                    // OnAppearing clears it.
                    _isMachineSwitching = true;
                    await addMachineBottomSheet.DismissAsync(true);
                    var parameters = new Dictionary<string, object>
                    {
                        { "shouldNavigateBack", true }
                    };
                    await navigationService.NavigateAsync("MachineListPage", parameters);
                };

                addMachineBottomSheet.Dismissed += async (s, args) =>
                {
                    // Clearing the flag lets the next tap build a fresh sheet.
                    isSwitchMachineBottomSheetShowing = false;
                };
            }
        }
        else
        {
            // The side sheet is filled and opened only when it is not already on screen.
            if (addMachineSidesheet.IsVisible == false)
            {
                IEnumerable<Machine> selectedMachines = (await machineRepository.GetAll()).Where(machine => machine.Selected > 0);
                Machine selectedMachine = selectedMachines.Where(m => m.ID == settingsService.SelectedMachineId).FirstOrDefault();

                addMachineView.ItemsSource = selectedMachines;
                if (selectedMachine is not null)
                {
                    addMachineView.SelectedItem = selectedMachine;
                }
                addMachineView.LoadMachines();
                addMachineSidesheet.ShowSideSheet();
            }
        }
        // The FAQ keyboard is hidden whichever switcher was opened.
        if (_isFAQLoaded)
        {
            _fAQView.Value.HideKeyboard();
        }
    }
    /// <summary>
    /// Back handling dismisses the topmost overlay first, then steps back through the nested views
    /// on tab 0. Only with nothing left open does it leave the page. It returns true in every
    /// handled case, so the platform never closes the page directly.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Open bottom sheets are handled first, then side sheets, then the nested views of the
        // current tab.
        if (addMachineBottomSheet != null && addMachineBottomSheet.IsLoaded)
        {
            // DismissAsync is started but not awaited, because this override is synchronous; true
            // is returned straight away.
            addMachineBottomSheet.DismissAsync(true);
            return true;
        }
        if (fabricSelectionBottomSheet != null && fabricSelectionBottomSheet.IsLoaded)
        {
            fabricSelectionBottomSheet.DismissAsync(true);
            return true;
        }
        if (learningCompleteBottomSheet != null && learningCompleteBottomSheet.IsLoaded)
        {
            learningCompleteBottomSheet.DismissAsync(true);
            return true;
        }
        if (deleteMachineSidesheet.IsVisible == true)
        {
            deleteMachineSidesheet.DismissSideSheet();
            return true;
        }
        if (learningCompletedSidesheet.IsVisible == true)
        {
            learningCompletedSidesheet.DismissSideSheet();
            return true;
        }
        if (addMachineSidesheet.IsVisible == true)
        {
            addMachineSidesheet.DismissSideSheet();
            return true;
        }
        // While the sewing walkthrough is unfinished, back is consumed but the assistant and
        // fabric sheets stay open, keeping the coach mark on screen.
        if (sewingAssistantSideSheet.IsVisible == true)
        {
            if (_walkthroughPreference.SewingWalkthrough)
            {
                sewingAssistantSideSheet.DismissSideSheet();
            }
            return true;
        }
        if (fabricSideSheet.IsVisible == true)
        {
            if (_walkthroughPreference.SewingWalkthrough)
            {
                fabricSideSheet.DismissSideSheet();
            }
            return true;
        }

        // Case numbers are the position values of the tabs. Apart from positions 0–3 given in
        // LoadData, no other source of these numbers appears here.
        switch (mainTab.SelectedTab.Position)
        {
            case 0:
                {
                    // On the machine tab, the branch order is the unwind order. Deeper views come
                    // before their parents, and _isLearningCenterLoaded, which stays true beneath
                    // learning subviews, is reached only after those are closed.
                    if (_isFAQLoaded)
                    {
                        _isFAQLoaded = false;
                        _fAQView.Value.HideKeyboard();
                        _fAQView.Value.ResetQuery();
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        contentRow.Children.Add(myMachine);
                        return true;
                    }
                    else if (_isProjectReaderCategoriesLoaded)
                    {
                        // Back from the project-reader categories returns to the learning center
                        // home and drops fabric data and the fabric-bar margin.
                        _isProjectReaderCategoriesLoaded = false;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        _homepageViewModel.ClearData();
                        homePageContentViewBorder.Margin = new(0);
                        return true;
                    }
                    else if (_isProjectReaderGroupsLoaded)
                    {
                        // Back from a project group restores the category list and sets its flag
                        // again.
                        _isProjectReaderGroupsLoaded = false;
                        _isProjectReaderCategoriesLoaded = true;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_projectCategoryView.Value);
                        return true;
                    }
                    else if (_isProjectReaderUserLoaded)
                    {
                        // Leaving the vault cancels the synchronisation started when it opened.
                        _projectVaultViewModel.CancelVaultProjectSynchronization();
                        _isProjectReaderUserLoaded = false;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        return true;
                    }
                    else if (_isCMProjectGroupLoaded)
                    {
                        _isCMProjectGroupLoaded = false;
                        _isCMProjectReaderCategoriesLoaded = true;
                        // The category view is added without clearing the row, so it sits
                        // alongside the group view that was already there.
                        contentRow.Children.Add(_CMProjectCategoryView.Value);
                        return true;
                    }
                    else if (_CMProjectCategoryView.Value.IsLearnDetailItemVisible())
                    {
                        // An open get-started project detail closes before its category list.
                        _CMProjectCategoryView.Value.HideProjectDetail();
                        return true;
                    }
                    else if (_isCMProjectReaderCategoriesLoaded)
                    {
                        _isCMProjectReaderCategoriesLoaded = false;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        return true;
                    }
                    else if (_advancedFeatureCategoryView.Value.IsAdvanceFeatureDetailVisible())
                    {
                        _advancedFeatureCategoryView.Value.HideAdvanceFeatureDetail();
                        return true;
                    }
                    else if (_isAdvancedFeatureGroupLoaded)
                    {
                        _isAdvancedFeatureGroupLoaded = false;
                        _isAdvancedFeatureViewLoaded = true;
                        contentRow.Children.Add(_advancedFeatureCategoryView.Value);
                        return true;
                    }
                    else if (_isAdvancedFeatureViewLoaded)
                    {
                        _isAdvancedFeatureViewLoaded = false;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        return true;
                    }

                    else if (_sewingTechniqueView.Value.IsSewingProjectVisible())
                    {
                        _sewingTechniqueView.Value.HideSewingProject();
                        return true;
                    }              
                    else if (_isSewingAssistantLoaded)
                    {
                        // Back from the assistant clears the fabric on all three view models. It
                        // returns to the category list when the flow came from there, and to the
                        // learning center home otherwise.
                        _isSewingtechniqueLoaded = false;
                        _isSewingAssistantLoaded = false;
                        _homepageViewModel.SelectedFabric = null;
                        sewingAssistantViewModel.Value.SelectedFabric = null;
                        _sewingTechniqueViewModel.Value.SelectedFabric = null;
                        contentRow.Children.Clear();
                        if (!_isSewingCategoryLoaded)
                        {
                            _isLearningCenterLoaded = true;
                            contentRow.Children.Add(_learningCenterHome.Value);
                            _learningCenterHome.Value.FadeInCoachMark();
                        }
                        else
                        {
                            contentRow.Children.Add(_sewingCategoryView.Value);
                        }
                        return true;
                    }
                    else if (_isSewingtechniqueLoaded)
                    {
                        // Back from the technique list clears techniques and data, returns to the
                        // same place as the assistant branch and resets the fabric-bar margin.
                        _isSewingtechniqueLoaded = false;
                        contentRow.Children.Clear();
                        _homepageViewModel.ClearTechniques();
                        _homepageViewModel.ClearData();
                        _sewingTechniqueViewModel.Value.SelectedFabric = null;
                        if (!_isSewingCategoryLoaded)
                        {
                            _isLearningCenterLoaded = true;
                            contentRow.Children.Add(_learningCenterHome.Value);
                            _learningCenterHome.Value.FadeInCoachMark();
                        }
                        else
                        {
                            contentRow.Children.Add(_sewingCategoryView.Value);
                        }
                        homePageContentViewBorder.Margin = new(0);
                        return true;
                    }
                    else if (_isSewingCategoryLoaded)
                    {
                        // Back from the sewing category list returns to the learning center home
                        // and clears technique data.
                        _isSewingCategoryLoaded = false;
                        contentRow.Children.Clear();
                        _homepageViewModel.ClearTechniques();
                        _homepageViewModel.ClearData();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        _learningCenterHome.Value.FadeInCoachMark();
                        return true;
                    }
                    else if (_isLearnTabLoaded)
                    {
                        _isLearnTabLoaded = false;
                        _isLearningCenterLoaded = true;
                        sewingAssistantViewModel.Value.ClearSewingAsssitantData();
                        contentRow.Children.Clear();
                        contentRow.Children.Add(_learningCenterHome.Value);
                        return true;
                    }
                    else if (_isLearningCenterLoaded)
                    {
                        // Leaving the learning center shows the tab strip and the machine tab
                        // again and clears the sewing assistant data.
                        _isLearningCenterLoaded = false;
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        sewingAssistantViewModel.Value.ClearSewingAsssitantData();
                        contentRow.Children.Add(myMachine);
                        return true;
                    }
                    else if (_isManualLoaded)
                    {
                        _isManualLoaded = false;
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        contentRow.Children.Add(myMachine);
                        return true;
                    }
                    else if (_isProductPageLoaded)
                    {
                        // The product page first navigates back inside its own web view and
                        // returns to the machine tab only when there is no history left.
                        if (!_productPageView.canGoBack())
                        {
                            _isProductPageLoaded = false;
                            contentRow.Children.Clear();
                            mainTab.IsVisible = true;
                            contentRow.Children.Add(myMachine);
                            return true;
                        }
                        else
                        {
                            _productPageView.GoBack();
                            return true;
                        }
                    }
                    else if (_isNewUserLoaded)
                    {
                        _isNewUserLoaded = false;
                        mainTab.IsVisible = true;
                        contentRow.Children.Clear();
                        contentRow.Children.Add(myMachine);
                        return true;
                    }
                    else if (_isDesignBookletLoaded)
                    {
                        _isDesignBookletLoaded = false;
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        contentRow.Children.Add(myMachine);
                        return true;
                    }
                    else if (myMachineView != null && myMachineView.Value.IsMoreMachineBottomSheetLoaded())
                    {
                        // The machine view's more-machine sheet is closed before back can leave
                        // the page.
                        myMachineView.Value.DismissMoreMachineBottomSheet();
                        return true;
                    }
                    else
                    {
                        // The page is leaving, so the carousel "Completed" subscription is dropped
                        // and the machine view's coach-mark index is reset for the next visit.
                        navigationService.GoBackAsync();
                        myMachineView.Value.previousCoachMarkIndex = -1;
                        MessagingCenter.Unsubscribe<GettingStartedCarousalViewModel>(this, "Completed");
                        return true;
                    }
                }
            // Positions 4 and 5 handle back by closing the assistant's selection sheets, or by
            // returning to the first tab.
            case 4:
                // On this tab, back closes open selection sheets before returning to the
                // first tab.
                if (sewingAssistantView.Value.IsFabricSelectionLoaded())
                {
                    sewingAssistantView.Value.FabricSelectionDismiss();

                }
                else if (sewingAssistantView.Value.IsTechniqueSelectionLoaded())
                {
                    sewingAssistantView.Value.TechniqueSelectionDismiss();
                }
                else
                {
                    _homepageViewModel.SelectedTab = _homepageViewModel.TabItems[0];
                }
                return true;
            case 5:
                _homepageViewModel.SelectedTab = _homepageViewModel.TabItems[0];
                return true;
            case 1:
                // Each detail tab closes its own detail sheet first and returns to the first tab
                // on the next press.
                if (_accessoriesTabView.Value.IsDetailsBottomSheetLoaded())
                {
                    _accessoriesTabView.Value.DismissDetailsBottomSheet();
                }
                else
                {
                    _homepageViewModel.SelectedTab = _homepageViewModel.TabItems[0];
                }
                return true;
            case 2:
                if (_stitchesView.Value.IsDetailsBottomSheetLoaded())
                {
                    _stitchesView.Value.DismissDetailsBottomSheet();
                }
                else
                {
                    _homepageViewModel.SelectedTab = _homepageViewModel.TabItems[0];
                }
                return true;
            case 3:
                if (_partsView.Value.IsPartDetailsLoaded())
                {
                    _partsView.Value.DismissPartDetailsBottomSheet();
                }
                else
                {
                    _homepageViewModel.SelectedTab = _homepageViewModel.TabItems[0];
                }
                return true;
            // Returning false leaves the back press to the platform.
            default:
                return false;
        }
    }

    /// <summary>
    /// Each time the page shows, it starts any unfinished walkthroughs and their handlers, reloads
    /// data for the stored machine, requests portrait and resubscribes to the get-started
    /// completion message.
    /// </summary>
    [Obsolete]
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (!_walkthroughPreference.MyMachineWalkthrough)
        {
            // ResetCoachMarkList is called with true here; LoadData calls it again with the
            // accessories result.
            _homepageViewModel.ResetCoachMarkList(true);
            // Waiting one second gives layout time to run before the coach mark is shown and
            // positioned from element bounds.
            await Task.Delay(1000);
            // Moving the index up and back down forces the coach mark to redo its index-change
            // handling at the same index before it is positioned.
            coachmark.IsVisible = true;
            coachmark.CoachMarkIndex++;
            coachmark.CoachMarkIndex--;
            ResetCoachMarkPosition(coachmark.CoachMarkIndex);
            // These handlers are attached on every appearance while the walkthrough is unfinished,
            // and detached only in coachmark_Dismissed once the walkthrough is marked complete.
            myMachineView.Value.MyMachineViewSizeChanged += CalculateCoachmarkPositions;
            coachmark.IndexChanging += MyMachineCoachmark_IndexChanging;
            coachmark.IndexChanged += coachmark_IndexChanged;
        }
        // Learning center coach marks are enabled only for machines where IsJoyOs returns false.
        if (!_walkthroughPreference.LearningCenterWalkthrough && !_learningCenterViewModel.Value.IsJoyOs(settingsService.SelectedMachineId))
        {
            _learningCenterViewModel.Value.IsCoachMarkVisible = !_walkthroughPreference.LearningCenterWalkthrough;
            _learningCenterHome.Value.EnableCoachMark();
        }

        if (!_walkthroughPreference.SewingWalkthrough)
        {
            _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(true);
            // The fabric sheet's coach-mark handlers are attached on appearance while the sewing
            // walkthrough is unfinished. The technique view's CoachMarkDismissed handler detaches
            // them once it is complete.
            fabricSideSheet.Displayed += FabricSideSheet_Displayed;
            fabricSideSheet.Dismissed += FabricSideSheet_Dismissed;
        }

        if (!_walkthroughPreference.SewingSettingsWalkthrough)
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                sewingAssistantViewModel.Value.IsCoachMarkVisible = !_walkthroughPreference.SewingWalkthrough;
            }
            // The settings coach mark hooks into the assistant sheet's Displayed event while that
            // walkthrough is unfinished.
            sewingAssistantSideSheet.Displayed += SewingAssistantSideSheet_Displayed;
        }

        if (!_walkthroughPreference.TipsAndTricksWalkthrough)
        {
            _fAQView.Value.EnableCoachMark();
        }

        var machineId = settingsService.SelectedMachineId;

        // With no selected machines, or none matching the stored id, LoadData is not called and
        // the row keeps its current content.
        List<Machine> allMachines = await machineRepository.GetSelectedMachines();
        if (allMachines.Count != 0)
        {
            Machine machine = allMachines.Where(m => m.ID == settingsService.SelectedMachineId).FirstOrDefault();
            if (machine != null)
            {
                selectedMachineName = machine.Name;
                try
                {
                    // A failure in LoadData is logged and the page stays up.
                    await LoadData(machineId, selectedMachineName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in LoadData: " + ex.Message);
                }
            }
        }
        // Portrait orientation is requested after loading, each time the page appears.
        MauiDeviceOrientationService orientationSetter = new MauiDeviceOrientationService();
        orientationSetter.SetOrientationPortrait();

        // This local shadows the field of the same name, so the GetStartedViewModel subscription
        // guards only against its own re-entry. ShowLearningCompleteBottomSheetAsync still
        // serialises through the semaphore.
        bool isAlertShowing = false;
        _isMachineSwitching = false;
        // Unsubscribing first keeps a single GetStartedViewModel subscription across repeated
        // appearances.
        MessagingCenter.Unsubscribe<GetStartedViewModel>(this, "Completed");
        MessagingCenter.Subscribe<GetStartedViewModel>(this, "Completed", async sender =>
        {
            if (!isAlertShowing)
            {
                isAlertShowing = true;
                await ShowLearningCompleteBottomSheetAsync();
                isAlertShowing = false;

            }
        });
    }

    /// <summary>
    /// Rebuilds the page for one machine. It runs every per-machine load in parallel, then uses
    /// their result counts to rebuild the tabs, help actions and coach-mark steps, and restores or
    /// drops the open full-screen view.
    /// </summary>
    [Obsolete]
    private async Task LoadData(string selectedMachineId, string machineName)
    {
        // Clearing the tabs here empties the strip while loading; they are cleared again just
        // before the rebuild.
        _homepageViewModel.TabItems.Clear();
        loadIndicator.IsRunning = true;
        loadIndicator.IsVisible = true;

        contentRow.Children.Clear();

        // Read before the loads start; its Manufacturer decides the product-page icon later.
        var machine = await machineRepository.GetMachineByID(selectedMachineId);

        // The order of this list matters. Later code reads results by index: 2 is get-started
        // lessons, 3 parts, 4 stitches, 5 accessories, 6 FAQs, 7 learning-center tabs, 8 manual, 9
        // product URL, 11 machine data and 13 design booklet. Inserting or reordering an entry
        // shifts every one of those lookups.
        List<Task<int>> tasks = new List<Task<int>>
        {
            sewingAssistantViewModel.Value.LoadFabrics(selectedMachineId),
            _learnTabViewModel.Value.LoadLessons(selectedMachineId, _isMachineSwitching),
            _getStartedViewModel.Value.LoadLessons(selectedMachineId, _isMachineSwitching),
            _partsViewModel.Value.LoadDataAsync(selectedMachineId, machineName),
            _stitchesViewModel.Value.LoadStitches(selectedMachineId, machineName),
            _accessoriesViewModel.Value.LoadAccessories(selectedMachineId, machineName),
            _fAQViewModel.Value.LoadFAQs(selectedMachineId),
            _learningCenterViewModel.Value.LoadTabs(selectedMachineId),
            _pDFViewerViewModel.Value.LoadManual(selectedMachineId),
            _productPageViewModel.Value.LoadProductUrl(selectedMachineId),
            _homepageViewModel.LoadMachineData(selectedMachineId),
            machineViewModel.Value.LoadMachineData(selectedMachineId),
            _homepageViewModel.LoadFabrics(selectedMachineId),
            _pDFViewerViewModel.Value.LoadDesignBooklet(selectedMachineId),
            _learningCenterViewModel.Value.LoadTechniques(selectedMachineId),
            _homepageViewModel.LoadSewingCategories(selectedMachineId),
            _advancedFeatureViewModel.Value.LoadAdvancedFeature(selectedMachineId),
        };
        // If any load throws, WhenAll rethrows here and nothing below runs. OnAppearing and the
        // switch handlers catch and log the failure.
        await Task.WhenAll(tasks);
        // tasks[5] is the accessories load, so the coach-mark list keeps its accessories step only
        // when that load returned at least one item. The same count decides whether the
        // Accessories tab is added below.
        _homepageViewModel.ResetCoachMarkList(tasks[5].Result > 0);

        // The learn and get-started view models are reinitialised, and their views rebuilt, when a
        // switch is in progress or when the get-started model still holds another machine. The
        // recreated LearnTabView needs its BackTapped handler wired again, because the one
        // attached in InitializeEventHandlers belongs to the discarded instance.
        if (_isMachineSwitching || _getStartedViewModel.Value.SelectedMachine?.ID != selectedMachineId)
        {
            // InitializeAsync is awaited on both lesson view models before the views are rebuilt
            // over them.
            await _learnTabViewModel.Value.InitializeAsync(selectedMachineId);
            await _getStartedViewModel.Value.InitializeAsync(selectedMachineId);
            _learnTabView = new Lazy<LearnTabView>(() => new LearnTabView(_learnTabViewModel.Value));
            _learnTabView.Value.BackTapped += async (sender, e) =>
            {
                _isLearnTabLoaded = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterHome.Value);
            };
            // The new-user view is rebuilt lazily on the reinitialised get-started view model.
            _newUserGetStartedView = new Lazy<NewUserGetStartedView>(() => new NewUserGetStartedView(_getStartedViewModel.Value, _walkthroughPreference));
        }

        string projectReaderId = null;
        // Any exception while building or reading the mapping leaves projectReaderId null, the
        // same as a machine without a mapping.
        try
        {
            if (Constants.MakeProjectReaderMachineMapping().TryGetValue(selectedMachineId, out string readerId))
            {
                projectReaderId = readerId;
            }
        }
        catch { }

        _homepageViewModel.TabItems.Clear();

        // The machine tab (empty TabName, position 0) is added only when machine data loaded with
        // a result of exactly 1. Without it TabItems may have no item for the First() calls at the
        // end of this method.
        if (tasks[11].Result == 1)
        {
            // Positions are fixed per tab type, not by the order tabs are added, so the
            // back-button cases keep matching when some tabs are missing.
            _homepageViewModel.TabItems.Add(new TabModel
            {
                TabName = "",
                TabImage = _homepageViewModel.SelectedMachine.ThumbnailImage,
                Position = 0,
                IsLocalImage = false,
            });
        }

        // Example: if accessories return 0, stitches 12 and parts 5, the strip holds machine (0),
        // stitches (2) and parts (3), and the accessories coach-mark step was dropped above.
        if (tasks[5].Result > 0)
        {
            _homepageViewModel.TabItems.Add(new TabModel
            {
                TabName = _sAI18N.GetString2(LanguageKeys.sewing_assistant_accessories_tab_title),
                TabImage = FontIcons.Accesories_16,
                Position = 1,
                TabLabel = _sAI18N.GetString2(LanguageKeys.sewing_assistant_accessories_tab_title)
            });
        }

        if (tasks[4].Result > 0)
        {
            // Machines in the computerized list get the utility-stitches label; tab selection
            // accepts either label.
            if (Constants.ComputerizedMachineIDList.Contains(selectedMachineId))
            {
                _homepageViewModel.TabItems.Add(new TabModel
                {
                    TabName = _sAI18N.GetString2(LanguageKeys.sewing_assistant_utility_stitches_tab_title),
                    TabImage = FontIcons.Stitch_16,
                    Position = 2,
                    TabLabel = _sAI18N.GetString2(LanguageKeys.sewing_assistant_utility_stitches_tab_title)
                });
            }
            else
            {
                _homepageViewModel.TabItems.Add(new TabModel
                {
                    TabName = _sAI18N.GetString2(LanguageKeys.sewing_assistant_stitches_tab_title),
                    TabImage = FontIcons.Stitch_16,
                    Position = 2,
                    TabLabel = _sAI18N.GetString2(LanguageKeys.sewing_assistant_stitches_tab_title)
                });
            }
        }
        if (tasks[3].Result > 0)
        {
            _homepageViewModel.TabItems.Add(new TabModel
            {
                TabName = _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_tab_title),
                TabImage = FontIcons.Parts_16,
                Position = 3,
                TabLabel = _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_tab_title)
            });
        }

        // Help actions are rebuilt on the main thread without awaiting. The code after this block,
        // including the SelectedTab reset, can therefore run before the manual, FAQ, product-page
        // and booklet views are swapped here.
        Device.BeginInvokeOnMainThread(async () =>
        {
            // Help actions are collected in display order: manual, tips, product page, booklet.
            List<MachineAction> _MachineActions = new List<MachineAction>();
            machineViewModel.Value.IsHelpActionVisible = true;

            // A fresh PDFViewer is made for every load, so an open manual view is re-added from
            // the new instance. If the file is not downloaded yet, the page falls back to the
            // machine tab instead.
            if (tasks[8].Result == 1)
            {
                // A result of 1 means a manual exists, so the viewer is rebuilt with the current
                // file name.
                manual = new PDFViewer(_pDFViewerViewModel.Value.PdfFileName);
                if (_isManualLoaded)
                {
                    if (!_pDFViewerViewModel.Value.IsPdfFileDownloaded)
                    {
                        _isManualLoaded = false;
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        contentRow.Children.Add(myMachine);
                    }
                    else
                    {
                        contentRow.Children.Clear();
                        mainTab.IsVisible = false;
                        contentRow.Children.Add(manual);
                    }
                }

                _MachineActions.Add(new MachineAction
                {
                    Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_help_user_manual_title),
                    Image = FontIcons.User_manual_24,
                });
            }
            else
            {
                // Without a manual, an open manual view is closed back to the machine tab.
                if (_isManualLoaded)
                {
                    _isManualLoaded = false;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = true;
                    contentRow.Children.Add(myMachine);
                }
            }

            // The tips action appears when the FAQ load returned at least one item. An open FAQ
            // view is re-added under the same condition and closed otherwise.
            if (tasks[6].Result > 0)
            {
                _MachineActions.Add(new MachineAction
                {
                    Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_tips_and_tricks_title),
                    Image = FontIcons.Help_24,
                });
                machineViewModel.Value.IsHelpActionVisible = true;

                if (_isFAQLoaded)
                {
                    mainTab.IsVisible = false;
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_fAQView.Value);
                }
            }
            else
            {
                if (_isFAQLoaded)
                {
                    _isFAQLoaded = false;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = true;
                    contentRow.Children.Add(myMachine);
                }
            }

            if (tasks[9].Result == 1)
            {

                // Only these manufacturer names get a product-page action. Any other manufacturer
                // still gets a ProductPageView built, but no entry in the help list.
                switch (machine.Manufacturer)
                {
                    case "Singer":
                        _MachineActions.Add(new MachineAction
                        {
                            Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_help_product_page_title),
                            Image = "icon_singer"
                        });
                        break;
                    case "Calrelix":
                        _MachineActions.Add(new MachineAction
                        {
                            Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_help_product_page_title),
                            Image = "icon_calrelix"
                        });
                        break;
                    case "Landelio Viking":
                        _MachineActions.Add(new MachineAction
                        {
                            Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_help_product_page_title),
                            Image = "icon_viking"
                        });
                        break;

                }
                // The product page view is rebuilt from the current web view source whenever a
                // product URL loaded, whatever the manufacturer.
                _productPageView = new ProductPageView(_productPageViewModel.Value.WebViewSource, navigationService);

                if (_isProductPageLoaded)
                {
                    mainTab.IsVisible = false;
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_productPageView);
                }
            }
            else
            {
                if (_isProductPageLoaded)
                {
                    _isProductPageLoaded = false;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = true;
                    contentRow.Children.Add(myMachine);
                }
            }

            if (tasks[13].Result == 1)
            {
                // Booklet handling mirrors the manual: rebuild, re-add if open and downloaded, and
                // fall back otherwise.
                designBooklet = new PDFViewer(_pDFViewerViewModel.Value.DesignBookletName);
                if (_isDesignBookletLoaded)
                {
                    if (!_pDFViewerViewModel.Value.IsDesignBookletDownloaded)
                    {
                        _isDesignBookletLoaded = false;
                        contentRow.Children.Clear();
                        mainTab.IsVisible = true;
                        contentRow.Children.Add(myMachine);
                    }
                    else
                    {
                        contentRow.Children.Clear();
                        contentRow.Children.Add(designBooklet);
                    }
                }
                _MachineActions.Add(new MachineAction
                {
                    Action = _sAI18N.GetString2(LanguageKeys.sewing_assistant_design_booklet),
                    Image = FontIcons.Design_booklet,
                });
            }
            else
            {
                if (_isDesignBookletLoaded)
                {
                    _isDesignBookletLoaded = false;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = true;
                    contentRow.Children.Add(myMachine);
                }
            }

            // ReplaceRange swaps the whole help list in one call.
            machineViewModel.Value.HelpActions.ReplaceRange(_MachineActions);

            // If no help action qualified, the help section is hidden, even though
            // IsHelpActionVisible was set true at the start of this block.
            if (_MachineActions.Count <= 0)
            {
                machineViewModel.Value.IsHelpActionVisible = false;
            }
        });

        // A positive get-started count keeps an open new-user view only while the setup wizard is
        // still visible. Otherwise, or without lessons, the page falls back to the machine tab.
        if (tasks[2].Result > 0)
        {
            if (_isNewUserLoaded)
            {
                if (machineViewModel.Value.IsSetupWizardVisible)
                {
                    _isNewUserLoaded = true;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = false;
                    contentRow.Children.Add(_newUserGetStartedView.Value);
                    // Clearing the selected tab here makes the tab restore below pick the first
                    // tab.
                    _homepageViewModel.SelectedTab = null;
                }
                else
                {
                    _isNewUserLoaded = false;
                    contentRow.Children.Clear();
                    mainTab.IsVisible = true;
                    contentRow.Children.Add(myMachine);
                }
            }
        }
        else
        {
            if (_isNewUserLoaded)
            {
                _isNewUserLoaded = false;
                contentRow.Children.Clear();
                mainTab.IsVisible = true;
                contentRow.Children.Add(myMachine);
            }
        }

        // When the project category view model still points at another machine, all project-reader
        // flags are cleared and fabric data reset. This stops a category or group view from the
        // previous machine being restored below.
        if (_projectCategoryViewModel.SelectedMachineID != selectedMachineId)
        {
            _projectCategoryViewModel.SelectedMachineID = selectedMachineId;

            if (_isProjectReaderCategoriesLoaded || _isProjectReaderGroupsLoaded || _isProjectReaderUserLoaded)
            {
                _isProjectReaderCategoriesLoaded = false;
                _isProjectReaderGroupsLoaded = false;
                _isProjectReaderUserLoaded = false;
            }
            _homepageViewModel.ClearData();
            homePageContentViewBorder.Margin = new(0);
        }

        // The learning center is shown when tabs exist, except on desktop for machines that have a
        // project-reader mapping.
        if (tasks[7].Result > 0 && (DeviceInfo.Idiom != DeviceIdiom.Desktop || string.IsNullOrEmpty(projectReaderId)))
        {
            machineViewModel.Value.IsLearningCenterVisible = true;
            // The learning center step joins the machine walkthrough whenever the learning center
            // is visible.
            _homepageViewModel.AddCoachMarkItems(_sewingWalkthrough.MyMachineWalkthroughLearningCenter);

            _CMProjectCategoryViewModel.Value.SelectedMachineID = selectedMachineId;
            if (_learningCenterViewModel.Value.IsMultipleCategoryAvailable)
            {
                // Projects load with the homepage fabric id, or with null when no fabric is
                // chosen.
                await _CMProjectCategoryViewModel.Value.LoadProjects(selectedMachineId, _homepageViewModel.SelectedFabric?.ID);
            }

            // Open learning views are restored in a fixed priority order, and the first matching
            // flag wins.
            if (_isProjectReaderGroupsLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectGroupView.Value);
            }
            else if (_isProjectReaderCategoriesLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectCategoryView.Value);
            }
            else if (_isProjectReaderUserLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectVaultView.Value);
                // Restoring the vault view restarts its synchronisation.
                await _projectVaultViewModel.StartVaultProjectSynchronization();
            }
            else if (_isLearnTabLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                // During a machine switch, each nested learning view falls back to the learning
                // center home, because its content belonged to the previous machine. On a plain
                // reload, the same view is restored.
                if (_isMachineSwitching)
                {
                    _isLearnTabLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_learnTabView.Value);
                }
            }
            else if (_isCMProjectGroupLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isCMProjectGroupLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_CMProjectGroupView.Value);
                }
            }
            else if (_isCMProjectReaderCategoriesLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isCMProjectReaderCategoriesLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_CMProjectCategoryView.Value);
                }
            }
            else if (_isAdvancedFeatureGroupLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isAdvancedFeatureGroupLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_CMProjectGroupView.Value);
                }
            }
            else if (_isAdvancedFeatureViewLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isAdvancedFeatureViewLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_advancedFeatureCategoryView.Value);
                }
            }
            else if (_isSewingAssistantLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isSewingAssistantLoaded = false;
                    _isSewingtechniqueLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(sewingAssistantView.Value);
                }
            }
            else if (_isSewingtechniqueLoaded == true)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                if (_isMachineSwitching)
                {
                    _isSewingtechniqueLoaded = false;
                    contentRow.Children.Add(_learningCenterHome.Value);
                }
                else
                {
                    contentRow.Children.Add(_sewingTechniqueView.Value);
                }
            }
            else if (_isLearningCenterLoaded)
            {
                mainTab.IsVisible = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterHome.Value);
                // Restoring the learning center home also brings back its coach mark and overlay
                // while that walkthrough is unfinished.
                if (!_walkthroughPreference.LearningCenterWalkthrough && !_learningCenterViewModel.Value.IsJoyOs(settingsService.SelectedMachineId))
                {
                    _learningCenterViewModel.Value.IsCoachMarkVisible = !_walkthroughPreference.LearningCenterWalkthrough;
                    transparentOverlayLC.IsVisible = !_walkthroughPreference.LearningCenterWalkthrough;
                    _learningCenterHome.Value.FadeInCoachMark();
                }
            }
        }
        else
        {
            machineViewModel.Value.IsLearningCenterVisible = false;
            // With no learning-center tabs, every learning-related flag is cleared and the machine
            // tab is shown again, so back navigation cannot walk into views that no longer apply.
            if (_isLearningCenterLoaded || _isProjectReaderCategoriesLoaded || _isProjectReaderGroupsLoaded || _isLearnTabLoaded || _isSewingAssistantLoaded || _isSewingtechniqueLoaded)
            {
                _isLearningCenterLoaded = false;
                _isProjectReaderCategoriesLoaded = false;
                _isProjectReaderGroupsLoaded = false;
                _isSewingtechniqueLoaded = false;
                _isSewingAssistantLoaded = false;
                _isLearnTabLoaded = false;
                _isCMProjectReaderCategoriesLoaded = false;
                _isCMProjectGroupLoaded = false;
                _isAdvancedFeatureViewLoaded = false;
                _isAdvancedFeatureGroupLoaded = false;
                contentRow.Children.Clear();
                mainTab.IsVisible = true;
                contentRow.Children.Add(myMachine);
            }
        }

        if (tasks[6].Result > 0)
        {
            // The tips step joins the walkthrough only when FAQs exist.
            _homepageViewModel.AddCoachMarkItems(_sewingWalkthrough.MyMachineWalkthroughTips);
        }

        if (tasks[2].Result > 0 && machineViewModel.Value.IsSetupWizardVisible)
        {
            // The new-user step is added when lessons exist and the setup wizard is visible.
            _homepageViewModel.AddCoachMarkItems(_sewingWalkthrough.MyMachineWalkthroughNewUser);
        }

        // The previous tab is reselected by name, because positions can differ between machines.
        // If that name is gone, the first tab is used, and First() throws when TabItems is empty.
        if (_homepageViewModel.SelectedTab is not null)
        {
            var tab = _homepageViewModel.TabItems.FirstOrDefault(tab => tab.TabName == _homepageViewModel.SelectedTab.TabName);
            _homepageViewModel.SelectedTab = tab != null ? tab : _homepageViewModel.TabItems.First();
        }
        else
        {
            _homepageViewModel.SelectedTab = _homepageViewModel.TabItems.First();
        }

        if (!_walkthroughPreference.MyMachineWalkthrough)
        {
            // Coach-mark items are rebuilt from the steps assembled above, and the walkthrough
            // restarts at step 0.
            _homepageViewModel.LoadCoachMarkItems();
            coachmark.ItemsSource = _homepageViewModel.CoachMarkItems;
            coachmark.CoachMarkIndex = 0;
        }

        loadIndicator.IsRunning = false;
        loadIndicator.IsVisible = false;
    }

    /// <summary>
    /// Closes an open FAQ view back to the machine tab; otherwise the tap does nothing.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (_isFAQLoaded)
        {
            _isFAQLoaded = false;
            contentRow.Children.Clear();
            mainTab.IsVisible = true;
            contentRow.Children.Add(myMachine);
        }
    }

    /// <summary>
    /// Opens the fabric picker from the fabric bar. In the technique view it uses the view-model
    /// popup once the sewing walkthrough is done; elsewhere it builds a new bottom sheet, and a
    /// choice there also reloads any open project-reader list.
    /// </summary>
    [Obsolete]
    private async void Fabric_Switch_Tapped(object sender, TappedEventArgs e)
    {
        // A tap while the popup is still opening is ignored.
        if (_homepageViewModel.IsFabricPopupLoading)
        {
            return;
        }

        // In the technique view, fabric switching is allowed only after the sewing walkthrough is
        // complete.
        if (_isSewingtechniqueLoaded)
        {
            if (!_walkthroughPreference.SewingWalkthrough)
            {
                return;
            }
            _homepageViewModel.LoadFabricSelectionPopupforMechanicalDevices();
        }
        else
        {
            _homepageViewModel.IsFabricPopupLoading = true;
            fabricSelectionBottomSheet = new CommonSelectorBottomSheet();
            fabricSelectionBottomSheet.Title = _stringLocalization.GetTranslatedStringFromKey("fabric_popup_choose_fabric_02", null);
            fabricSelectionBottomSheet.SubTitleIcon = "\uEA90";
            fabricSelectionBottomSheet.ItemsSource = _homepageViewModel.Fabrics;
            if (_homepageViewModel.SelectedFabric is not null)
            {
                fabricSelectionBottomSheet.SelectedItem = _homepageViewModel.SelectedFabric;
            }
            // IsFabricPopupLoading is bound to the fabric bar's InputTransparent, which blocks
            // repeat taps until the sheet has finished opening.
            await fabricSelectionBottomSheet.ShowAsync(true);
            _homepageViewModel.IsFabricPopupLoading = false;
            // The selection handler is attached after the sheet is shown. A new sheet is created
            // for each tap, so handlers do not build up across openings.
            fabricSelectionBottomSheet.ItemSelected += async (a, args) =>
            {
                if (args.CurrentSelection.FirstOrDefault() is SelectionData selectedData)
                {
                    _homepageViewModel.SelectedFabric = selectedData;
                    // The project category view model keeps just the fabric id, which the reloads
                    // below and later category loads use.
                    _projectCategoryViewModel.SelectedFabric = selectedData.ID;
                    // DismissAsync is not awaited, so the reloads below start while the sheet
                    // closes.
                    fabricSelectionBottomSheet.DismissAsync(true);
                    _homepageViewModel.IsFabricSelected = true;
                    // The open project-reader view is reloaded with the new fabric; a group reload
                    // also reloads its category list.
                    if (_isProjectReaderGroupsLoaded)
                    {
                        var selectedMachine = _projectCategoryViewModel.SelectedMachineID;
                        var selectedCategory = _projectGroupViewModel.SelectedProjectGroupTabID;
                        await _projectGroupViewModel.LoadProjects(selectedMachine, selectedCategory, selectedData.ID);
                        await _projectCategoryViewModel.LoadProjects(_projectCategoryViewModel.SelectedMainCategoryTabID, selectedData.ID);
                    }
                    else if (_isProjectReaderCategoriesLoaded)
                    {
                        await _projectCategoryViewModel.LoadProjects(_projectCategoryViewModel.SelectedMainCategoryTabID, selectedData.ID);
                    }
                }
            };

            // This runs once ShowAsync returns; with no fabric stored yet, the fabric bar is
            // marked as unselected.
            if (_homepageViewModel.SelectedFabric == null)
            {
                _homepageViewModel.IsFabricSelected = false;
            }
        }
    }
    /// <summary>
    /// The on-screen back button runs the same unwind as the hardware back button, and its return
    /// value is not used.
    /// </summary>
    private void BackButton_Clicked(object sender, EventArgs e)
    {
        OnBackButtonPressed();
    }

    [Obsolete]
    private async void Home_Button_Tapped(object sender, EventArgs e)
    {
        // Going home cancels vault synchronisation and clears sewing assistant data, whatever view
        // is open.
        _projectVaultViewModel.CancelVaultProjectSynchronization();
        sewingAssistantViewModel.Value.ClearSewingAsssitantData();
        if (_isFAQLoaded == true)
        {
            _isFAQLoaded = false;
            mainTab.IsVisible = true;
            _fAQView.Value.HideKeyboard();
            _fAQView.Value.ResetQuery();
        }
        MessagingCenter.Unsubscribe<GettingStartedCarousalViewModel>(this, "Completed");
        // ResetPage clears the flags before navigating back, so the next appearance starts from
        // the tab strip.
        ResetPage();
        await navigationService.GoBackAsync();
    }

    /// <summary>
    /// This clears every navigation flag and empties the content row, so the next LoadData starts
    /// from the tab selection.
    /// </summary>
    public void ResetPage()
    {
        // Clearing the selected tab makes the next LoadData select the first tab.
        _homepageViewModel.SelectedTab = null;
        _isFAQLoaded = false;
        _isLearningCenterLoaded = false;
        _isNewUserLoaded = false;
        _isProjectReaderCategoriesLoaded = false;
        _isProjectReaderGroupsLoaded = false;
        _isProjectReaderUserLoaded = false;
        _isManualLoaded = false;
        _isProductPageLoaded = false;
        _isSewingAssistantLoaded = false;
        _isSewingtechniqueLoaded = false;
        _isDesignBookletLoaded = false;
        _isLearnTabLoaded = false;
        _isCMProjectReaderCategoriesLoaded = false;
        _isCMProjectGroupLoaded = false;
        _isAdvancedFeatureViewLoaded = false;
        _isAdvancedFeatureGroupLoaded = false;
        mainTab.IsVisible = true;

        // The coach mark goes back to the machine walkthrough list at step 0.
        coachmark.ItemsSource = _homepageViewModel.CoachMarkItems;
        coachmark.CoachMarkIndex = 0;

        myMachineView.Value.previousCoachMarkIndex = -1;
        contentRow.Children.Clear();
    }

    [Obsolete]
    public async Task DeleteMachine()
    {
        // The machine is deselected rather than deleted. The first machine still selected becomes
        // the current one; if none is left, the stored id keeps pointing at the deselected
        // machine.
        var selectedMachine = await machineRepository.GetMachineByID(settingsService.SelectedMachineId);
        if (selectedMachine != null)
        {
            // Selected 0 drops the machine from GetSelectedMachines and from the switcher lists,
            // which filter on Selected > 0.
            selectedMachine.Selected = 0;
            await machineRepository.UpdateMachineSelectedStatus(selectedMachine);
            _homepageViewModel.TriggerDeleteEvent(selectedMachine.Name);
            // The first machine still selected becomes the current one.
            var machine = (await machineRepository.GetSelectedMachines()).FirstOrDefault();
            if (machine != null)
            {
                settingsService.SelectedMachineId = machine.ID;
            }
            // The page navigates back whether or not another machine remains.
            await navigationService.GoBackAsync();
            MessagingCenter.Unsubscribe<GettingStartedCarousalViewModel>(this, "Completed");
        }
    }

    /// <summary>
    /// A fetch result of 0 counts as failure. The user gets up to two retries through alerts, and
    /// the method returns true on the first success.
    /// </summary>
    public async Task<bool> DownloadPDFFile(string fileName, Machine selectedMachine, bool isUserManual = true)
    {
        string fileURL = "";
        if (isUserManual)
        {
            // User manuals use the URL stored on the machine; fileName is still passed to each
            // FetchPdfAsync call.
            fileURL = selectedMachine.UserManualUrl;
        }
        else
        {
            // Design booklets are fetched from a fixed base address joined with the booklet file
            // name; user manuals use the machine's own URL.
            fileURL = $"https://cdn.booklets.example/{fileName}";
        }
        // An empty URL ends the download as a failure, with no alert.
        if (string.IsNullOrEmpty(fileURL))
        {
            return false;
        }

        // Example: the first fetch returns 0 and the user taps retry. If the second fetch returns
        // a nonzero result, the method returns true after one alert. If the user cancels instead,
        // it returns false.
        if (await _dataServices.FetchPdfAsync(fileName, fileURL) == 0)
        {
            // If another alert is already up, the failed fetch is reported as success without
            // retrying.
            if (!isAlertShowing)
            {
                isAlertShowing = true;

                if (await DisplayAlert(_sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_title), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_desc), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_retry_button), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_cancel_button)))
                {
                    // Second attempt, after the first retry.
                    if (await _dataServices.FetchPdfAsync(fileName, fileURL) == 0)
                    {
                        if (await DisplayAlert(_sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_title), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_desc), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_retry_button), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_cancel_button)))
                        {
                            // Third and last attempt. If it also returns 0, a final alert with
                            // only an OK button is shown and the result is false.
                            if (await _dataServices.FetchPdfAsync(fileName, fileURL) == 0)
                            {
                                await DisplayAlert(_sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_title), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_desc), _sAI18N.GetString2(LanguageKeys.sewing_assistant_manual_download_internet_alert_ok_button));
                                isAlertShowing = false;
                                return false;
                            }
                            else
                            {
                                isAlertShowing = false;
                                return true;

                            }
                        }
                        else
                        {
                            isAlertShowing = false;
                            return false;
                        }
                    }
                    else
                    {
                        isAlertShowing = false;
                        return true;

                    }
                }
                else
                {
                    isAlertShowing = false;
                    return false;
                }
            }
            else
            {
                isAlertShowing = false;
                return true;
            }
        }
        else
        {
            return true;
        }
    }

    private String GetFabricFontIcon(String fabricID)
    {
        // Unknown fabric ids map to an empty icon.
        return fabricID switch
        {
            "Leather" => FontIcons.Fabric_leather_24,
            "StretchHeavy" => FontIcons.Fabric_stretch_heavy_24,
            "StretchLight" => FontIcons.Fabric_stretch_light_24,
            "StretchMedium" => FontIcons.Fabric_stretch_medium_24,
            "Vinyl" => FontIcons.Fabric_vinyl_24,
            "WovenExtraHeavy" => FontIcons.Fabric_woven_extra_heavy_24,
            "WovenHeavy" => FontIcons.Fabric_woven_heavy_24,
            "WovenLight" => FontIcons.Fabric_woven_light_24,
            "WovenMedium" => FontIcons.Fabric_woven_medium_24,
            _ => ""
        };
    }

    /// <summary>
    /// Worked example: on a portrait tablet myMachineOffsetX is 48, so a reported PositionX of 100
    /// becomes 148. With RelativeToBottom false, a content row top of 120 and a PositionY of 30,
    /// the coach mark goes to y 150.
    /// </summary>
    private void PositionMyMachineCoachMark(object sender, MyMachineCoachMarkIndexChangedEventArgs e)
    {
        // RelativeToBottom positions are taken as-is on Y; the others are offset by the top of the
        // content row.
        var offsetY = e.RelativeToBottom ? 0 : myMachineOffsetY;
        AnimationUtilities.FadeAndTranslate(coachmark, e.PositionX + myMachineOffsetX, offsetY + e.PositionY, animateMyMachineCoachmark);
    }

    private void ResetMyMachinePointerPosition(int index)
    {
        // Compact layouts keep the coach mark's current pointer.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            return;
        }
        // Desktop always uses the landscape pointer mapping, whatever the reported orientation.
        // Indices outside 3–5 keep their current pointer.
        var mappings = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape || DeviceInfo.Idiom == DeviceIdiom.Desktop ? LandscapeMappings : PortraitMappings;

        if (mappings.TryGetValue(index, out CoachMarkPointerPosition positionEnumType))
        {
            coachmark.PointerPos = positionEnumType;
        }
    }

    /// <summary>
    /// Step changes made by the user animate. The pointer is updated afterwards, in
    /// coachmark_IndexChanged.
    /// </summary>
    private void MyMachineCoachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        animateMyMachineCoachmark = true;
        ResetCoachMarkPosition((int)e.NewIndex, true);
    }

    /// <summary>
    /// Indices 0–2 are placed from the geometry stored by CalculateCoachmarkPositions. Indices 3–6
    /// are delegated to the machine view, which reports its position back through
    /// PositionMyMachineCoachMark.
    /// </summary>
    private void ResetCoachMarkPosition(int index, bool animate = false)
    {
        // With a single tab, steps 2 onward are pushed up by one so that the tab-related step is
        // skipped. For example, index 2 becomes 3 and is then forwarded to the machine view.
        if (_homepageViewModel.TabItems.Count == 1 && index > 1)
        {
            index++;
        }
        // Indices above 6 leave the coach mark where it is.
        switch (index)
        {
            case 0:
                AnimationUtilities.FadeAndTranslate(coachmark, switchMachineX, switchMachineY, animate);
                break;
            case 1:
                AnimationUtilities.FadeAndTranslate(coachmark, mainTabX, mainTabY, animate);
                break;
            case 2:
                AnimationUtilities.FadeAndTranslate(coachmark, mainTabX + 20, mainTabY, animate);
                break;
            case 3:
            case 4:
            case 5:
            case 6:
                // The machine view answers through its MyMachineCoachMarkIndexChanged event, which
                // PositionMyMachineCoachMark handles when it is attached.
                myMachineView.Value.TriggerCoachMarkIndexChangedEvent(index);
                break;
        }
        // During an animated change the pointer position is left alone; it is set once the change
        // completes, in coachmark_IndexChanged.
        if (!animate)
        {
            ResetMyMachinePointerPosition(index);
        }
    }

    /// <summary>
    /// Runs when the shared coach mark is dismissed. Each walkthrough recorded as complete gets its
    /// cleanup, and the coach mark goes back to the machine walkthrough list.
    /// </summary>
    private void coachmark_Dismissed(object sender, System.EventArgs e)
    {
        // Handlers are detached only when the matching walkthrough is recorded as complete. A
        // dismissal before then leaves them attached.
        if (_walkthroughPreference.MyMachineWalkthrough)
        {
            transparentOverlayLC.IsVisible = false;
            coachmark.IndexChanging -= MyMachineCoachmark_IndexChanging;
            coachmark.IndexChanged -= coachmark_IndexChanged;
            myMachineView.Value.MyMachineViewSizeChanged -= CalculateCoachmarkPositions;
        }
        if (_walkthroughPreference.SewingWalkthrough)
        {
            coachmark.ItemsSource = _homepageViewModel.CoachMarkItems;
            coachmark.CoachMarkIndex = 0;
            transparentOverlayLC.IsVisible = false;
            _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(false);
            // The sewing and settings walkthroughs share SewingCoachmark_IndexChanging, so either
            // completion removes it.
            coachmark.IndexChanging -= SewingCoachmark_IndexChanging;
        }

        if (_walkthroughPreference.SewingSettingsWalkthrough)
        {
            coachmark.ItemsSource = _homepageViewModel.CoachMarkItems;
            coachmark.CoachMarkIndex = 0;
            coachmark.IndexChanging -= SewingCoachmark_IndexChanging;
            transparentOverlayLC.IsVisible = false;
        }
    }

    private void FabricSideSheet_Displayed(object? sender, System.EventArgs e)
    {
        // The fabric coach mark shows only during the unfinished sewing walkthrough. With a
        // technique already chosen, just the first step is shown.
        if (!_walkthroughPreference.SewingWalkthrough)
        {
            coachmark.IndexChanging += SewingCoachmark_IndexChanging;
            coachmark.HorizontalOptions = LayoutOptions.End;
            if (_sewingTechniqueViewModel.Value.SelectedTechnique != null)
            {
                coachmark.ItemsSource = _homepageViewModel.SewingCoachMarkItems.Take(1).ToList();
            }
            else
            {
                coachmark.ItemsSource = _homepageViewModel.SewingCoachMarkItems;
            }
            // Setting -2 first ensures that the following assignment to 0 is a real change, so the
            // index handlers fire even when the index was already 0.
            coachmark.CoachMarkIndex = -2;
            coachmark.CoachMarkIndex = 0;
            coachmark.IsVisible = true;
            AnimationUtilities.FadeIn(coachmark,true);
        }
    }

    /// <summary>
    /// Positions the shared coach mark for the fabric and settings walkthroughs as their steps
    /// change.
    /// </summary>
    private void SewingCoachmark_IndexChanging(object? sender, IndexChangingEventArgs e)
    {
        switch (e.NewIndex)
        {
            case 0:
                // The first sewing step is placed at a fixed offset, relative to the End-aligned
                // coach mark, beside the fabric side sheet.
                AnimationUtilities.FadeAndTranslate(coachmark, -425, 176);
                break;
            case 1:
                AnimationUtilities.FadeOut(coachmark);
                // Moving to step 2 closes the fabric sheet only once a fabric is chosen. Otherwise
                // the coach mark just fades out and the sheet stays open.
                if (sewingAssistantViewModel.Value.SelectedFabric != null)
                {
                    fabricSideSheet.DismissSideSheet();
                    transparentOverlayLC.IsVisible = !_walkthroughPreference.SewingWalkthrough;
                    _sewingTechniqueView.Value.UpdateVisibilityOfCoachMark(!_walkthroughPreference.SewingWalkthrough);
                    _sewingTechniqueView.Value.EnableCoachMark(1, -3);
                }
                break;
        }
    }

    private void FabricSideSheet_Dismissed(object sender, System.EventArgs e)
    {
        // Tells the learning center that the fabric sheet has closed.
        _learningCenterHome.Value.SetFabricSheetDisplayedStatus(false);
    }

    private void SewingAssistantSideSheet_Displayed(object? sender, System.EventArgs e)
    {

        // The settings coach mark uses the single sewing-settings item added in the constructor.
        if (!_walkthroughPreference.SewingSettingsWalkthrough)
        {
            coachmark.HorizontalOptions = LayoutOptions.End;
            coachmark.ItemsSource = LearningCenterSewingCoachMark;
            coachmark.IndexChanging += SewingCoachmark_IndexChanging;
            // The settings walkthrough has one step, so index 0 is all it shows.
            coachmark.CoachMarkIndex = 0;
            AnimationUtilities.FadeIn(coachmark, true);
        }
    }

    private void coachmark_IndexChanged(object sender, IndexChangedEventArgs e)
    {
        int index = e.CurrentIndex;
        // This applies the same single-tab index shift as ResetCoachMarkPosition, so the pointer
        // mapping matches the step actually shown.
        if (_homepageViewModel.TabItems.Count == 1 && index > 1)
        {
            index++;
        }
        ResetMyMachinePointerPosition(index);
    }
}
