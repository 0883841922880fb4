/*
 * Drives a vault browsing page that lists remote files by album, search text or a fixed category
 * and opens a chosen file in the crafting canvas. An album tap or left-panel choice resets
 * PageIndexToLoad to 1, fills VaultFiles with page 1 and sets CategoryPath to a label with the
 * count. LoadMoreFiles then appends later pages. Selecting a file sets SelectedFile and shows the
 * preview, and the download, rename, delete and open commands all act on SelectedFile. Opening
 * downloads the bytes, routes them by type (image, PDF, CCM, SVG, ECCM) and navigates to the
 * canvas or an insert wizard. The static flags on CraftingMachineCanvasPageViewModel decide
 * whether the file becomes a new project or is inserted into the current one.
 */
using quasaBex.App.Shared.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.TreeView;
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views.Controls.TreeView;
using quasaBex.App.Shared.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace Cyvarix.Crafting.ViewModels.Vault_Library;

public partial class CraftingMachineVaultPageViewModel : ViewModelBase, INavigatedFrom
{
    #region Fields
    /// <summary>
    /// Tree node state used by the tree-view album command; PrevSelectedAlbumNode is what lets
    /// re-tapping the active node be ignored.
    /// </summary>
    AppTreeNode? _albumTreeNode;
    AppTreeNode? _prevSelectedAlbumNode;
    private readonly INavigationService _navigation;
    private readonly IPageDialogService _dialog;
    private readonly ICraftingLastUsedColors _lastUsedColors;
    private readonly ILibSodium _libSodium;
    private readonly IMsnCryptKeys _msnCryptKeys;
    private readonly II18n _i18n;
    private readonly IVault2API _vault2API;
    private readonly IVaultFileService _vaultFileService;
    private readonly IFilesCommonActionsService _filesCommonActionsService;

    /// <summary>
    /// Album-panel and search state; _previousSelectedAlbumNode plays the same role for the
    /// left-panel list that _prevSelectedAlbumNode plays for the tree.
    /// </summary>
    private string? _searchText;
    private string? _categoryPath;
    private bool _isMenuExpanded;
    private bool _isShowingDownloadMoreFilesSpinner;
    private AlbumWithTags? _previousSelectedAlbumNode;
    private AlbumWithTags? _currentSelectedAlbumNode;
    /// <summary>
    /// Static, so every instance shares one value and code without an instance can read it; the
    /// IsClosingVault property wraps it with change notification.
    /// </summary>
    public static bool _IsClosingVault = false;

    /// <summary>
    /// Passed as the type filter to every vault file query in this class, and nothing in this class
    /// adds entries to it.
    /// </summary>
    private List<string> _vaultFileTypes = new();

    private FileCardViewModel? _selectedFile;
    private bool _isPreviewVisible = true;
    private bool _isSearchVisible;
    private bool _isSearchTextResultsVisible;
    private string _searchTextResults = string.Empty;
    private bool _isBusy;
    private bool _isFileOpening;

    private ObservableCollection<FileCardViewModel>? _vaultFiles;
    /// <summary>
    /// Page of the current listing most recently requested: album selection and search set it back
    /// to 1, and each LoadMoreFiles call raises it before fetching, so the first scroll load asks
    /// for page 2.
    /// </summary>
    public int PageIndexToLoad = 1;

