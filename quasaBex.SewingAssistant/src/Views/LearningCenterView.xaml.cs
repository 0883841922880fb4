/*
 * Hosts a page whose single content row, contentRow, swaps among the learning center home, its tab
 * view, the project category and group views, a product page and a machine grid. Child view and
 * view model events choose what is shown. A set of boolean flags records which inner view is
 * showing, and LoadData, the back button and the fabric picker read those flags to rebuild the
 * content or step back one level. LoadData runs the per-machine loads in parallel each time the
 * page appears or the machine is switched. The machine and fabric bottom sheets are created anew
 * on each tap.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.ContentViews;
using System.Linq;
using The49.Maui.BottomSheet;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Maui.Core.Extensions;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.ProjectReader.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace quasaBex.SewingAssistant.Views
{
    public partial class LearningPage : BasePage
    {
        ContentViews.MyMachineView myMachineView;
        MachineViewModel machineViewModel;
        /// <summary>
        /// Holds the HomePageViewModel, which is also the page's BindingContext; fabric selection
        /// state (SelectedFabric, IsFabricSelected, Fabrics) is read from and written to it.
        /// </summary>
        readonly HomePageViewModel _learningPageViewModel;
        SewingAssistantViewModel sewingAssistantViewModel;
        SewingAssistantView sewingAssistantView;
        LearnTabViewModel _learnTabViewModel;
        GetStartedViewModel _getStartedViewModel;
        IMachineRepository machineRepository;
        ISettingsService settingsService;
        INavigationService navigationService;
        /// <summary>
        /// Kept in a field so OnBackButtonPressed can dismiss the most recently opened machine
        /// sheet before any content navigation.
        /// </summary>
        AddMachineBottomSheet addMachineBottomSheet;
        FAQView _fAQView;
        LearningCenterHome _learningCenterHome;
        LearningCenterTabView _learningCenterTabView;
        ProjectCategoryView _projectCategoryView;
        ProjectGroupView _projectGroupView;
        IDataServices _dataServices;
        /// <summary>
        /// Kept in a field for the same reason as addMachineBottomSheet; each fabric tap replaces
        /// it with a new sheet.
        /// </summary>
        CommonSelectorBottomSheet fabricSelectionBottomSheet;
        private readonly IFabricRepository _fabricRepository;
        private readonly ProjectCategoryViewModel _projectCategoryViewModel;
        private readonly ProjectGroupViewModel _projectGroupViewModel;
        FAQViewModel _fAQViewModel;
        LearningCenterViewModel _learningCenterViewModel;
        PDFViewerViewModel _pDFViewerViewModel;
        ProductPageViewModel _productPageViewModel;
        IStringLocalization _stringLocalization;

        // Track content state
        bool _isLearningCenterTabsLoaded;
        /// <summary>
        /// These flags stand for the inner view in contentRow. OnBackButtonPressed tests categories
        /// before groups, so the handlers that move between levels switch the flags to keep only
        /// the current level's flag set.
        /// </summary>
        bool _isProjectReaderCategoriesLoaded;
        bool _isProjectReaderGroupsLoaded;
        bool _isManualLoaded;
        bool _isProductPageLoaded;

        /// <summary>
        /// Plain grids that wrap injected views so they can be placed into contentRow like any
        /// other child; myMachine is the fallback content when no learning center tabs load.
        /// </summary>
        Grid myMachine = new Grid();
        Grid learn = new Grid();
        Grid sewingAssistant = new Grid();

        public ObservableCollection<SelectionData> Fabrics { get; set; } = new ObservableCollection<SelectionData>();

        public LearningPage(ContentViews.MyMachineView myMachineView, SewingAssistantView sewingAssistantView, IMachineRepository machineRepository, ISettingsService settingsService, MachineViewModel machineViewModel, HomePageViewModel homePageViewModel, SewingAssistantViewModel sewingAssistantViewModel, INavigationService navigationService, LearnTabView learnTabView, LearnTabViewModel learnTabViewModel, PartsView partsView, StitchesView stitchesView, AccessoriesView accessoriesView, GetStartedViewModel getStartedViewModel, PartsViewModel partsViewModel, StitchesViewModel stitchesViewModel, AccessoriesViewModel accessoriesViewModel, FAQView fAQView, FAQViewModel fAQViewModel, LearningCenterHome learningCenter, LearningCenterTabView learningCenterTabView, ProjectCategoryView projectCategoryView, ProjectGroupView projectGroupView, LearningCenterViewModel learningCenterViewModel, PDFViewerViewModel pDFViewerViewModel, ProjectCategoryViewModel projectCategoryViewModel, ProjectGroupViewModel projectGroupViewModel, IFabricRepository fabricRepository, ProductPageViewModel productPageViewModel, IStringLocalization stringLocalization, IDataServices dataServices)
        {
            InitializeComponent();

            // Dependency injection
            this.myMachineView = myMachineView;
            this.sewingAssistantView = sewingAssistantView;
            this.machineRepository = machineRepository;
            this.settingsService = settingsService;
            this.machineViewModel = machineViewModel;
            this.sewingAssistantViewModel = sewingAssistantViewModel;
            this.navigationService = navigationService;
            this._learnTabViewModel = learnTabViewModel;
            this._learningPageViewModel = homePageViewModel;
            this._getStartedViewModel = getStartedViewModel;
            this._projectCategoryViewModel = projectCategoryViewModel;
            this._projectGroupViewModel = projectGroupViewModel;
            this._productPageViewModel = productPageViewModel;
            this._dataServices = dataServices;
            // _learningPageViewModel is assigned above, so when this assignment raises
            // OnBindingContextChanged the override finds it non-null and subscribes to its
            // PropertyChanged.
            BindingContext = homePageViewModel;

            learn.Add(learnTabView);
            myMachine.Add(myMachineView);
            sewingAssistant.Add(sewingAssistantView);
            _fAQView = fAQView;
            _fAQViewModel = fAQViewModel;
            _learningCenterHome = learningCenter;
            _learningCenterTabView = learningCenterTabView;
            _projectCategoryView = projectCategoryView;
            _projectGroupView = projectGroupView;
            _learningCenterViewModel = learningCenterViewModel;
            _pDFViewerViewModel = pDFViewerViewModel;

            // Initialize content state tracking
            _isLearningCenterTabsLoaded = false;
            _isProjectReaderCategoriesLoaded = false;
            _isProjectReaderGroupsLoaded = false;
            _isManualLoaded = false;
            _isProductPageLoaded = false;

            // The page starts with no fabric marked as selected; the fabric picker and the
            // category handler set it later.
            _learningPageViewModel.IsFabricSelected = false;
            _fabricRepository = fabricRepository;
            _stringLocalization = stringLocalization;

            // Event handlers
            _learningCenterHome.LearningCenterTabTapped += (sender, args) =>
            {
                // Opening the tab view sets its flag so a later back press returns to the home
                // view and LoadData restores the tab view on reappearing.
                _isLearningCenterTabsLoaded = true;
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterTabView);
            };

            _learningCenterHome.ProjectCategoryTapped += (sender, args) =>
            {
                _isProjectReaderCategoriesLoaded = true;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectCategoryView);
                // The fabric selection popup is loaded only when the tapped item's TabName is
                // exactly "Sewing".
                if (args.SelectedItem.TabName == "Sewing")
                {
                    _learningPageViewModel.LoadFabricSelectionPopup();
                }
                // A chosen fabric pushes the content border down by a top margin of 51; with no
                // fabric the margin returns to zero. The same pair of values is used in the fabric
                // and back handlers.
                if (_learningPageViewModel.SelectedFabric != null)
                {
                    _learningPageViewModel.IsFabricSelected = true;
                    homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
                }
                else
                {
                    _learningPageViewModel.IsFabricSelected = false;
                    homePageContentViewBorder.Margin = new Thickness(0);
                }
            };

            _projectCategoryView.ProjectGroupTapped += (sender, args) =>
            {
                // The categories flag is cleared here because OnBackButtonPressed tests it before
                // the groups flag; if both stayed true, back from groups would jump straight to
                // the home view instead of to the category view.
                _isProjectReaderCategoriesLoaded = false;
                _isProjectReaderGroupsLoaded = true;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectGroupView);
            };           

            _learningCenterTabView.LearningCenterTabChanged += async (sender, args) =>
            {
                // Forwards the chosen tab to the learning center view model, which owns the tab
                // content.
                _learningCenterViewModel.SelectedTab = args.SelectedItem;
            };

            this.myMachineView.ProuductPageTapped += async (sender, args) =>
            {
                _isProductPageLoaded = true;
                // The URL is loaded for the saved machine before the view is built, because
                // ProductPageView receives WebViewSource in its constructor; each tap builds a new
                // product view.
                await _productPageViewModel.LoadProductUrl(settingsService.SelectedMachineId);
                _productPageView = new ProductPageView(_productPageViewModel.WebViewSource, navigationService);
                contentRow.Children.Clear();
                contentRow.Children.Add(_productPageView);
            };

            _learningPageViewModel.SewingFabricTabChanged += async (sender, args) =>
            {
                _learningPageViewModel.SelectedFabric = args.SelectedItem;
                // The fabric image is looked up by the selected fabric's ID in
                // FabricIdImageLookup, and the same 51 top margin is applied as when a fabric is
                // chosen elsewhere.
                _learningPageViewModel.SelectedFabricImage = _learningPageViewModel.FabricIdImageLookup[args.SelectedItem.ID];
                _learningPageViewModel.IsFabricSelected = true;
                homePageContentViewBorder.Margin = new Thickness(0, 51, 0, 0);
            };

            _learningPageViewModel.SewingFabricTabDismissed += async (sender, args) =>
            {
                // Dismissing the sewing fabric tab leaves the tab level, so its flag is cleared
                // and the home view is shown again.
                _isLearningCenterTabsLoaded = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterHome);
            };


        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_learningPageViewModel != null)
            {
                _learningPageViewModel.PropertyChanged += OnViewModelPropertyChanged;                
            }
        }

        private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change of the view model's SelectedMachine resets contentRow to the learning
            // center home, whatever inner view was showing.
            if (e.PropertyName == "SelectedMachine")
            {
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterHome);
            }
        }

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

        void TabItem_Tapped(object sender, EventArgs e)
        {
            var item = (sender as Border)?.BindingContext;
        }

        [Obsolete]
        async void Machine_Switch_Tapped(object sender, EventArgs e)
        {
            addMachineBottomSheet = new AddMachineBottomSheet(this.navigationService);

            // Only machines whose Selected value is above zero are offered in the sheet.
            var machines = (await machineRepository.GetAll())
                            .Where(machine => machine.Selected > 0);

            addMachineBottomSheet.ItemsSource = machines;
            // The current machine is preselected only if its ID from settings appears among the
            // offered machines.
            var selectedMachine = machines.Where(m => m.ID == settingsService.SelectedMachineId).FirstOrDefault();
            if (selectedMachine != null)
            {
                addMachineBottomSheet.SelectedItem = selectedMachine;
            }
            addMachineBottomSheet.ShowAsync();

            addMachineBottomSheet.ItemSelected += async (itemSender, args) =>
            {
                // Picking a machine saves its ID in settings, so OnAppearing uses it on later
                // visits, then reloads every view model for it through LoadData.
                var item = args?.CurrentSelection?.FirstOrDefault() as Machine;
                if (item != null)
                {
                    settingsService.SelectedMachineId = item.ID;
                    LoadData(item.ID);
                    await addMachineBottomSheet.DismissAsync();
                }
            };

            addMachineBottomSheet.MachineAdded += async (addedSender, args) =>
            {
                await addMachineBottomSheet.DismissAsync();
                // The machine list page receives shouldNavigateBack set to true in the navigation
                // parameters.
                var parameters = new Dictionary<string, object>
                        {
                            { "shouldNavigateBack", true }
                        };

                await navigationService.NavigateAsync("MachineListPage", parameters);
            };
        }

        /// <summary>
        /// Every path returns true, so the platform never performs its own back action. Each press
        /// undoes one level: open sheets first, then tabs, categories or groups, then the machine
        /// view's sheet, and only then page navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Handle bottom sheets first
            if (addMachineBottomSheet != null && addMachineBottomSheet.IsLoaded)
            {
                addMachineBottomSheet.DismissAsync();
                return true;
            }

            if (fabricSelectionBottomSheet != null && fabricSelectionBottomSheet.IsLoaded)
            {
                fabricSelectionBottomSheet.DismissAsync();
                return true;
            }

            // Handle content navigation within LearningPage
            if (_isLearningCenterTabsLoaded)
            {
                // Returns from the tab view to the home view; the sewing assistant data is cleared
                // as well.
                _isLearningCenterTabsLoaded = false;
                contentRow.Children.Clear();
                contentRow.Children.Add( _learningCenterHome);

                // Clear SewingAssistantViewModel state when going back from tabs
                sewingAssistantViewModel.ClearSewingAsssitantData();
                return true;
            }

            if (_isProjectReaderCategoriesLoaded)
            {
                _isProjectReaderCategoriesLoaded = false;
                contentRow.Children.Clear();
                contentRow.Children.Add(_learningCenterHome);
                // Leaving the category level clears the home view model's data and removes the 51
                // fabric margin.
                _learningPageViewModel.ClearData();
                homePageContentViewBorder.Margin = new Thickness(0);
                return true;
            }

            if (_isProjectReaderGroupsLoaded)
            {
                _isProjectReaderGroupsLoaded = false;

                // Go back to ProjectCategoryView
                _isProjectReaderCategoriesLoaded = true;
                contentRow.Children.Clear();
                contentRow.Children.Add(_projectCategoryView);
                return true;
            }

            // Handle MyMachineView internal state
            if (myMachineView != null && myMachineView.IsMoreMachineBottomSheetLoaded())
            {
                myMachineView.DismissMoreMachineBottomSheet();
                return true;
            }
           
            // With no inner level or sheet open, back leaves the page through the navigation
            // service.
            navigationService.GoBackAsync();
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The machine ID is read from settings on every appearance, so a machine changed on
            // another page is loaded here.
            var selectedMachineId = settingsService.SelectedMachineId;

            this.LoadData(selectedMachineId);

            // Forces portrait while this page is visible; OnDisappearing restores the orientation.
            MauiDeviceOrientationService mauiDeviceOrientationService = new MauiDeviceOrientationService();
            mauiDeviceOrientationService.SetOrientationPortrait();
        }

        [Obsolete]
        private async void LoadData(string selectedMachineId)
        {
            // The indicator is shown and contentRow emptied before loading, so no previous
            // machine's view stays visible during the load.
            loadIndicator.IsRunning = true;
            loadIndicator.IsVisible = true;
            contentRow.Children.Clear();

            // Each loader returns Task<int>. The list order matters because the learning center
            // tab count is read by index 3 below; inserting or reordering entries would make that
            // check read a different loader.
            var tasks = new List<Task<int>>()
            {
                sewingAssistantViewModel.LoadFabrics(selectedMachineId),
                _learnTabViewModel.LoadLessons(selectedMachineId),
                _getStartedViewModel.LoadLessons(selectedMachineId),
                _learningCenterViewModel.LoadTabs(selectedMachineId),
                _learningPageViewModel.LoadMachineData(selectedMachineId),
                machineViewModel.LoadMachineData(selectedMachineId),
                _learningPageViewModel.LoadFabrics(selectedMachineId)
            };

            // Execute in parallel
            await Task.WhenAll(tasks);

            // States check
            if (tasks[3].Result > 0) // If learning center tabs loaded successfully
            {
                // With tabs loaded the flags pick the view in priority order tabs, categories,
                // groups, home. For example, returning with only the groups flag set shows the
                // group view again.
                machineViewModel.IsLearningCenterVisible = true;
                // Keep current content or show learning center home
                if (_isLearningCenterTabsLoaded)
                {
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_learningCenterTabView);
                }
                else if (_isProjectReaderCategoriesLoaded)
                {
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_projectCategoryView);
                }
                else if (_isProjectReaderGroupsLoaded)
                {
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_projectGroupView);
                }
                else
                {
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_learningCenterHome);
                }
            }
            else
            {
                // For example, if LoadTabs returns 0 while the category view was open, both tab
                // and category flags are cleared and the myMachine grid is shown.
                machineViewModel.IsLearningCenterVisible = false;
                // Without learning center tabs, only tab or category content falls back to the
                // machine view. Group content and the home view are shown again.
                if (_isLearningCenterTabsLoaded || _isProjectReaderCategoriesLoaded)
                {
                    // If current content is learning center but no data, show machine home
                    _isLearningCenterTabsLoaded = false;
                    _isProjectReaderCategoriesLoaded = false;
                    contentRow.Children.Clear();
                    contentRow.Children.Add(myMachine);
                }
                else if (_isProjectReaderGroupsLoaded)
                {
                    // contentRow was already cleared at the start of LoadData, so adding alone
                    // leaves a single child.
                    contentRow.Children.Add(_projectGroupView);
                }
                else
                {
                    contentRow.Children.Add(_learningCenterHome);
                }
            }

            // This runs after the content choice above and can replace it. For example, switching
            // from one machine to another makes the stored ID differ, so any inner level is reset
            // to the home view and fabric data and margin are cleared. Reappearing with the same
            // machine skips this block and keeps the inner view.
            if (_projectCategoryViewModel.SelectedMachineID != selectedMachineId)
            {
                _projectCategoryViewModel.SelectedMachineID = selectedMachineId;
                if (_isLearningCenterTabsLoaded || _isProjectReaderCategoriesLoaded || _isProjectReaderGroupsLoaded)
                {
                    _isLearningCenterTabsLoaded = false;
                    _isProjectReaderCategoriesLoaded = false;
                    _isProjectReaderGroupsLoaded = false;
                    contentRow.Children.Clear();
                    contentRow.Children.Add(_learningCenterHome);
                }
                _learningPageViewModel.ClearData();
                homePageContentViewBorder.Margin = new Thickness(0);
            }

            // The indicator is hidden only after all loads and the content choice have finished.
            loadIndicator.IsRunning = false;
            loadIndicator.IsVisible = false;
        }

        void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {

        }

        bool isAlertShowing;
        PDFViewer manual;
        ProductPageView _productPageView;
        void BackButton_Clicked(object sender, EventArgs e)
        {
            // The on-screen back button reuses the hardware back logic, so both step back one
            // level at a time.
            OnBackButtonPressed();
        }

        async void Home_Button_Tapped(object sender, EventArgs e)
        {
            // Unlike the back button, home leaves the page at once and skips the inner levels.
            navigationService.GoBackAsync();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            MauiDeviceOrientationService mauiDeviceOrientationService = new MauiDeviceOrientationService();
            // Undoes the portrait lock set in OnAppearing.
            mauiDeviceOrientationService.RestSetOrientation();
        }

        async void Fabric_Switch_Tapped(object sender, TappedEventArgs e)
        {
            // A fresh sheet is created on each tap, so each has its own ItemSelected handler.
            fabricSelectionBottomSheet = new CommonSelectorBottomSheet();

            // Use localized strings
            fabricSelectionBottomSheet.Title = _stringLocalization.GetTranslatedStringFromKey("fabric_popup_choose_fabric", null);
            fabricSelectionBottomSheet.SubTitleIcon = "\uEA90";
            // The sheet lists the home view model's fabrics and preselects the current fabric if
            // there is one.
            fabricSelectionBottomSheet.ItemsSource = _learningPageViewModel.Fabrics;

            if (_learningPageViewModel.SelectedFabric != null)
            {
                fabricSelectionBottomSheet.SelectedItem = _learningPageViewModel.SelectedFabric;
            }

            await fabricSelectionBottomSheet.ShowAsync();

            fabricSelectionBottomSheet.ItemSelected += async (itemSender, args) =>
            {
                var selectedItem = args?.CurrentSelection?.FirstOrDefault();

                if (selectedItem is SelectionData selectedData)
                {
                    _learningPageViewModel.SelectedFabric = selectedData;
                    // The category view model keeps only the fabric ID, which its project loads
                    // take as a filter.
                    _projectCategoryViewModel.SelectedFabric = selectedData.ID;

                    fabricSelectionBottomSheet.DismissAsync();

                    _learningPageViewModel.IsFabricSelected = true;

                    // Handle project data loading based on current view state (not current selection)
                    if (_isProjectReaderGroupsLoaded)
                    {
                        var machineId = _projectCategoryViewModel.SelectedMachineID;
                        var groupTabId = _projectGroupViewModel.SelectedProjectGroupTabID;

                        await _projectGroupViewModel.LoadProjects(machineId, groupTabId, selectedData.ID);
                        await _projectCategoryViewModel.LoadProjects(_projectCategoryViewModel.SelectedMainCategoryTabID, selectedData.ID);
                    }
                    else if (_isProjectReaderCategoriesLoaded)
                    {
                        await _projectCategoryViewModel.LoadProjects(_projectCategoryViewModel.SelectedMainCategoryTabID, selectedData.ID);
                    }
                }
            };

            // If no fabric is selected at this point, the flag is cleared.
            if (_learningPageViewModel.SelectedFabric == null)
            {
                _learningPageViewModel.IsFabricSelected = false;
            }
        }
    }
}
