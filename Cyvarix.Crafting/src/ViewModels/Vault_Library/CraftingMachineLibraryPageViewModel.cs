/*
 * Drives a library browsing page: it loads the category hierarchy into a tree and a flat list of
 * category nodes, fetches pages of designs for the selected category and the current search text,
 * and maps them into LibraryFileModel items for the grid. Category selection and search both reset
 * PageIndexToLoad to 1 and replace LibraryFiles, while LoadMoreFiles increments the page and
 * appends to it, so the three share PrevSelectedLeftPanelNode, SearchText, PageIndexToLoad and
 * IsBusy. Opening a design downloads its bytes by SKU, decodes them through ECCMUtilities into a
 * new crafting document, and then navigates to the canvas page. The static
 * CraftingMachineCanvasPageViewModel.IsFromCanvasPage flag decides the last step: the design is
 * either inserted into the documents already open on the canvas or opened as a new project.
 * SetUpLeftPanel must run for a first page to appear, because it selects the "All Designs" node
 * and so triggers the first load.
 */
using quasaBex.App.Shared.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Core.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Controls.TreeView;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Utility;
using System.Text.Json;
using System.Windows.Input;
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Cyvarix.Crafting.Views.Modals;
using MetadataExtractor;

namespace Cyvarix.Crafting.ViewModels.Vault_Library
{
    public partial class CraftingMachineLibraryPageViewModel : ViewModelBase, INavigatedFrom
    {
        /// <summary>
        /// Replaced with a fresh empty collection each time OnNavigatedTo or SetUpLeftPanel runs;
        /// the built category tree is stored in LibraryTreeNode, not here.
        /// </summary>
        public ObservableRangeCollection<AppTreeNode> TreeNodes { get; set; }

        private AppTreeNode? _libraryTreeNode;

        /// <summary>
        /// Root of the tree built by BuildAlbumTree; becomes null when the service returns no
        /// categories.
        /// </summary>
        public AppTreeNode? LibraryTreeNode
        {
            get => _libraryTreeNode;
            set => SetProperty(ref _libraryTreeNode, value);
        }

        private AppTreeNode? _prevSelectedNode;
        public AppTreeNode? PrevSelectedNode
        {
            get => _prevSelectedNode;
            set => SetProperty(ref _prevSelectedNode, value);
        }

        private CategoryNodeModel? _prevSelectedLeftPanelNode;
        /// <summary>
        /// The category whose designs are shown. OnSelectedTreeNodeAction ignores a selection with
        /// the same id as this node, and Search and LoadMoreFiles read its ItemClassId to scope
        /// their queries.
        /// </summary>
        public CategoryNodeModel? PrevSelectedLeftPanelNode
        {
            get => _prevSelectedLeftPanelNode;
            set => SetProperty(ref _prevSelectedLeftPanelNode, value);
        }

        public ICommand TreeNodeSelectedCommand;

        private readonly IPreferences _preferences;
        private readonly INavigationService _navigation;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;
        private readonly ILibraryAPI _libraryAPI;
        private readonly ILibraryFileService _libraryFileService;
        private readonly IFilesCommonActionsService _filesCommonActionsService;
        /// <summary>
        /// Only handed on to ECCMUtilities when a downloaded design is decoded in OpenECCM,
        /// together with _msnCryptKeys.
        /// </summary>
        private readonly ILibSodium _libSodium;
        private readonly IMsnCryptKeys _msnCryptKeys;
        /// <summary>
        /// Used twice: by ECCMUtilities while decoding, and by HandleInsertCCMorECCM, which records
        /// the colours of selected path elements after an insert.
        /// </summary>
        private readonly ICraftingLastUsedColors _lastUsedColors;
        /// <summary>
        /// Preference key for display units; a stored value of "mm" (also the default) formats
        /// sizes in millimetres, and any other value selects the other unit of
        /// FormatNumberAsMmOrInch.
        /// </summary>
        private const string CraftingUnitsKey = "unit_Crafting";

        /// <summary>
        /// Returns an "All Designs" root whose ItemClassId "Categories" does not parse as an int,
        /// so code that later runs int.TryParse on an ItemClassId reads 0 and treats the node as
        /// "everything". Each top-level category becomes an expanded child carrying its id as text,
        /// and deeper levels are added by PopulateChildTree.
        /// </summary>
        private AppTreeNode BuildAlbumTree(IList<Category> categories)
        {
            var albumsRootNode = new AppTreeNode
            {
                Title = _i18n.GetString2(LanguageKeys.common_library_all_designs, "All Designs"),
                ItemClassId = "Categories",
                IsExpanded = true,
                ShouldDisplay = true,
                ItemTypeIcon = FontIcons.Sort_category
            };

            // A null list makes this lifted comparison false, so both null and empty input fall
            // through to return null.
            if (categories?.Count > 0)
            {
                foreach (var category in categories)
                {
                    var node = new AppTreeNode
                    {
                        HasChildren = category.categories != null && category.categories.Count > 0,
                        Title = category.name,
                        IsExpanded = true,
                        ItemClassId = category.id.ToString(),
                        ShouldDisplay = true
                    };
                    albumsRootNode.Children.Add(node);
                    // Recursion depth equals the nesting depth of the category data.
                    PopulateChildTree(category, node);
                }
                return albumsRootNode;
            }
            return null;
        }