    /// <summary>
    /// The toolkit source generator turns this field into an observable AlbumWithTagsList property,
    /// which SetDefaultSelection assigns.
    /// </summary>
    [ObservableProperty]
    public List<AlbumWithTags> _albumWithTagsList = new();
    #endregion
    /// <summary>
    /// Tree nodes bound by the view; this class never assigns it, so it stays null unless set from
    /// outside.
    /// </summary>
    public ObservableRangeCollection<AppTreeNode> TreeNodes
    {
        get;
        set;
    }
    public AppTreeNode? AlbumTreeNode
    {
        get => _albumTreeNode;
        set => SetProperty(ref _albumTreeNode, value);
    }
    public AppTreeNode? PrevSelectedAlbumNode
    {
        get => _prevSelectedAlbumNode;
        set => SetProperty(ref _prevSelectedAlbumNode, value);
    }
    /// <summary>
    /// Each read of this property builds a new command that forwards the tapped tree node to
    /// OnSelectedAlbumCommand.
    /// </summary>
    public ICommand SelectedAlbumCommand => new Command<AppTreeNode>(async item =>
    {
        await OnSelectedAlbumCommand(item);
    });
    /// <summary>
    /// Loads page 1 of the tapped node's files, but only when it differs by ItemClassId from the
    /// node selected before; the file selection and preview are cleared in every case, including a
    /// repeat tap on the same node.
    /// </summary>
    private async Task OnSelectedAlbumCommand(AppTreeNode currentTreeNode)
    {
        UnselectPreviousFileAndHidePreview();
        bool select = false;
        PageIndexToLoad = 1;
        if (PrevSelectedAlbumNode == null)
        {
            select = true;
        }
        // The null-forgiving access is reached only when PrevSelectedAlbumNode is non-null,
        // because select is already true in the null case.
        if (!select && !PrevSelectedAlbumNode!.ItemClassId.Equals(currentTreeNode.ItemClassId))
        {
            select = true;
        }
        if (select)
        {
            currentTreeNode.IsActive = true;
            if (PrevSelectedAlbumNode != null)
            {
                PrevSelectedAlbumNode.IsActive = false;
            }
            PrevSelectedAlbumNode = currentTreeNode;
            IsBusy = true;
            ObservableCollection<FileCardViewModel>? filesToShow = null;
            // Each branch fetches page 1 for the album type and writes the label with the count
            // returned as Item2, for example an album titled Boxes with 12 files shows as "Boxes
            // (12)".
            switch (currentTreeNode.AlbumType)
            {
                case AlbumTypes.Album:
                    var fileCardById = await _vaultFileService.GetFileCardsById(currentTreeNode.ItemClassId, 1);
                    filesToShow = fileCardById.Item1;
                    CategoryPath = $"{currentTreeNode.Title} ({fileCardById.Item2})";
                    break;
                case AlbumTypes.Recent:
                    var recentFilesResult = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, 1);
                    CategoryPath = $"{_i18n.GetString(LanguageKeys.common_label_recent)} ({recentFilesResult.Item2})";
                    filesToShow = new ObservableCollection<FileCardViewModel>(recentFilesResult.Item1);
                    break;
                case AlbumTypes.WithoutAlbums:
                    var unsortedFiles = await _vaultFileService.GetUnsortedFileCards(_vaultFileTypes, 1);
                    filesToShow = unsortedFiles.Item1;
                    CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_unsorted)} ({unsortedFiles.Item2})";
                    break;
                case AlbumTypes.Starred:
                    var starredFiles = await _vaultFileService.GetStarredFileCards(_vaultFileTypes, 0);
                    filesToShow = starredFiles.Item1;
                    CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_starred)} ({starredFiles.Item2})";
                    break;
                case AlbumTypes.AllDesigns:
                default:
                    var allDesigns = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, 1);
                    CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_all_designs)} ({allDesigns.Item2})";
                    filesToShow = new ObservableCollection<FileCardViewModel>(allDesigns.Item1);
                    break;
            }
            // The old list is emptied first, and assigning null before the new list makes
            // SetProperty raise a change even if the service hands back the same collection
            // instance.
            VaultFiles.Clear();
            VaultFiles = null;
            VaultFiles = filesToShow;
            IsBusy = false;
        }
    }
    /// <summary>
    /// Builds an expanded "Vault" root with one expanded node per top-level album, whose nested
    /// albums are added collapsed by PopulateChildTree; an empty list yields null instead of a
    /// root.
    /// </summary>
    private AppTreeNode BuildAlbumTree(List<AlbumWithTags> albums)
    {
        var rootNode = new AppTreeNode
        {
            Title = "Vault",
            ItemClassId = "Vault",
            IsExpanded = true,
            ShouldDisplay = true,
            ItemTypeIcon = FontIcons.Load_vault

        };

        if (albums.Count > 0)
        {
            foreach (var parentElem in albums)
            {
                var node = new AppTreeNode()
                {
                    ItemTypeIcon = GetAlbumTypeIcon(parentElem.AlbumType),
                    HasChildren = parentElem.ChildAlbums != null && parentElem.ChildAlbums.Count > 0,
                    Title = parentElem.name,
                    IsExpanded = true,
                    ItemClassId = parentElem.id,
                    ShouldDisplay = true,
                    AlbumType = parentElem.AlbumType,
                };

                rootNode.Children.Add(node);
                // Populate children recursively
                PopulateChildTree(parentElem, node);
            }
            return rootNode;
        }
        return null;

    }

    /// <summary>
    /// Recurses once per nesting level, so the depth of the built tree equals the depth of the
    /// ChildAlbums chain, and an album with no or empty ChildAlbums ends the recursion.
    /// </summary>
    private void PopulateChildTree(AlbumWithTags rootElem, AppTreeNode treeNode)
    {
        if (rootElem.ChildAlbums != null && rootElem.ChildAlbums.Count > 0)
        {
            foreach (var child in rootElem.ChildAlbums)
            {
                var node = new AppTreeNode
                {
                    ItemTypeIcon = GetAlbumTypeIcon(child.AlbumType),
                    HasChildren = child.ChildAlbums != null && child.ChildAlbums.Count > 0,
                    Title = child.name,
                    IsExpanded = false,
                    ShouldDisplay = true,
                    ItemClassId = child.id,
                    AlbumType = child.AlbumType
                };
                treeNode.Children.Add(node);
                PopulateChildTree(child, node);
            }
        }
    }
    /// <summary>
    /// Maps an album type to a font icon; WithoutAlbums shares the Album icon, and any type without
    /// a case returns string.Empty.
    /// </summary>
    public string GetAlbumTypeIcon(AlbumTypes albumType)
    {
        string icon = string.Empty;
        switch (albumType)
        {
            case AlbumTypes.Album:
                icon = FontIcons.Albums;
                break;
            case AlbumTypes.Recent:
                icon = FontIcons.Recent;
                break;
            case AlbumTypes.Starred:
                icon = FontIcons.Starred;
                break;
            case AlbumTypes.AllDesigns:
                icon = FontIcons.All_designs;
                break;
            case AlbumTypes.WithoutAlbums:
                icon = FontIcons.Albums;
                break;
            case AlbumTypes.Trash:
                icon = FontIcons.Delete;
                break;
            case AlbumTypes.Locked:
                icon = FontIcons.Label_lock_on;
                break;
        }
        return icon;
    }
    /// <summary>
    /// Built once in the constructor from the sodium and key services and handed to
    /// OpenInCanvasRemote for every open.
    /// </summary>
    private CraftingEncryptionHelper EncryptionHelper { get; set; }

    public string? SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }
    public bool IsShowingDownloadMoreFilesSpinner
    {
        get => _isShowingDownloadMoreFilesSpinner;
        set => SetProperty(ref _isShowingDownloadMoreFilesSpinner, value);
    }
    public AlbumWithTags? PreviousSelectedAlbumNode
    {
        get => _previousSelectedAlbumNode;
        set => SetProperty(ref _previousSelectedAlbumNode, value);
    }

    public TagsSubmenuViewModel? TagsSubmenuViewModel { get; set; }

    public AlbumWithTags? CurrentSelectedAlbumNode
    {
        get => _currentSelectedAlbumNode;
        set => SetProperty(ref _currentSelectedAlbumNode, value);
    }
    public string? CategoryPath
    {
        get => _categoryPath;
        set => SetProperty(ref _categoryPath, value);
    }
    public bool IsMenuExpanded
    {
        get => _isMenuExpanded;
        set => SetProperty(ref _isMenuExpanded, value);
    }
    /// <summary>
    /// The back button shows a cancel arrow when the vault was reached from the canvas page and the
    /// app icon otherwise; both values read the static canvas flag on each get, so they change only
    /// when the view reads them again.
    /// </summary>
    public string IconForBack
    {
        get
        {
            if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
            {
                return FontIcons.Arrow_left;
            }
            else
            {
                return FontIcons.Crafting_app_44;
            }
        }
    }

    public string TextForBack
    {
        get
        {
            if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
            {
                return _i18n.GetString(LanguageKeys.emb_btn_cancel);
            }
            else
            {
                return _i18n.GetString(LanguageKeys.common_label_back);
            }
        }
    }
    public ICommand CollapseFlyoutCommand => new Command(() =>
    {
        IsMenuExpanded = false;
    });
    public ICommand ExpandFlyoutCommand => new Command(() =>
    {
        IsMenuExpanded = true;
    });

    /// <summary>
    /// Opening search shows the current category label as the results text until a query runs.
    /// </summary>
    public ICommand ShowSearchCommand => new Command(() =>
    {
        SearchTextResults = _categoryPath;
        IsSearchVisible = true;
    });

    public ICommand HideSearchCommand => new Command(() =>
    {
        IsSearchVisible = false;
        IsSearchTextResultsVisible = false;
        SearchTextResults = _categoryPath;
    });
    /// <summary>
    /// Search runs first and queues its work on the main thread; the results line is shown only
    /// while SearchText is non-empty.
    /// </summary>
    public ICommand TextChangedCommand => new Command(() =>
    {
        Search();
        IsSearchTextResultsVisible = !string.IsNullOrEmpty(SearchText);
    });

    /// <summary>
    /// The closing flag is raised before navigating back so it is already set while the navigation
    /// runs.
    /// </summary>
    public ICommand NavigateBackCommand => new Command(async () =>
    {
        IsClosingVault = true;
        await _navigation.NavigateAsync("..");
    });
    /// <summary>
    /// Unlike SelectItemCommand, this clears the selection flag on every listed file, not just on
    /// the previous SelectedFile; unsupported files are ignored.
    /// </summary>
    public ICommand SelectedItemCommand => new Command<FileCardViewModel>(item =>
    {
        if (item.IsSupported == false) return;
        DeselectAllItems();
        SelectedFile = item;
        item.IsSelected = true;
        IsPreviewVisible = true;
    });
    /// <summary>
    /// Writes go to the shared static field, so setting this on one instance changes the value seen
    /// by all.
    /// </summary>
    public bool IsClosingVault
    {
        get { return _IsClosingVault; }
        set { SetProperty(ref _IsClosingVault, value); }
    }
    /// <summary>
    /// Stores the injected services and starts VaultFiles as an empty collection, so the Clear
    /// calls elsewhere have a collection to act on before any album is loaded.
    /// </summary>
    public CraftingMachineVaultPageViewModel(INavigationService navigation,
    IPageDialogService dialog,
    ICraftingLastUsedColors lastUsedColors,
    ILibSodium libSodium,
    IMsnCryptKeys msnCryptKeys,
    II18n i18n,
    IVault2API vaultAPI,
    IVaultFileService vaultFileService,
    IFilesCommonActionsService filesCommonActionsService,
    IAnalytics analytics) : base(analytics)
    {
        _navigation = navigation;
        _i18n = i18n;
        _dialog = dialog;
        _lastUsedColors = lastUsedColors;
        _libSodium = libSodium;
        _msnCryptKeys = msnCryptKeys;
        _vault2API = vaultAPI;
        _vaultFileService = vaultFileService;
        _filesCommonActionsService = filesCommonActionsService;

        // The helper is created from the same sodium and key services that ECCM opening uses.
        EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
        VaultFiles = new ObservableCollection<FileCardViewModel>();

    }

    /// <summary>
    /// Resets search, preview and menu state and sets the label to the All designs text without a
    /// count; Initialize below does the same and ignores its parameters.
    /// </summary>
    public async Task InitializeAsync()
    {
        IsSearchVisible = false;
        IsPreviewVisible = false;
        IsMenuExpanded = false;
        CategoryPath = _i18n.GetString(LanguageKeys.vault_album_all_designs);
        SearchTextResults = string.Empty;
        IsSearchTextResultsVisible = false;
        SearchText = string.Empty;
    }

    public void Initialize(Dictionary<string, object> parameters)
    {
        IsSearchVisible = false;
        IsPreviewVisible = false;
        IsMenuExpanded = false;
        CategoryPath = _i18n.GetString(LanguageKeys.vault_album_all_designs);
        SearchTextResults = string.Empty;
        IsSearchTextResultsVisible = false;
        SearchText = string.Empty;
    }
    public FileCardViewModel? SelectedFile
    {
        get => _selectedFile;
        set => SetProperty(ref _selectedFile, value);
    }
    public bool IsPreviewVisible
    {
        get => _isPreviewVisible;
        set => SetProperty(ref _isPreviewVisible, value);
    }

    public bool IsSearchVisible
    {
        get => _isSearchVisible;
        set => SetProperty(ref _isSearchVisible, value);
    }
    public bool IsSearchTextResultsVisible
    {
        get => _isSearchTextResultsVisible;
        set => SetProperty(ref _isSearchTextResultsVisible, value);
    }
    public string SearchTextResults
    {
        get => _searchTextResults;
        set => SetProperty(ref _searchTextResults, value);
    }
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }
    public bool IsFileOpening
    {
        get => _isFileOpening;
        set
        {
            SetProperty(ref _isFileOpening, value);
        }
    }
    /// <summary>
    /// Replaced as a whole on album selection and search, and added to in place by LoadMoreFiles.
    /// </summary>
    public ObservableCollection<FileCardViewModel>? VaultFiles
    {
        get => _vaultFiles;
        set => SetProperty(ref _vaultFiles, value);
    }

    // Commands
    public ICommand SelectItemCommand => new Command<FileCardViewModel>(OnSelectItemCommand);
    
    /// <summary>
    /// Uses the toolkit async command so the double tap awaits the whole open sequence.
    /// </summary>
    public ICommand DoubleTapSelectItemCommand => new AsyncRelayCommand<FileCardViewModel>(OnDoubleTapSelectItemCommand);

    public ICommand ClosePreviewCommand => new Command(OnClosePreviewCommand);

    public ICommand OpenInCanvasCommand => new AsyncRelayCommand(OnOpenInCanvasCommand);

    public ICommand RenameCommand => new Command(OnRenameCommand);

    public ICommand DeleteCommand => new Command(OnDeleteCommand);


    public ICommand DownloadCommand => new Command(OnDownloadCommand);

    /// <summary>
    /// Null and unsupported files leave the current selection unchanged; otherwise the previous
    /// file is unmarked and the new one is marked and previewed.
    /// </summary>
    void OnSelectItemCommand(FileCardViewModel newlySelectedFile)
    {
        if (newlySelectedFile == null) return;
        if (newlySelectedFile.IsSupported == false) return;

        // Only the prior SelectedFile is unmarked here, so a file marked selected by other means
        // keeps its flag.
        if (SelectedFile != null)
        {
            SelectedFile.IsSelected = false;
        }
        if (newlySelectedFile != null)
        {
            SelectedFile = newlySelectedFile;
            SelectedFile.IsSelected = true;
            IsPreviewVisible = true;
        }
    }
    /// <summary>
    /// Shows the preview, selects the file through the single-tap path, then opens SelectedFile in
    /// the canvas.
    /// </summary>
    async Task OnDoubleTapSelectItemCommand(FileCardViewModel newlySelectedFile)
    {
        if (newlySelectedFile == null) return;

        IsPreviewVisible = true;
        OnSelectItemCommand(newlySelectedFile);
        await OnOpenInCanvasCommand();
    }
    void OnClosePreviewCommand()
    {
        IsPreviewVisible = false;
        UnselectPreviousFileAndHidePreview();
    }
    /// <summary>
    /// Clears SelectedFile and every file's selection flag, then hides the preview; album changes
    /// and search call this before reloading.
    /// </summary>
    void UnselectPreviousFileAndHidePreview()
    {
        DeselectAllItems();
        IsPreviewVisible = false;
    }
    /// <summary>
    /// Opens the vault URL from the API service in the system browser through MAUI Browser.
    /// </summary>
    public ICommand BrowseToVaultCommand => new Command(async () =>
    {
        await Browser.OpenAsync(_vault2API.BrowseVaultUrl);
    });

    void OnDownloadCommand()
    {
        if (SelectedFile == null) return;

        _filesCommonActionsService.DownloadRemote(SelectedFile);
    }
    /// <summary>
    /// Async void so it can serve as a plain Command handler; the service receives VaultFiles with
    /// the file, and the selection and preview are cleared only when it reports the delete
    /// succeeded.
    /// </summary>
    async void OnDeleteCommand()
    {
        if (SelectedFile == null) return;

        var deleted = await _filesCommonActionsService.DeleteRemote(SelectedFile, VaultFiles);
        if (deleted)
        {
            DeselectAllItems();
            IsPreviewVisible = false;
        }
    }
    void OnRenameCommand()
    {
        if (SelectedFile == null) return;

        _filesCommonActionsService.RenameRemote(SelectedFile, VaultFiles);
    }
    /// <summary>
    /// Guards against a second open while one is running, announces navigation to messenger
    /// listeners, waits 250 ms, then opens the file; NavigationEnd is sent in every outcome after
    /// the flag is set.
    /// </summary>
    async Task OnOpenInCanvasCommand()
    {
        if (SelectedFile == null)
            return;

        // IsFileOpening is the only reentry guard, so a second tap during an open returns here
        // without doing anything.
        if (IsFileOpening)
        {
            return;
        }
        try
        {
            // Sent as a plain string message through the default weak-reference messenger; the
            // matching NavigationEnd goes out in the finally block below.
            WeakReferenceMessenger.Default.Send("ActionNavigation");
            await Task.Run(() => Task.Delay(250));

        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error : " + ex.Message);
        }

        
        // Any exception from the open is shown as the bad CCM file alert, and the finally block
        // still clears the flag and ends navigation.
        try
        {
            IsFileOpening = true;           
            await OpenInCanvasRemote(SelectedFile, EncryptionHelper);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception" + ex.Message);
            await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
            return;
        }
        finally
        {
            IsFileOpening = false;
            WeakReferenceMessenger.Default.Send("NavigationEnd");
        }
    }

    /// <summary>
    /// Downloads the file by id, then opens it by type: listed image and PDF extensions go to the
    /// image path, and everything else is sniffed by DetectVectorFormat into CCM, SVG or ECCM
    /// handling; formats with no case do nothing.
    /// </summary>
    public async Task OpenInCanvasRemote(FileCardViewModel selectedFile, CraftingDocumentNS.ICraftingEncryptionHelper encryptionHelper)
    {
        if (selectedFile.FileId == null) return;


        var fileBytes = await _vault2API.GetFileFromVault(selectedFile.FileId.ToString());

        // A null download is reported with the same bad CCM file alert used for parse failures.
        if (fileBytes == null)
        {
            await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
            return;
        }

        using MemoryStream stream = new MemoryStream(fileBytes);

        try
        {
            CraftingDocumentNS.ICraftingDocument doc;

            // ccm file can be a raster image
            var openFileService = new OpenFileService(_navigation, _dialog, _lastUsedColors, _i18n);
            // The extension check uses exact, case-sensitive Equals, so a Type of "png" takes the
            // image path while "PNG" falls through to vector detection.
            if (new[] { "png", "jpg", "jpeg", "jfif", "jpe", "jif", "pdf" }.Any(ext => selectedFile.Type.Equals(ext)))
            {
                // PDFs are written to a fixed file name in the app data folder, so each PDF open
                // overwrites the file from the previous one.
                if (selectedFile.Type.Equals("pdf"))
                {
                    // The PDF import expects a filepath, not a stream
                    string tempfile = "tempfile.pdf";
                    // Path.Combine over FileSystem.AppDataDirectory keeps the temp file in the
                    // app's private storage.
                    string tempPath = Path.Combine(FileSystem.AppDataDirectory, tempfile);
                    await File.WriteAllBytesAsync(tempPath, fileBytes);

                    await openFileService.OpenImageInCanvas(fileBytes, selectedFile.Title, selectedFile.Type, tempPath, 1, true);
                }
                else
                {
                    // for all image formats except pdf
                    await openFileService.OpenImageInCanvas(fileBytes, selectedFile.Title, selectedFile.Type, selectedFile.ImageSourceOrURI.ToString(), 1, false);
                }

                return;
            }

            // The format is decided from the stream contents with a tar validator, not from the
            // file's Type.
            switch (CraftingDocumentNS.DrawingFileDetection.DetectVectorFormat(stream, ECCMUtilities.CreateTarValidator()))
            {
                case CraftingDocumentNS.EVectorFormat.ccm:
                    await openFileService.OpenCCMInCanvas(stream, selectedFile.Title, selectedFile.FolderPath, encryptionHelper);
                    break;
                case CraftingDocumentNS.EVectorFormat.svg:
                    // A canvas document that already has elements means the SVG goes through the
                    // insert wizard as raw bytes; with no document or an empty one it opens
                    // directly as a new canvas.
                    if (CraftingMachineCanvasPageViewModel.CraftingDocuments != null && CraftingMachineCanvasPageViewModel.CraftingDocuments.Elements.Any())
                    {
                        selectedFile.Title = Path.GetFileNameWithoutExtension(selectedFile.Title);
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            byte[] croppedFileBytes = ms.ToArray();
                            IsClosingVault = true;
                            // The closing flag is set just before this navigation, and the method
                            // returns without falling into the break.
                            await _navigation.NavigateAsync("InsertImageWizardPage", new Dictionary<string, object>
                            {
                                {"FileName", selectedFile.Title },
                                {"FileBytes", croppedFileBytes },
                                {"Type",InsertImageFileType.SVG }
                            });

                            return;
                        }
                    }
                    else
                    {
                        await openFileService.OpenSvgInCanvas(fileBytes, selectedFile.Title);
                    }
                    break;
                case CraftingDocumentNS.EVectorFormat.eccm:
                    // A fresh empty document is filled by HandleOpenECCM, and the canvas is
                    // navigated to only when the result is ok.
                    doc = CraftingDocumentNS.CraftingDocument.Create();
                    ECCMUtilities eCCMUtilities = new ECCMUtilities(_dialog, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);
                    var result = await eCCMUtilities.HandleOpenECCM(stream, selectedFile.Title, doc);
                    if (result == ECCMUtilities.HandleOpenECCMResult.ok)
                    {
                        // Coming from another Crafting Machine project, we're supposed to insert into the current document
                        if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
                        {
                            // Elements are marked protected before they are merged into the shared
                            // canvas document.
                            doc.SetAllElementsProtected();
                            HandleInsertCCMorECCM(CraftingMachineCanvasPageViewModel.CraftingDocuments, doc);
                            IsClosingVault = true;
                            await _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object>
                            {
                                {"CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments }
                            });
                            // The static document and flag are cleared after navigating, so the
                            // next vault visit starts as a standalone open.
                            CraftingMachineCanvasPageViewModel.CraftingDocuments = null;
                            CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
                        }
                        else
                        {
                            IsClosingVault = true;
                            // Standalone open: the decoded document goes to the canvas as a new
                            // project named after the file title.
                            await _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object>
                            {
                                {"SetNewProjectName", selectedFile.Title },
                                {"CraftingDocument", doc },
                            });
                        }

                    }
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception" + ex.Message);
            await DisplayOpenCCMError(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data.");
        }
    }

    public bool IsNavigationTarget()
    {
        return true;
    }

    /// <summary>
    /// Empties the file list and drops the selection when leaving the page, so a return starts with
    /// no stale cards.
    /// </summary>
    public async Task OnNavigatedFrom(NavigationType navigationType)
    {
        VaultFiles.Clear();
        SelectedFile = null;
    }
    public async void OnNavigatedTo(Dictionary<string, object> parameters)
    {
    }
    /// <summary>
    /// All work is queued on the main thread and not awaited, so the caller returns before results
    /// arrive.
    /// </summary>
    void Search()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // A blank or whitespace query fetches nothing and just restores the category label.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                SearchTextResults = _categoryPath;
                return;
            }
            PageIndexToLoad = 1;
            IsBusy = true;
            UnselectPreviousFileAndHidePreview();
            await _vault2API.InitializeAsync();
            // Replaces the list with page 1 of matches; the count shown is the number of loaded
            // cards, not a server total.
            VaultFiles = await _vaultFileService.GetFileCards(SearchText, _vaultFileTypes, PageIndexToLoad);
            SearchTextResults = string.Format(_i18n.GetString(LanguageKeys.crafting_machine_vault_page_search_text_results), VaultFiles.Count);
            IsBusy = false;
            IsShowingDownloadMoreFilesSpinner = false;

        });
    }
    /// <summary>
    /// Loads the album tree, puts a Vault header item at index 0, expands the menu and selects All
    /// designs, which loads its first page and sets the label copied into SearchTextResults.
    /// </summary>
    public async Task SetUpLeftVault()
    {
        var albums = await _vaultFileService.GetAlbumsTree();
        var defaultItem = new AlbumWithTags()
        {
            id = "vault",
            name = "Vault",
            IsDefaultTitleItem = true,
            AlbumType = AlbumTypes.Recent,
            parentViewId = null,
            IsSelected = false
        };
        // Inserting at 0 keeps the header above every album returned by the service.
        albums.Insert(0, defaultItem);
        IsMenuExpanded = true;
        await SetDefaultSelection(albums, AlbumTypes.AllDesigns);
        SearchTextResults = _categoryPath;
    }
    /// <summary>
    /// Marks the first album of the given type selected and expanded, publishes the list, then
    /// loads that album; with no match the list is shown and nothing is loaded.
    /// </summary>
    private async Task SetDefaultSelection(List<AlbumWithTags> albums, AlbumTypes type)
    {
        // The Select lambda runs lazily, and FirstOrDefault stops at the first match, so only one
        // album is marked even when several share the type.
        var defaultAlbum = albums.Where(x => x.AlbumType == type).Select(x =>
        {
            x.IsSelected = true;
            x.IsExpanded = true;
            return x;
        }).FirstOrDefault();
        AlbumWithTagsList = albums;
        if (defaultAlbum != null) await LeftVaultItemSelectedAction(defaultAlbum);
    }
    /// <summary>
    /// Expects CurrentSelectedAlbumNode to be set; it hides search and clears the file selection
    /// first, then skips the reload when the id equals the previously loaded album's id.
    /// </summary>
    private async Task OnLeftPanelAlbumSelected()
    {
        UnselectPreviousFileAndHidePreview();
        if (IsSearchVisible)
        {
            HideSearchCommand.Execute(null);
        }
        PageIndexToLoad = 1;
        // Comparing ids rather than references makes a different object for the same album count
        // as a repeat.
        if (PreviousSelectedAlbumNode != null && PreviousSelectedAlbumNode.id == CurrentSelectedAlbumNode.id)
        {
            return;
        }
        PreviousSelectedAlbumNode = CurrentSelectedAlbumNode;
        IsBusy = true;
        ObservableCollection<FileCardViewModel>? filesToShow = null;
        switch (CurrentSelectedAlbumNode.AlbumType)
        {
            case AlbumTypes.Album:
                var fileCardById = await _vaultFileService.GetFileCardsById(CurrentSelectedAlbumNode.id, 1);
                filesToShow = fileCardById.Item1;
                CategoryPath = $"{CurrentSelectedAlbumNode.name} ({fileCardById.Item2})";
                break;
            case AlbumTypes.Recent:
                var recentFilesResult = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, 1);
                CategoryPath = $"{_i18n.GetString(LanguageKeys.common_label_recent)} ({recentFilesResult.Item2})";
                filesToShow = new ObservableCollection<FileCardViewModel>(recentFilesResult.Item1);
                break;
            case AlbumTypes.WithoutAlbums:
                var unsortedFiles = await _vaultFileService.GetUnsortedFileCards(_vaultFileTypes, 1);
                filesToShow = unsortedFiles.Item1;
                CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_unsorted)} ({unsortedFiles.Item2})";
                break;
            case AlbumTypes.Starred:
                var starredFiles = await _vaultFileService.GetStarredFileCards(_vaultFileTypes, 0);
                filesToShow = starredFiles.Item1;
                CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_starred)} ({starredFiles.Item2})";
                break;
            case AlbumTypes.AllDesigns:
            default:
                var allDesigns = await _vaultFileService.FetchRecentFiles(_vaultFileTypes, 1);
                CategoryPath = $"{_i18n.GetString(LanguageKeys.vault_album_all_designs)} ({allDesigns.Item2})";
                filesToShow = new ObservableCollection<FileCardViewModel>(allDesigns.Item1);
                break;
        }
        VaultFiles.Clear();
        VaultFiles = null;
        VaultFiles = filesToShow;
        IsBusy = false;

    }
    /// <summary>
    /// Appends the next page on the main thread, taking it from the active search or from
    /// LoadMoreData for the named album type; IsBusy makes calls that arrive during a load return
    /// without raising the page index.
    /// </summary>
    public void LoadMoreFiles(string albumType = "", string albumId = "")
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // This check runs before the increment, so a rejected call leaves PageIndexToLoad
            // unchanged.
            if (IsBusy) return;
            PageIndexToLoad++;
            IsShowingDownloadMoreFilesSpinner = true;
            IsBusy = true;
            await _vault2API.InitializeAsync();
            ObservableCollection<FileCardViewModel> data;
            if (IsSearchVisible && !string.IsNullOrWhiteSpace(_searchText))
            {
                data = await _vaultFileService.GetFileCards(SearchText, _vaultFileTypes, PageIndexToLoad);
            }
            else
            {
                data = await LoadMoreData(albumType, albumId, PageIndexToLoad);
            }
            // Only cards not already found by Contains are added, so overlapping pages do not
            // duplicate entries; the results text then reports the new total.
            foreach (var item in data)
            {
                if (!VaultFiles.Contains(item))
                {
                    VaultFiles.Add(item);
                }
            }
            SearchTextResults = string.Format(_i18n.GetString(LanguageKeys.crafting_machine_vault_page_search_text_results), VaultFiles.Count);
            IsBusy = false;
            IsShowingDownloadMoreFilesSpinner = false;

        });
    }


    /// <summary>
    /// Iterates over a snapshot from ToList, so the flags are cleared on a copy of the list's
    /// current items.
    /// </summary>
    void DeselectAllItems()
    {
        SelectedFile = null;
        VaultFiles.ToList().ForEach(file => file.IsSelected = false);
    }

    /// <summary>
    /// Shows a single-button alert whose title is the open error text and whose body comes from the
    /// given key with the hint passed alongside it.
    /// </summary>
    private async Task DisplayOpenCCMError(LanguageKeys messageKey, string messageHint)
    {
        await _dialog.DisplayAlertAsync(
            _i18n.GetString(LanguageKeys.crafting_open_ccm_error),
            _i18n.GetString2(messageKey, messageHint),
            _i18n.GetString(LanguageKeys.emb_btn_ok));
    }

    /// <summary>
    /// Maps the album type name as a string to the paged service call; an empty or unknown name,
    /// which is the LoadMoreFiles default, loads recent files.
    /// </summary>
    private async Task<ObservableCollection<FileCardViewModel>> LoadMoreData(string album, string albumId, int pageIndex)
    {
        switch (album)
        {
            case "Album":
                return (await _vaultFileService.GetFileCardsById(albumId, pageIndex)).Item1;
            case "Recent":
                return new ObservableCollection<FileCardViewModel>((await _vaultFileService.FetchRecentFiles(_vaultFileTypes, pageIndex)).Item1);
            case "WithoutAlbums":
                return (await _vaultFileService.GetUnsortedFileCards(_vaultFileTypes, pageIndex)).Item1;
            case "Starred":
                return (await _vaultFileService.GetStarredFileCards(_vaultFileTypes, 0)).Item1;
            case "AllDesigns":
                return new ObservableCollection<FileCardViewModel>((await _vaultFileService.FetchRecentFiles(_vaultFileTypes, pageIndex)).Item1);
            default:
                return new ObservableCollection<FileCardViewModel>((await _vaultFileService.FetchRecentFiles(_vaultFileTypes, pageIndex)).Item1);

        }
    }
    /// <summary>
    /// Merges an opened document into the canvas document in one undoable step, then adds colors
    /// from the canvas's selected path elements to the last-used palette.
    /// </summary>
    private void HandleInsertCCMorECCM(CraftingDocumentNS.ICraftingDocument CraftingDocument, CraftingDocumentNS.ICraftingDocument doc)
    {
        // First make an Undo-step
        CraftingDocument.MakeAddPreUndoFunction()();
        // The undo step is recorded and elements are cloned before Insert changes the document, so
        // the insertion can be undone.
        CraftingDocument.CloneElementsBeforeMutation();
        // retrieve all working parameters and create new elements
        if (doc.RootElement.Children.Any())
        {
            // The insert point is half the source document's size, for example a 300 by 200 mm
            // source inserts at (150, 100).
            CraftingDocument.Insert(doc.RootElement.Children, (doc.WidthInMm * 0.5f, doc.HeightInMm * 0.5f));
        }

        // Update the palette by extracting the colors of the selected path elements.
        foreach (var rgb in CraftingDocument.SelectedObjects.Where(x => x is CraftingDocumentNS.ICraftingDocumentPathElement).Select(x => x as CraftingDocumentNS.ICraftingDocumentPathElement).Select(x => x.MaterialColor))
        {
            // Each selected path element adds its material color as an (r, g, b) tuple, so two
            // shapes of the same color add that color twice.
            _lastUsedColors.AddColor((rgb.r, rgb.g, rgb.b));
        }
    }

    /// <summary>
    /// Records the chosen album, then runs the shared left-panel load, which compares it with the
    /// previously loaded album.
    /// </summary>
    public async Task LeftVaultItemSelectedAction(AlbumWithTags selectedItem)
    {
        CurrentSelectedAlbumNode = selectedItem;
        await OnLeftPanelAlbumSelected();
    }
}