        /// <summary>
        /// Depth-first copy of the nested categories under treeNode; unlike the top level, these
        /// nodes start collapsed.
        /// </summary>
        private void PopulateChildTree(Category rootElem, AppTreeNode treeNode)
        {
            if (rootElem.categories != null && rootElem.categories.Count > 0)
            {
                foreach (var child in rootElem.categories)
                {
                    var childNode = new AppTreeNode()
                    {
                        HasChildren = child.categories != null && child.categories.Count > 0,
                        Title = child.name,
                        IsExpanded = false,
                        ShouldDisplay = true,
                        ItemClassId = child.id.ToString(),
                    };
                    treeNode.Children.Add(childNode);
                    PopulateChildTree(child, childNode);
                }
            }
        }

        /// <summary>
        /// Returns the category id followed by the ids of its direct children only; grandchildren
        /// are not included. Example: category 5 with children 7 and 9, where 7 has child 11,
        /// yields [5, 7, 9].
        /// </summary>
        private List<int> GetCategoryIds(int categoryId, CategoryNodeModel node)
        {
            var categoryIds = new List<int>
            {
                categoryId
            };
            var childIds = GetChildCategoryIds(node);

            foreach (var childId in childIds)
            {
                categoryIds.Add(childId);
            }

            return categoryIds;
        }

        private List<int> GetChildCategoryIds(CategoryNodeModel node)
        {
            var childIds = new List<int>();

            if (node.categories != null && node.categories.Any())
            {
                foreach (var childNode in node.categories)
                {
                    var id = 0;
                    // The id is turned into text and parsed back; when the text is not an int,
                    // TryParse leaves 0 and that 0 is still added to the list.
                    int.TryParse(childNode.id.ToString(), out id);
                    childIds.Add(id);
                }
            }

            return childIds;
        }

        /// <summary>
        /// Set to true just before each navigation away from the page.
        /// </summary>
        public bool IsLibraryClosing
        {
            get => _IsLibraryClosing;
            set => SetProperty(ref _IsLibraryClosing, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public bool IsShowingDownloadMoreFilesSpinner
        {
            get => _isShowingDownloadMoreFilesSpinner;
            set => SetProperty(ref _isShowingDownloadMoreFilesSpinner, value);
        }

        /// <summary>
        /// Caption of the form "name (total)" set on category selection; SearchTextResults falls
        /// back to it whenever the search box is empty or hidden.
        /// </summary>
        public string CategoryPath 
        { 
            get => _categoryPath; 
            set => SetProperty(ref _categoryPath , value); 
        }

        public bool IsMenuExpanded
        {
            get => _isMenuExpanded;
            set => SetProperty(ref _isMenuExpanded, value);
        }

        /// <summary>
        /// Depends on a static flag of the canvas view model, so the icon reflects whether the
        /// library was opened from the canvas rather than any state of this instance.
        /// </summary>
        public string IconForBack => CraftingMachineCanvasPageViewModel.IsFromCanvasPage == false ? FontIcons.Crafting_app_44 : FontIcons.Arrow_left;

        public string TextForBack => CraftingMachineCanvasPageViewModel.IsFromCanvasPage == false ? _i18n.GetString2(LanguageKeys.common_label_back, "Back") : _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");

        public ICommand CollapseFlyoutCommand => new Command(() => IsMenuExpanded = false);

        public ICommand ExpandFlyoutCommand => new Command(() => IsMenuExpanded = true);

        public ICommand ShowSearchCommand => new Command(() => IsSearchVisible = true);

        /// <summary>
        /// Only hides the search UI and restores the caption; SearchText keeps its value, so
        /// LoadMoreFiles and later category selections still filter by it.
        /// </summary>
        public ICommand HideSearchCommand => new Command(() => 
        {
            IsSearchVisible = false;
            IsSearchTextResultsVisible = false;
            SearchTextResults = _categoryPath;
        });

        /// <summary>
        /// Search runs on every text change; clearing the text resets the caption and reloads the
        /// selected category's results.
        /// </summary>
        public ICommand TextChangedCommand => new Command(() =>
        {
            // Search returns at once for empty text after restoring the caption; the block below
            // then reloads the unfiltered category.
            Search();
            if (string.IsNullOrWhiteSpace(_searchText))
            {
                SearchTextResults = _categoryPath;
                var currentNode = PrevSelectedLeftPanelNode;
                if (currentNode != null)
                {
                    // Clearing the previous node first stops OnSelectedTreeNodeAction from
                    // skipping the reload as a reselection of the same id.
                    PrevSelectedLeftPanelNode = null;
                    // Started without being awaited; the command returns while the reload runs.
                    _ = LeftPanelNodeSelected(currentNode);
                }
            }
        });

        public ICommand NavigateBackCommand => new Command(async () =>
        {
            IsLibraryClosing = true;
            // Navigates back one level using the relative ".." route.
            await _navigation.NavigateAsync("..");
        });

        /// <summary>
        /// Opens the library web page in the platform's preferred browser.
        /// </summary>
        public ICommand BrowseToLibraryCommand => new Command(async () => await Browser.OpenAsync(_libraryAPI.BrowseLibraryUrl, BrowserLaunchMode.SystemPreferred));

        /// <summary>
        /// Clears IsSelected on every loaded item before marking the new one, unlike
        /// SelectItemCommand, which clears only the previous SelectedFile.
        /// </summary>
        public ICommand SelectedItemCommand => new Command<LibraryFileModel>((item) =>
        {
            DeselectAllItems();

            SelectedFile = item;
            item.IsSelected = true;
            IsPreviewVisible = true;
        });

        /// <summary>
        /// One-based page number of the last page requested. Search and category selection reset it
        /// to 1, and LoadMoreFiles increments it before fetching, so the first LoadMoreFiles after
        /// a selection requests page 2.
        /// </summary>
        public int PageIndexToLoad = 1;

        /// <summary>
        /// The toolkit source generator turns this field into a CategoryNodeList property that
        /// raises change notifications; SetDefaultSelection assigns it.
        /// </summary>
        [ObservableProperty]
        public List<CategoryNodeModel> _categoryNodeList = new List<CategoryNodeModel>();


        public CraftingMachineLibraryPageViewModel(
            IPreferences preferences,
            INavigationService navigation,
            IPageDialogService dialog,
            IAnalytics analytics,
            II18n i18n,
            ILibraryAPI libraryAPI,
            ILibraryFileService libraryFileService,
            IFilesCommonActionsService filesCommonActionsService,
            ILibSodium libSodium,
            IMsnCryptKeys msnCryptKeys,
            ICraftingLastUsedColors lastUsedColors) : base(analytics)
        {
            _preferences = preferences;
            _navigation = navigation;
            _i18n = i18n;
            _dialog = dialog;
            _libraryAPI = libraryAPI;
            _libraryFileService = libraryFileService;
            _filesCommonActionsService = filesCommonActionsService;
            _libSodium = libSodium;
            _msnCryptKeys = msnCryptKeys;
            _lastUsedColors = lastUsedColors;

            // Starts as an empty collection; PopulateDesigns later sets it to null when a result
            // has no designs.
            LibraryFiles = new ObservableCollection<LibraryFileModel>();

            // The lambda calls OnNavigatedTo without awaiting it, so the command completes while
            // the categories may still be loading.
            OnNavigatedToCommand = new AsyncRelayCommand(async () =>
            {
                OnNavigatedTo(_navigation.GetParameters());
            }
            );
        }

        public AsyncRelayCommand OnNavigatedToCommand { get; }

        /// <summary>
        /// Resets the page to its opening state: search and preview hidden, flyout closed, caption
        /// set to the localised "Categories" and search text cleared. It contains no await and so
        /// completes synchronously, with the same effect as InitializeVM.
        /// </summary>
        public async Task InitializeAsync()
        {
            IsSearchVisible = false;
            IsPreviewVisible = false;
            IsMenuExpanded = false;
            CategoryPath = _i18n.GetString2(LanguageKeys.common_library_categories, "Categories");
            SearchTextResults = string.Empty;
            IsSearchTextResultsVisible = false;
            SearchText = string.Empty;
        }

        public void InitializeVM() {
            IsSearchVisible = false;
            IsPreviewVisible = false;
            IsMenuExpanded = false;
            CategoryPath = _i18n.GetString2(LanguageKeys.common_library_categories, "Categories");
            SearchTextResults = string.Empty;
            IsSearchTextResultsVisible = false;
            SearchText = string.Empty;
        }


        /// <summary>
        /// Queues the work on the main thread. The IsBusy check and set happen there before the
        /// first await, so a second call queued meanwhile sees the flag and returns without
        /// requesting another page.
        /// </summary>
        public void LoadMoreFiles()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (IsBusy)
                    return;
                // The page number is advanced before the fetch, so each accepted call asks for the
                // next page once.
                PageIndexToLoad += 1;


                IsShowingDownloadMoreFilesSpinner = true;

                IsBusy = true;
                await _libraryAPI.InitializeAsync();
                int parentCategoryId = 0;
                // A selected "All Designs" node has ItemClassId "Categories", which fails to parse
                // and leaves parentCategoryId at 0.
                if (this.PrevSelectedLeftPanelNode != null)
                {
                    int.TryParse(this.PrevSelectedLeftPanelNode.ItemClassId, out parentCategoryId);
                }

                LibrarySearchResult? libraryResults = null;

                // Four query forms: no category and no text lists all designs; category with text
                // filters by name inside the category and its direct children; category without
                // text filters the same ids with an empty name; text with no category searches all
                // designs by name.
                if (parentCategoryId == 0 && string.IsNullOrWhiteSpace(SearchText))
                {
                    libraryResults = await _libraryFileService.SearchDesigns(PageIndexToLoad);
                }
                else if (!string.IsNullOrWhiteSpace(SearchText) && parentCategoryId > 0)
                {
                    List<int> categoryIds = GetCategoryIds(parentCategoryId, PrevSelectedLeftPanelNode);
                    libraryResults = await _libraryFileService.FilterDesignsByName(SearchText, categoryIds, PageIndexToLoad);
                }
                else if (parentCategoryId > 0 && string.IsNullOrWhiteSpace(SearchText))
                {
                    List<int> categoryIds = GetCategoryIds(parentCategoryId, PrevSelectedLeftPanelNode);
                    libraryResults = await _libraryFileService.FilterDesignsByName(string.Empty, categoryIds, PageIndexToLoad);
                }
                else
                {
                    libraryResults = await _libraryFileService.SearchDesignsByName(SearchText, PageIndexToLoad);
                }                

                // Appends to LibraryFiles instead of replacing it, so earlier pages stay in the
                // grid.
                AddMoreDesigns(libraryResults);

                // The count is the number of items now loaded, not the server total; for example,
                // after two pages of 20 the caption shows 40.
                SearchTextResults = string.Format(_i18n.GetString2(LanguageKeys.crafting_machine_vault_page_search_text_results, "Search Result({0})"),LibraryFiles?.Count);

                IsBusy = false;
                IsShowingDownloadMoreFilesSpinner = false;
            });
        }

        private LibraryFileModel _selectedFile;
        private List<LibraryFileModel>? _files;
        public bool _IsLibraryClosing;
        private bool _isShowingDownloadMoreFilesSpinner;
        private string _searchText;
        private string _categoryPath;
        private bool _isMenuExpanded;

        public LibraryFileModel SelectedFile
        {
            get => _selectedFile;
            set => SetProperty(ref _selectedFile, value);
        }

        /// <summary>
        /// Starts visible until InitializeAsync or InitializeVM hides it.
        /// </summary>
        private bool _isPreviewVisible = true;
        public bool IsPreviewVisible
        {
            get => _isPreviewVisible;
            set => SetProperty(ref _isPreviewVisible, value);
        }

        private bool _isSearchVisible;
        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set => SetProperty(ref _isSearchVisible, value);
        }

        private bool _isSearchTextResultsVisible;
        public bool IsSearchTextResultsVisible
        {
            get => _isSearchTextResultsVisible;
            set => SetProperty(ref _isSearchTextResultsVisible, value);
        }

        private string _searchTextResults = string.Empty;
        public string SearchTextResults
        {
            get => _searchTextResults;
            set => SetProperty(ref _searchTextResults, value);
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private bool _isFileOpening;
        public bool IsFileOpening
        {
            get => _isFileOpening;
            set => SetProperty(ref _isFileOpening, value);
        }

        private ObservableCollection<LibraryFileModel> _libraryFiles;
        public ObservableCollection<LibraryFileModel> LibraryFiles
        {
            get => _libraryFiles;
            set => SetProperty(ref _libraryFiles, value);
        }
        /// <summary>
        /// These expression-bodied command properties build a new command object on every read.
        /// </summary>
        public ICommand SelectItemCommand => new Command<LibraryFileModel>((item) =>
        {
            OnSelectItemCommand(item);
        });
        public ICommand DoubleTapSelectItemCommand => new AsyncRelayCommand<LibraryFileModel>(OnDoubleTapSelectItemCommand);
        public ICommand ClosePreviewCommand => new Command(OnClosePreviewCommand);

        public ICommand OpenInCanvasCommand => new AsyncRelayCommand(OnOpenInCanvasCommand);

        public ICommand RenameCommand => new Command(OnRenameCommand);

        public ICommand DeleteCommand => new Command(OnDeleteCommand);

        public ICommand DownloadCommand => new Command(OnDownloadCommand);


        /// <summary>
        /// A null design is ignored; otherwise only the previously selected file is unmarked before
        /// the new one is marked and the preview is shown.
        /// </summary>
        private void OnSelectItemCommand(LibraryFileModel? selectedDesign)
        {
            if (null == selectedDesign)
            {
                return;
            }
            if (null != SelectedFile)
            {
                SelectedFile.IsSelected = false;
            }

            if (null != selectedDesign)
            {
                SelectedFile = selectedDesign;
                SelectedFile.IsSelected = true;
                IsPreviewVisible = true;
            }
        }

        /// <summary>
        /// A double tap first selects the design, so the open step below acts on SelectedFile.
        /// </summary>
        private async Task OnDoubleTapSelectItemCommand(LibraryFileModel? newlySelectedFile)
        {
            if (null == newlySelectedFile)
            {
                return;
            }
            OnSelectItemCommand(newlySelectedFile);

            await OnOpenInCanvasCommand();
        }

        /// <summary>
        /// Hides the preview and also drops the selection, so SelectedFile becomes null.
        /// </summary>
        private void OnClosePreviewCommand()
        {
            IsPreviewVisible = false;
            UnselectPreviousFileAndHidePreview();
        }

        private void UnselectPreviousFileAndHidePreview()
        {
            DeselectAllItems();
            IsPreviewVisible = false;
        }

        private void OnDownloadCommand()
        {
            if (null == SelectedFile)
            {
                return;
            }
        }

        private void OnDeleteCommand()
        {
            if (null == SelectedFile)
            {
                return;
            }
        }

        private void OnRenameCommand()
        {
            if (null == SelectedFile)
            {
                return;
            }
        }

        /// <summary>
        /// The analytics event is sent before the guard, so it is tracked even when nothing is
        /// selected or a file is already opening. IsFileOpening blocks a second open while one is
        /// in progress.
        /// </summary>
        private async Task OnOpenInCanvasCommand()
        {
            Analytics.TrackEvent("crafting_home_library_open");

            if (null == SelectedFile || IsFileOpening)
            {
                return;
            }

            // Sent only after the guard passes, so every "ActionNavigation" sent here is paired
            // with the "NavigationEnd" in the finally block.
            WeakReferenceMessenger.Default.Send("ActionNavigation");

            // Task.Run unwraps the returned delay task, so this waits about 250 ms before the
            // download starts.
            await Task.Run(() => Task.Delay(250));

            var errorTitle = _i18n.GetString2(LanguageKeys.dialog_error_title, "Error");
            string errorMessage = null;

            try
            {
                IsFileOpening = true;

                var res = await _libraryAPI.GetLibraryDRMFile(SelectedFile.Sku, false);

                // Only success and forbidden are handled; any other result value leaves
                // errorMessage null and no alert is shown.
                switch (res.Item1)
                {
                    case Services.GetLibraryDRMResult.success:
                        await OpenECCM(res.Item2.FileName, res.Item2.FileBytes);
                        break;
                    case Services.GetLibraryDRMResult.forbidden:
                        errorTitle = _i18n.GetString2(LanguageKeys.subscription_service_library_error_title, "Failed to Open Design");
                        errorMessage = _i18n.GetString2(LanguageKeys.subscription_service_library_error_no_access, "Your current subscription level does not allow you to open this design");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the download, decoding or navigation shows this message
                // under the default "Error" title.
                errorMessage = _i18n.GetString2(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load CCM file data");

            }
            finally
            {
                // Only display error message if set
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    await _dialog.DisplayAlertAsync(
                        errorTitle,
                        errorMessage,
                        _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                }

                // Cleared in finally so a failed open does not block later attempts.
                IsFileOpening = false;

                WeakReferenceMessenger.Default.Send("NavigationEnd");
            }
        }

        /// <summary>
        /// Wraps the downloaded bytes in a stream and lets ECCMUtilities fill a freshly created
        /// document; nothing more happens unless the result is ok. The file name without its
        /// extension is used as the project name on the new-project path.
        /// </summary>
        private async Task OpenECCM(string fileName, byte[] fileBytes)
        {            
            string fnameNoExt = Path.GetFileNameWithoutExtension(fileName);

            var eccmUtils = new ECCMUtilities(_dialog, _i18n, _libSodium, _msnCryptKeys,_lastUsedColors);
            using var strm = new MemoryStream(fileBytes);
            var doc = CraftingDocumentNS.CraftingDocument.Create();

            ECCMUtilities.HandleOpenECCMResult res = await eccmUtils.HandleOpenECCM(strm, fnameNoExt, doc);
            if (res == ECCMUtilities.HandleOpenECCMResult.ok)
            {
                if(CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
                {
                    // The `is` filter runs before the `as` cast, so each element in the loop is
                    // non-null and is marked as protected before being inserted.
                    foreach(var protectableElem in doc.Elements.Where(x => x is CraftingDocumentNS.ICraftingElementProtectable).Select(x => x as CraftingDocumentNS.ICraftingElementProtectable))
                    {
                        protectableElem.IsProtected = true;
                    }
                    // Inserts into the documents held statically by the canvas view model rather
                    // than opening a new project.
                    HandleInsertCCMorECCM(CraftingMachineCanvasPageViewModel.CraftingDocuments ,doc);
                    IsLibraryClosing = true;
                    await _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object?>()
                    {
                        {  "CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments  }
                    });
                    // The static state is cleared only after navigation returns, so the next
                    // library visit opens designs as new projects again.
                    CraftingMachineCanvasPageViewModel.CraftingDocuments = null;
                    CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
                }
                else
                {
                    IsLibraryClosing = true;
                    // Builds a lambda and invokes it at once; awaiting it is the same as awaiting
                    // the navigation call directly.
                    await ((Func<Task>)(async() =>
                        {
                            await _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object?>()
                        {
                            {  "SetNewProjectName", fnameNoExt  },
                            {  "CraftingDocument", doc  },
                        });
                    }))();
                }
            }
        }

        /// <summary>
        /// Always accepts being the target of a navigation.
        /// </summary>
        public bool IsNavigationTarget()
        {
            return true;
        }

        /// <summary>
        /// Contains no await and completes synchronously; dropping the items and the selection
        /// frees the loaded designs when leaving the page.
        /// </summary>
        public async Task OnNavigatedFrom(NavigationType navigationType)
        {
            // Clear off memory
            LibraryFiles?.Clear();
            SelectedFile = null;
        }

        /// <summary>
        /// The result of the initial SearchDesigns call is not stored by this method; the grid is
        /// filled only when a category is selected. Any failure while loading shows one generic
        /// retry alert.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            try
            {
                //init default
                await _libraryFileService.SearchDesigns(PageIndexToLoad);

                this.TreeNodes = new ObservableRangeCollection<AppTreeNode>();

                var allCategories = await _libraryFileService.GetAllCategories();

                LibraryTreeNode = BuildAlbumTree(allCategories);
                IsMenuExpanded = true;
            }
            catch (Exception ex)
            {
                await _dialog.DisplayAlertAsync(_i18n.GetString("dialog_error_title"), _i18n.GetString("crafting_new_connection_button_try_searching_again"), _i18n.GetString("emb_btn_ok"));
            }
        }

        /// <summary>
        /// Does the same loading as OnNavigatedTo, then builds the flat category list and selects
        /// "All Designs", which loads the first page through OnSelectedTreeNodeAction. An exception
        /// at any step shows the same generic alert.
        /// </summary>
        public async Task SetUpLeftPanel()
        {
            try
            {
                //init default
                await _libraryFileService.SearchDesigns(PageIndexToLoad);

                this.TreeNodes = new ObservableRangeCollection<AppTreeNode>();

                var allCategories = await _libraryFileService.GetAllCategories();

                LibraryTreeNode = BuildAlbumTree(allCategories);

                var nodesList = await GetCategoryNodeModelsList(allCategories);

                await SetDefaultSelection(nodesList);

                IsMenuExpanded = true;

            }
            catch (Exception ex)
            {
                await _dialog.DisplayAlertAsync(_i18n.GetString("dialog_error_title"), _i18n.GetString("crafting_new_connection_button_try_searching_again"), _i18n.GetString("emb_btn_ok"));
            }
        }

        /// <summary>
        /// Select has a side effect, and FirstOrDefault stops at the first match, so only the first
        /// node with ItemClassId "Categories" is marked as selected. CategoryNodeList is assigned
        /// before the selection's load begins.
        /// </summary>
        private async Task SetDefaultSelection(List<CategoryNodeModel> nodesList)
        {
            var defaultItemToExpand = nodesList.Where(x => x.ItemClassId == "Categories").Select(x =>
            {
                x.IsSelected = true;

                return x;
            }).FirstOrDefault();

            CategoryNodeList = new List<CategoryNodeModel>(nodesList);

            if (defaultItemToExpand != null)
            {
                await LeftPanelNodeSelected(defaultItemToExpand);
            }
        }

        /// <summary>
        /// Contains no await and so runs synchronously. The "All Designs" entry comes first,
        /// followed by one entry per top-level category carrying its child list, which
        /// GetChildCategoryIds reads later. A null list makes the foreach throw, and
        /// SetUpLeftPanel's catch then shows its alert.
        /// </summary>
        private async Task<List<CategoryNodeModel>> GetCategoryNodeModelsList(List<Category> categories)
        {
            List<CategoryNodeModel> nodeList = new List<CategoryNodeModel>();
            nodeList.Add(new CategoryNodeModel()
            {
                name = _i18n.GetString2(LanguageKeys.common_library_all_designs, "All Designs"),
                ItemClassId = "Categories",
                IsExpanded = true,
                ItemTypeIcon = FontIcons.Sort_category,
                IsDefaultItem = true
            });
            foreach (var category in categories)
            {
                CategoryNodeModel categoryNode = new CategoryNodeModel()
                {
                    name = category.name,
                    ItemClassId = category.id.ToString(),
                    id = category.id,
                    categories = category.categories
                };

                nodeList.Add(categoryNode);
            }


            return nodeList;
        }

        /// <summary>
        /// Returns the same four icon-only technique entries each time; a new list is built for
        /// every design.
        /// </summary>
        private IEnumerable<CraftingTechniques> GetCraftingTechniques()
        {
            var techniques = new List<CraftingTechniques>
            {
                new CraftingTechniques
                {
                    Icon = FontIcons.Tab_cut
                },
                new CraftingTechniques
                {
                    Icon = FontIcons.Tab_perforated_cut
                },
                new CraftingTechniques
                {
                    Icon = FontIcons.Tab_pen
                },
                new CraftingTechniques
                {
                    Icon = FontIcons.Tab_score
                },
            };

            return techniques;
        }

        /// <summary>
        /// Leaves LibraryFiles null until PopulateDesigns assigns a new collection.
        /// </summary>
        private void DeleteDesigns()
        {
            LibraryFiles?.Clear();
            LibraryFiles = null;
        }

        /// <summary>
        /// Replaces the grid contents; a null result or one with no designs leaves LibraryFiles
        /// null. Missing heights and widths are formatted as 0, and every item gets LayersNumber
        /// "1" and IsCraftingFile false.
        /// </summary>
        private void PopulateDesigns(LibrarySearchResult result)
        {
            LibraryFiles?.Clear();
            LibraryFiles = null;

            if (result is null) { return; }

            if (result.designs?.Count > 0)
            {
                var designs = new List<LibraryFileModel>();

                // Read once per call, so a units change takes effect on the next load.
                var useMm = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                var precision = StringHelpers.MmOrInchPrecision.high;

                foreach (var design in result.designs)
                {
                    var heightInMm = StringHelpers.FormatNumberAsMmOrInch(design.heightInMm ?? 0, precision, useMm);
                    var widthInMm = StringHelpers.FormatNumberAsMmOrInch(design.widthInMm ?? 0, precision, useMm);

                    var techniques = GetCraftingTechniques();

                    var designItem = new LibraryFileModel()
                    {
                        DesignFileUrl = design.designFileUrl,
                        DesignPageUrl = design.designPageUrl,
                        Title = design.name,
                        Sku = design.sku,
                        Price = design.price,
                        IsAllowedCountry = design.allowedCountry,
                        DesignType = design.designtype,
                        IsAvailableAsSinglePurchase = design.isAvailableAsSinglePurchase,
                        IsIncludedInSubscription = design.isIncludedInSubscription,
                        HeightMm = heightInMm,
                        WidthMm = widthInMm,
                        IsFavorite = design.isFavorite,
                        IsPurchased = design.isPurchased,
                        ColorBlockCount = design.colorBlockCount,
                        StitchCount = design.stitchCount,
                        IsCraftingFile = false,
                        Techniques = techniques.ToList(),
                        LayersNumber = "1",
                        ImageSourceOrURI = design.image,
                        ThumbnailUrl = design.thumbnail
                    };
                    designs.Add(designItem);
                }

                LibraryFiles = new ObservableCollection<LibraryFileModel>(designs);
            }
        }

        /// <summary>
        /// Uses the same mapping as PopulateDesigns but adds each item to the existing collection,
        /// raising one collection change per item. Any exception is swallowed, keeping the items
        /// already added.
        /// </summary>
        private void AddMoreDesigns(LibrarySearchResult result)
        {
            try
            {
                if (result is null || result.designs is null) { return; };

                if (result.designs?.Count > 0)
                {
                    var designs = new List<LibraryFileModel>();

                    var useMm = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                    var precision = StringHelpers.MmOrInchPrecision.high;

                    foreach (var design in result.designs)
                    {
                        var heightInMm = StringHelpers.FormatNumberAsMmOrInch(design.heightInMm ?? 0, precision, useMm);
                        var widthInMm = StringHelpers.FormatNumberAsMmOrInch(design.widthInMm ?? 0, precision, useMm);

                        var techniques = GetCraftingTechniques();

                        var designItem = new LibraryFileModel()
                        {
                            DesignFileUrl = design.designFileUrl,
                            DesignPageUrl = design.designPageUrl,
                            ImageSourceOrURI = design.image,
                            Title = design.name,
                            Sku = design.sku,
                            Price = design.price,
                            IsAllowedCountry = design.allowedCountry,
                            DesignType = design.designtype,
                            IsAvailableAsSinglePurchase = design.isAvailableAsSinglePurchase,
                            IsIncludedInSubscription = design.isIncludedInSubscription,
                            HeightMm = heightInMm,
                            WidthMm = widthInMm,
                            IsFavorite = design.isFavorite,
                            IsPurchased = design.isPurchased,
                            ColorBlockCount = design.colorBlockCount,
                            StitchCount = design.stitchCount,
                            IsCraftingFile = false,
                            Techniques = techniques.ToList(),
                            LayersNumber = "1",
                            ThumbnailUrl = design.thumbnail
                        };

                        designs.Add(designItem);
                    }

                    foreach (var design in designs)
                    {
                        LibraryFiles.Add(design);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Restarts a name search from page 1 within the selected category, or across all
        /// categories when none is selected.
        /// </summary>
        private void Search()
        {
            // Only the caption is reset here; the caller reloads the category for empty text.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                SearchTextResults  = _categoryPath;
                return;
            }

            // The work is queued to the main thread, so Search returns before results arrive.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                PageIndexToLoad = 1;
                IsBusy = true;
                UnselectPreviousFileAndHidePreview();
                DeleteDesigns();

                await _libraryAPI.InitializeAsync();

                int parentCategoryId = 0;
                if (PrevSelectedLeftPanelNode != null)
                {
                    int.TryParse(PrevSelectedLeftPanelNode.ItemClassId, out parentCategoryId);
                }
                LibrarySearchResult? result;
                // A selected category limits the name search to itself and its direct children;
                // "All Designs" parses to 0 and searches everything.
                if (parentCategoryId > 0)
                {
                    List<int> categoryIds = GetCategoryIds(parentCategoryId, PrevSelectedLeftPanelNode);
                    result = await _libraryFileService.FilterDesignsByName(SearchText, categoryIds, PageIndexToLoad);
                }
                else
                {
                    result = await _libraryFileService.SearchDesignsByName(SearchText, PageIndexToLoad);
                }

                PopulateDesigns(result);
                // Shows the number of first-page items, or 0 when PopulateDesigns left the
                // collection null.
                SearchTextResults = string.Format(_i18n.GetString2(LanguageKeys.crafting_machine_vault_page_search_text_results, "Search Result({0})"),LibraryFiles == null? 0 : LibraryFiles.Count);

                IsBusy = false;
                IsShowingDownloadMoreFilesSpinner = false;
            });
        }

        /// <summary>
        /// Selecting the same id again does nothing. Otherwise the selection is recorded, paging
        /// restarts at 1 and the grid is cleared before the query. Any active SearchText still
        /// applies, so a category picked during a search is filtered by both.
        /// </summary>
        private async Task OnSelectedTreeNodeAction(CategoryNodeModel currentNode) {
            if (PrevSelectedLeftPanelNode != null && PrevSelectedLeftPanelNode.id == currentNode.id)
            {
                return;
            }
            
            PrevSelectedLeftPanelNode = currentNode;
            PageIndexToLoad = 1;
            IsBusy = true;
            UnselectPreviousFileAndHidePreview();
            DeleteDesigns();

            var parentCategoryId = 0;
            int.TryParse(currentNode.ItemClassId ,out parentCategoryId);
            LibrarySearchResult? searchResult = null;
            //when "All Designs" is selected
            if (parentCategoryId == 0 && string.IsNullOrWhiteSpace(SearchText))
            {
                var libraryResults = await _libraryFileService.SearchDesigns(PageIndexToLoad);
                searchResult = libraryResults;
            }
            else if (!string.IsNullOrWhiteSpace(SearchText) && parentCategoryId > 0)
            {
                List<int> categoryIds = GetCategoryIds(parentCategoryId, currentNode);
                var libraryResults = await _libraryFileService.FilterDesignsByName(SearchText, categoryIds, PageIndexToLoad);
                searchResult = libraryResults;
            }
            else if (parentCategoryId > 0 && string.IsNullOrWhiteSpace(SearchText))
            {
                List<int> categoryIds = GetCategoryIds(parentCategoryId, currentNode);
                var libraryResults = await _libraryFileService.FilterDesignsByName(string.Empty, categoryIds,PageIndexToLoad);
                searchResult = libraryResults;
            }
            else
            {
                var libraryResults = await _libraryFileService.SearchDesignsByName(SearchText, PageIndexToLoad);
                searchResult = libraryResults;
            }

            

            // The caption and list are filled through a main-thread callback, so IsBusy can turn
            // false just before the new items appear.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Example: a node named "Animals" with a total of 57 gives "Animals (57)"; a null
                // result interpolates as empty, giving "Animals ()".
                CategoryPath = $"{currentNode.name} ({searchResult?.total})";
                SearchTextResults = _categoryPath;
                PopulateDesigns(searchResult);
            });
            IsBusy = false;
            IsShowingDownloadMoreFilesSpinner = false;
        }

        /// <summary>
        /// Public entry point for the left panel and for TextChangedCommand.
        /// </summary>
        public async Task LeftPanelNodeSelected(CategoryNodeModel selectedNode)
        {
            await OnSelectedTreeNodeAction(selectedNode);
        }

        private void DeselectAllItems()
        {
            SelectedFile = null;
            // ToList takes a snapshot, then every loaded item is unmarked.
            LibraryFiles?.ToList().ForEach(file => file.IsSelected = false);
        }

        /// <summary>
        /// Builds a pre-undo function on the target document and calls it at once, then clones its
        /// elements before changing anything. It inserts the root children of the decoded document
        /// at its centre point, for example (100, 50) for a 200 × 100 mm design.
        /// </summary>
        private void HandleInsertCCMorECCM(CraftingDocumentNS.ICraftingDocument CraftingDocument, CraftingDocumentNS.ICraftingDocument doc)
        {
            var finalstate_func1 = CraftingDocument.MakeAddPreUndoFunction();
            finalstate_func1();
            CraftingDocument.CloneElementsBeforeMutation();
            if (doc.RootElement.Children.Any())
            {
                CraftingDocument.Insert(doc.RootElement.Children, (doc.WidthInMm * 0.5f, doc.HeightInMm * 0.5f));
            }
            // Collects the material colours of whatever path elements are selected in the target
            // after the insert and stores each in the last-used colour list.
            var selectedpaths = CraftingDocument.SelectedObjects.Where(x => x is CraftingDocumentNS.ICraftingDocumentPathElement)
                        .Select(x => x as CraftingDocumentNS.ICraftingDocumentPathElement)
                        .Select(x => x.MaterialColor);
            foreach (var matcolor in selectedpaths)
            {
                _lastUsedColors.AddColor((matcolor.r,matcolor.g,matcolor.b));
            }
        }
    }
}
