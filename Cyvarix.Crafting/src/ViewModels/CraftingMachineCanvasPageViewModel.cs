/*
 * Handles the file, clipboard, grouping and visibility commands of the crafting canvas view model,
 * and declares the state fields that the class's other parts use. Most editing commands follow one
 * sequence. They take the undo function and the pre-change tuple from CraftingDocument, then run
 * the document operation. On failure they call pre.Item1 and stop; otherwise they call the undo
 * function, bump SvgElementCounter and SelectedSvgElementCounter, and call
 * Update_PopulateFilmstrip_SaveCCM(false). Saving branches by platform: MacCatalyst and WinUI
 * write through IAppFileService to a path the user picks, while other platforms prompt for a name
 * and go through StoreLocalCCMFile and the recent-files service. ExecuteIfNotBusy lets only one
 * wrapped action run at a time.
 */
using CraftingDocumentNS;
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text.Json;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Interfaces;
using Mopups.Models;
using Mopups.Services;
using quasaBex.App.Shared.Services;
using SkiaSharp;


namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, quasaBex.App.Shared.Services.INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom, IMultiplyPanelPageViewModel
{
    const int PathThicknessChangedDelayInMilliseconds = 500;
    /// <summary>
    /// Nullable because no timer exists until one is created; it pairs with
    /// PathThicknessChangedDelayInMilliseconds, a delay of half a second.
    /// </summary>
    private Timer? _delayPathThicknessChangedTimer;
    private string _craftingPathName;
    private const string TopLeftBarCID_UndoButton = "UndoButton";
    private const string TopLeftBarCID_RedoButton = "RedoButton";
    private ICraftingDocument _craftingDocument;
    /// <summary>
    /// A nullable pair of canvas points; null means no start and end pair is currently held.
    /// </summary>
    public (SKPoint start, SKPoint end)? zoomToRectanglePoints;

    #region Fields.  
    bool _hasSelection;
    bool _canUpdateTopmenu;
    CraftingSelectionEnum _craftingSelectionState;
    bool _startButtonEnabled;
    private int _storeLocalCCMFile;
    int _HeadToolType;
    private Services.CraftingMachinesItem _craftingProjectMachine;
    private bool IsAddBorderAvailableFlag;
    private bool CanGroupFlag;
    private bool CanUnGroupFlag;
    private bool CanDetachFlag;
    private bool CanWeldFlag;
    private bool CanCombineFlag;
    private bool CanUncombineFlag;
    private bool CanAlignFlag;
    private bool isRenameEnabled;
    private bool HasElementsFlag;
    private CraftingTouchMode _craftingTouchMode;
    // Fields the pieces use, as the older copy of this class declares them.
    private QuasaBexMessageHandler<CraftingMachineCanvasPageViewModel> _quasaBexMsgHandler;
    private bool isForPrinting;
    private SKPoint originalPosition;
    private bool moved;
    int _changeCraftingImageGuideOpacityCounter;
    int _changeCraftingCapturedMatImageGuideOpacityCounter;
    private CraftingDocumentNS.LetteringProperties SelectedLetteringProperties;
    int _isInUpdateLettering;
    int _isFilmstripSpinnerVisibleCounter;
    bool _hasMixedLetteringAlignment;
    int _changeLettersCounter;
    int _changeCraftingPathGuideOpacityCounter;
    int _changeCraftingPathGapLengthCounter;
    int _changeCraftingPathCutLengthCounter;
    private string _selectedImagePathItemName;
    private ImagePathTypeItem _selectedImagePathItem;
    private CraftingFontStyle _selectedFontStyle;
    private CraftingPathPenTypeItem _selectedCraftingPathPenItem;
    private CraftingPathTypeItem _selectedCraftingPathItem;
    private CraftingPathColorItem _selectedCraftingPathColourItem;
    private HelpView.ID _multipleSelectUngroupHelpId;
    private HelpView.ID _multipleSelectNameLabelHelpId;
    private HelpView.ID _multipleSelectNameEntryHelpId;
    private HelpView.ID _multipleSelectDetachHelpId;
    private HelpView.ID _multipleSelectAddBorderHelpId;
    private HelpView.ID _multipleOrGroupEditHelpID;
    private ICollection<CraftingEditPanelTabItem> _multiOrGroupTabItems;
    private CraftingEditPanelTabType _multiOrGroupTab;
    private string _multiOrGroupEditHeading;
    private string _letteringText;
    private bool _letteringReverse;
    private double _letteringLineHeight;
    private int _letteringGap;
    private ICollection<CraftingFontStyle> _letteringFontStyles;
    private string _letteringFont;
    bool _isRemoveBackgroundVisible;
    private bool _isImageGuideVisible;
    private bool _isGroupSelected;
    bool _isBreakApartVisible;
    bool _hasMixedLetteringSize;
    bool _hasMixedLetteringLineHeight;
    bool _hasMixedLetteringGap;
    bool _hasMixedImageTypes = false;
    private bool _hasMixedFonts;
    bool _hasMixedFontStyle;
    bool _hasLetteringText;
    private bool _hasGroupedElements;
    private bool _hasAttachedElements;
    private string _groupName;
    private ObservableCollection<FilmStripCraftingItem> _filmStrip;
    private string _craftingImageName;
    private bool _canUngroup;
    private bool _canGroup;
    private bool _canDetach;
    private bool _canAttach;
    private bool _canAddBorder;
    int _filmstripUpdateCounter;
    bool _hasCaptureMatGuide;
    public const string DefaultLetteringFontName = "Avenir";
    private double _selectionWidth;
    private double _selectionHeight;
    private bool _canTransformLockProportions;
    private bool _transformIndividually;
    private bool _transformIndividuallySwitch;
    private bool _lastUsedSwitchState;
    private bool _transformLockObjects;
    private bool _resettransformLockObjectsSwitch;
    private double _transformRotation;
    private int _transformRotationCounter;

    private bool _canResize;

    // This is for making sure that setting the SelectionWidth or the SelectionHeight property
    // doesn't trigger resizing, if the value hasn't actually changed.
    int _selectedWidthChangedCounter;
    int _selectedHeightChangedCounter;

    // Only the nature of the selected size is supposed to be saved here while the machine is busy handling some
    // long-running command.
    (float Width, float Height) _selectionSizeAtSelectionRectangleSet;

    #endregion

    #region Properties.  
    bool _firmwareUpdateflag;
    private bool HasDocumentBeenSaved { get; set; }
    /// <summary>
    /// Static, so a single value is shared by every instance of this view model, unlike the
    /// instance field _craftingDocument.
    /// </summary>
    public static ICraftingDocument CraftingDocuments;
    bool _showApplyButton;
    bool _showMultiplyError;
    bool _isUpgradeNeeded;
    public string _MultiplyError;
    ToolbarItems _selectedToolbarItem;
    ToolbarItems _selectedTopRightItem;
    ToolbarItems _selectedMultiplyPanelItem;
    MaterialSizeItem _selectedPresetCanvasSize;
    CraftingMatItem _selectedMatItems;
    ICollection<SubMenuItem> _subMenuItemSource;
    /// <summary>
    /// Static like CraftingDocuments, so all instances of the view model see the same toolbar items
    /// value.
    /// </summary>
    static ToolbarItems _toolbarItems;
    bool _showFilmStrip;
    bool _isUpdating;

    bool _isGridElementOutside;
    float _selectedElementHeight;
    float _selectedElementWidth;

    internal Views.CraftingMachineCanvasPage? _canvasPage;
    private Dictionary<string, object> _navigationParameters;

    bool _isBusy;
    private readonly IVault2API _vault2API;

    bool BreakOutHolesFlagStoredValue;
    bool AddBorderFlagStoredValue;
    bool HasAttachedElementsFlagStoredValue;
    bool HasGroupedElementsFlagStoredValue;

    public bool IsContextMenuDisplayed { get; set; } = false;
    public bool _IsGoBackPressed;
    public bool _IsPDF;
    public bool _IsRedirectedtoImageWizard;
    float _zoomByPercentage;

    public bool _rightToolbarItemVisible = true;
    bool _zoomToolBarIsVisible;
    public bool IsShortCutPanActivated { get; set; } = false;
    public bool IsSavedFile { get; set; } = false;
    public string SavedFileID { get; set; }
    public string PreviousName { get; set; }
    private EPltMode _pltMode;
    private const string CraftingUnitsKey = "unit_Crafting";
    bool _showRedDotUpdateButton;
    /// <summary>
    /// Nullable because no debounce token source exists until one is created.
    /// </summary>
    private System.Threading.CancellationTokenSource? _debounceCancellationTokenSource;
    int _pauseAddUndoRedo;
    int _changeCraftingDocumentSizeCounter;
    private bool _isPopupShown = false;
    public bool _isCtrlBtnPressed;
    bool _isInsertShapeClicked;
    bool _isMultipleSelection;
    bool _isManuallyToggledMultipleSelection;
    bool _isInHelpMode;
    bool _isSaving;
    HelpView.ID _multiplyPanelSelectedHeaderHelpID;
    string _multiplyTitle = "";
    /// <summary>
    /// Public mutable fields that start at one repeat, the same value as DefaultHorizontalRepeats
    /// and DefaultVerticalRepeats.
    /// </summary>
    public int TestHorizontalRepeats = 1;
    public int TestVerticalRepeats = 1;
    MultiplySelectionEnum _multiplySelectionState;

    #endregion

    #region Commands.  
    int _svgElementCounter;
    int _selectedSvgElementCounter;
    #endregion

    #region Constants.  
    private const string MenuBtn_Select = "SelectMenu";
    private const string MenuBtn_MultipleSelect = "MultipleSelect";
    private const string MenuBtn_BoxSelect = "BoxSelect";
    private const string MenuBtn_SelectAll = "SelectAll";
    private const string MenuBtn_SelectNone = "SelectNone";
    private const string MenuBtn_Clipboard = "ClipboardMenu";
    private const string MenuBtn_Cut = "Cut";
    private const string MenuBtn_Copy = "Copy";
    private const string MenuBtn_Paste = "Paste";
    private const string MenuBtn_Duplicate = "Duplicate";
    private const string MenuBtn_Delete = "Delete";
    private const string MenuBtn_Group = "GroupMenu";
    private const string MenuBtn_InsertEmbroidery = "InsertEmbroideryMenu";
    private const string MenuBtn_AddElement = "AddElementMenu";
    private const string MenuBtn_Zoom = "ZoomMenu";
    private const string MenuBtn_Wizards = "WizardsMenu";
    private const string MenuBtn_Align = "Alignment";
    private const string Zoom_Button_Pan = "ZoomButtonPAN";
    private const string Zoom_To_Rectangle = "ZoomToRectangle";
    private const string Zoom_In = "ZoomIn";
    private const string Zoom_Out = "ZoomOut";
    private const string Zoom_To_Canvas = "ZoomToCanvas";
    private const string Zoom_To_Selection = "ZoomToSelection";
    private const string MenuBtnSave = "SaveMenuButton";
    private const string Software_Version = "Software_Version";
    private const string IsCommandsRequired = "CommandsRequired";

    private const float DefaultCanvasSizeMM = 300;
    private const string DefaultGridColor = "#7092BE";
    private const int DefaultHorizontalRepeats = 1;
    private const float DefaultHorizontalSize = 25.4f;
    private const int DefaultVerticalRepeats = 1;
    private const float DefaultVerticalSize = 25.4f;

    private MaterialSizeItem CustomPresetCanvasSize;
    #endregion

    #region Dependency injection fields
    /// <summary>
    /// These readonly fields can only be assigned in a constructor or initializer, so they keep the
    /// same service instances for the life of the view model.
    /// </summary>
    private readonly II18n _i18n;
    private readonly IPageDialogService _pageDialogService;
    private readonly Microsoft.Maui.Storage.IPreferences _preferences;
    private readonly quasaBex.App.Shared.Services.INavigationService _navigation;
    private readonly ICraftingLastUsedColors _lastUsedColors;
    private readonly ICraftingFontProvider _fontProvider;
    private readonly IZeroconf _zeroconf;
    private readonly ICraftingMachinesService _craftingMachinesService;
    private readonly ICraftingMaterialsService _craftingMaterialsService;
    private readonly ICraftingSamplesOrShapesService _craftingSamplesService;
    private readonly ILibSodium _libSodium;
    private readonly IMsnCryptKeys _msnCryptKeys;
    private readonly IQuasaBexMessageReceiver _msnMsgRecvr;
    private readonly IRecentFilesService _recentFiles;
    private readonly IVaultSynchronizeService _vaultSynchronizeService;
    private readonly ICraftingFontProvider _craftingFontProvider;

    private readonly IApi _api;
    private readonly IAppColorsWrapperService _appColorsWrapperService;
    private readonly IPopupNavigation _popupNavigation;
    private readonly ICraftingWalkThroughService _craftingWalkThroughService;
    #endregion

    #region Top menu file actions.  

    /// <summary>
    /// Save file as a normal file to the selected location
    /// </summary>
    /// <param name="fileId"></param>
    /// <param name="fileName"></param>
    /// <param name="modifiedDateTime"></param>
    /// <returns></returns>
    async Task<(string? fileName, string? folderPath)> SaveCCMFileToSelectedLocation(string fileId, string fileName, DateTime modifiedDateTime)
    {
        // On Windows the suggested name gets a " (Windows)" suffix before the extension, e.g.
        // "Card" becomes "Card (Windows)"; the file service adds the crafting extension.
        var appSuffix = Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI) ? " (Windows)" : string.Empty;
        var newFileName = $"{fileName}{appSuffix}";
        // The file service is looked up in the running MAUI app's service container on each call
        // instead of being held in a field like the other services.
        var appFileService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>();
        // Serialises with the argument true, unlike the false used by the other save paths in this
        // file; the returned text is encoded as UTF-8 bytes on the next line.
        var ccm = CraftingDocument.SaveCCM(true);
        var result = await appFileService.SaveFile(System.Text.Encoding.UTF8.GetBytes(ccm), newFileName, "CCM File", new List<string> { ".ccm" });
        // The property pattern matches only a non-null FilePath. For example, "/docs/Card.ccm"
        // yields ("Card.ccm", "/docs"), while a null result or a null path yields (null, null),
        // which the caller treats as cancelled.
        return result?.FilePath is { } path ? (Path.GetFileName(path), Path.GetDirectoryName(path)) : (null, null);
    }
    /// <summary>
    /// The method that handles the file save as for UWP (Mac and Windows)
    /// </summary>
    /// <returns></returns>
    async Task<bool> FileSaveAsUWP()
    {
        // The local time of this save attempt, passed through as the modified time.
        var saveDate = DateTime.Now;

        (string? fileName, string? folderPath) result = await SaveCCMFileToSelectedLocation(CraftingProjectID, ProjectName, saveDate);

        // Either half missing is treated as a cancelled or failed pick: IsSaving is cleared and
        // nothing in the recent-files store is touched.
        if (result.fileName == null || result.folderPath == null)
        {
            IsSaving = false;
            return false;
        }

        // The autosave must be deleted while CraftingProjectID still holds the old ID, because the
        // next step replaces it and the old entry could no longer be addressed.
        _recentFiles.DeleteAutoSaveFile(CraftingProjectID);



        // A fresh GUID makes the saved-as document a separate recent-files entry from the one it
        // was opened as.
        CraftingProjectID = System.Guid.NewGuid().ToString();
        // FolderPath ends up holding the full file path, not just the folder. For example, "/docs"
        // and "Card (Windows).ccm" become "/docs/Card (Windows).ccm", and FileSaveUWP later passes
        // this value back to the file service.
        FolderPath = result.folderPath + "/" + result.fileName;
        // Strips only the extension, so a Windows suffix stays in the project name: "Card
        // (Windows).ccm" becomes "Card (Windows)".
        ProjectName = Path.GetFileNameWithoutExtension(result.fileName);




        // Only needed for sync; not stored.
        FileUploadId = string.Empty;

        // The document is stored under the new ID first, and only then moved into the recent-files
        // folder under that same ID.
        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        // The upload ID is read back only when the on-demand sync reports success; otherwise
        // FileUploadId stays empty.
        if (await _vaultSynchronizeService.SynchronizeOnDemandAsync())
        {
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);
        }

        
        HasDocumentBeenSaved = true;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Encrypts protected elements with EncryptionHelper before serialising, then asks the file
    /// service to save under ProjectName. Only Success continues to UpdateFile, which gives the
    /// document a new ID; any other status returns false.
    /// </summary>
    async Task<bool> RenameFile()
    {
        CraftingDocument.EncryptProtectedElements(EncryptionHelper);
        CraftingDocument.SaveCCM(false);
        
        // A document that is not yet a saved file passes an empty previous name; a saved one
        // passes PreviousName, which OnFileRename sets before prompting.
        if (!IsSavedFile)
        {
            var appFileService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>();
            var result = await appFileService.SaveFile(FolderPath, ProjectName, "");

            if (result != Services.FileSaveStatus.Success)
            {
                return false;
            }
        }
        else
        {
            var appFileService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>();
            var result = await appFileService.SaveFile(FolderPath, ProjectName, PreviousName);
            if (result != Services.FileSaveStatus.Success)
            {
                return false;
            }
        }
        await UpdateFile();
        return true;
    }
    public bool CheckUpdated()
    {
        // If RecentFilesService has an autosave file, that means we started to edit the file, and we didn't save (since saving changes the name of the file)
        if (_recentFiles.HasAutoSaveFile(CraftingProjectID))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Re-stores the current document under a new ID and syncs it, then deletes the entry that the
    /// old ID had uploaded. It always returns true and clears IsSaving, so callers that return
    /// right after it leave the saving state.
    /// </summary>
    private async Task<bool> UpdateFile()
    {

        // This must run before the ID is replaced, because the upload ID is looked up by the old
        // CraftingProjectID.
        FileID = _recentFiles.GetRecentFileUploadId(CraftingProjectID);    // To save some stuff for File Service.
        CraftingProjectID = System.Guid.NewGuid().ToString();   // Since new has been generated, the old FileUploadId value will mismatch in sync service.
        FileUploadId = string.Empty;        // Filled only after sync.
        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        if (await _vaultSynchronizeService.SynchronizeOnDemandAsync())
        {
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);
        }
        _recentFiles.DeleteFile(FileID); //when the same file is edited again - it removes the updated file. Not delcaring FileID null fixes the issue
        
        HasDocumentBeenSaved = true;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Prompts for a name, suggesting the current ProjectName or the localized "Untitled" text,
    /// then stores the document under a new ID in the recent-files store and tries a sync.
    /// </summary>
    async Task<bool> FileSaveAs()
    {
        string currentProject = string.Empty;

        // An empty answer asks again. A null answer is taken as cancel, clears IsSaving and
        // returns false, so the loop ends only on a non-empty name or null.
        while (string.IsNullOrEmpty(currentProject))
        {
            currentProject = await ProjectRenamePromptDialog(ProjectName ?? _i18n.GetString2(LanguageKeys.crafting_unnamed_project, "Untitled", null));

            if (currentProject == null)
            {
                IsSaving = false;
                return false;
            }
        }
        // Like the desktop path, the autosave entry is removed under the old ID before a new one
        // is assigned.
        _recentFiles.DeleteAutoSaveFile(CraftingProjectID);
        CraftingProjectID = System.Guid.NewGuid().ToString();
        ProjectName = currentProject;
        // Only needed for sync; not stored.
        FileUploadId = string.Empty;

        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        if (await _vaultSynchronizeService.SynchronizeOnDemandAsync())
        {
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);
        }

        
        HasDocumentBeenSaved = true;

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Method that handles the file save for UWP (Windows and Mac)
    /// </summary>
    /// <returns></returns>
    async Task<bool> FileSaveUWP()
    {
        var ccm = CraftingDocument.SaveCCM(false);
        // Only a Failed status is treated as an error here; any other status goes on to the
        // recent-files steps.
        if (await Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>().SaveFile(ccm, FolderPath, ProjectName, ".ccm") == Services.FileSaveStatus.Failed)
        {
            await SaveError();
            IsSaving = false;
            return false;
        }

        // With no saved file ID, UpdateFile runs first because it fills FileID from the old
        // project ID. The remote file with that ID is then deleted. UpdateFile already clears
        // IsSaving on this path.
        if (SavedFileID == null && HasDocumentBeenSaved)
        {
            await UpdateFile();
            await _vault2API.DeleteFile(FileID);
            return true;
        }

        string idOfFileToSave = CraftingProjectID;

        // Might have an autosave file in `RecentFilesService` on first save (untitled project), in which case should not resave that unsaved file.
        if (!_recentFiles.HasAutoSaveFile(idOfFileToSave))
        {
            StoreLocalCCMFile();
        }
        _recentFiles.MoveToRecentFilesFolder(idOfFileToSave);
        HasDocumentBeenSaved = true;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Sets IsSaving before dispatching. Every return path of both save-as methods clears it again,
    /// and exceptions are left to ExecuteIfNotBusy.
    /// </summary>
    private async Task<bool> OnFileSaveAs()
    {
        IsSaving = true;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst) || Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            return await FileSaveAsUWP();
        }
        else
        {
            return await FileSaveAs();
        }
    }

    /// <summary>
    /// Chooses between save-as and a plain save. On desktop a plain save also needs a FolderPath,
    /// since FileSaveUWP writes to it. Each return path clears IsSaving, either directly or through
    /// UpdateFile.
    /// </summary>
    private async Task<bool> OnFileSave()
    {
        IsSaving = true;

        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst) || Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            if (!HasDocumentBeenSaved || string.IsNullOrEmpty(ProjectName) || string.IsNullOrEmpty(FolderPath))
            {
                return await FileSaveAsUWP();
            }
            else
            {
                return await FileSaveUWP();
            }
        }
        else
        {
            // Mobile has no folder path, so only a missing name or an unsaved document forces the
            // save-as prompt.
            if (!HasDocumentBeenSaved || string.IsNullOrEmpty(ProjectName))
            {
                return await FileSaveAs();
            }
            if (SavedFileID == null && HasDocumentBeenSaved)
            {
                await UpdateFile();
                await _vault2API.DeleteFile(FileID);
                return true;
            }

            string idOfFileToSave = CraftingProjectID;

            // Might have an autosave file in `RecentFilesService` on first save (untitled project), in which case should not resave that unsaved file.
            if (!_recentFiles.HasAutoSaveFile(idOfFileToSave))
            {
                StoreLocalCCMFile();
            }
            _recentFiles.MoveToRecentFilesFolder(idOfFileToSave);
            // The sync result is not checked here, so FileUploadId is left as it was.
            await _vaultSynchronizeService.SynchronizeOnDemandAsync();

            HasDocumentBeenSaved = true;
            IsSaving = false;
            return true;
        }
    }

    /// <summary>
    /// Handles renaming the file
    /// </summary>
    /// <returns></returns>
    private async Task OnFileRename()
    {
        // PreviousName is set before the prompt, so it is overwritten with the current name even
        // when the prompt is cancelled.
        PreviousName = ProjectName;
        string currentProject = string.Empty;

        while (string.IsNullOrEmpty(currentProject))
        {
            currentProject = await ProjectRenamePromptDialog(ProjectName ?? _i18n.GetString2(LanguageKeys.crafting_unnamed_project, "Untitled", null));
            if (currentProject == null)
            {
                return;
            }
        }
        // Only the name changes here; CraftingProjectID keeps its value, unlike in the save-as
        // paths.
        ProjectName = currentProject;

        StoreLocalCCMFile();
        HasDocumentBeenSaved = true;
    }

    /// <summary>
    /// Runs the action only if no other action is running; exceptions are caught, a save in progress
    /// is ended and reported, and _isBusy is always reset in finally, so a failing action never
    /// blocks later calls.
    /// </summary>
    protected async Task ExecuteIfNotBusy(Func<Task> actionToExecute)
    {
        // A call made while another action is running is dropped, not queued, and returns at once.
        if (_isBusy)
            return;

        _isBusy = true;

        try
        {
            await actionToExecute();
        }
        catch (Exception)
        {
            // An exception thrown outside a save is caught with no message shown to the user.
            if (IsSaving)
            {
                IsSaving = false;
                await SaveError();
            }
        }
        finally
        {
            _isBusy = false;
        }
    }
    #endregion

    #region Top menu clipboard actions.
    /// <summary>
    /// Runs Copy on a clone of the document rather than on CraftingDocument itself, then writes the
    /// clone's serialised text to the clip data file kept by the recent-files service. It returns
    /// false, writing nothing, when Copy fails.
    /// </summary>
    private async Task<bool> CopySelected()
    {
        var clone = CraftingDocument.Clone();

        if (!clone.Copy(EncryptionHelper))
        {
            return false;
        }

        string norm = clone.SaveCCM(false);

        await _recentFiles.SaveTextToClipDataFile(norm);

        return true;
    }

    /// <summary>
    /// The selection is deleted only after the copy succeeded, so a failed copy leaves the document
    /// unchanged.
    /// </summary>
    public async void OnCutSelected()
    {
        if (!await CopySelected())
        {
            return;
        }

        OnDeleteSelected();
    }

    public async void OnCopySelected()
    {
        // The counters are bumped whether or not the copy succeeded.
        await CopySelected();
        SvgElementCounter++;
        SelectedSvgElementCounter++;
    }

    /// <summary>
    /// Despite its name, the parameter carries display text, not a key. Null falls back to the
    /// localized "Try again" text under a "Save CCM Error" title.
    /// </summary>
    private async Task SaveError(string? messageKey = null)
    {
        if (messageKey is null)
        {
            messageKey = _i18n.GetString2(LanguageKeys.common_label_try_again, "Try again", null);

        }

        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_save_ccm_error, "Save CCM Error", null), messageKey, _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", null));
    }
    /// <summary>
    /// Same pattern as SaveError, but with the open-error title and a "not in the ccm file format"
    /// default.
    /// </summary>
    private async Task DisplayError(string? messageKey = null)
    {
        if (messageKey is null)
        {
            messageKey = _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm, "File is not in the ccm file format", null);

        }

        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_open_ccm_error, "Open CCM Error", null), messageKey, _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", null));
    }
    /// <summary>
    /// Pastes the clip data file into the document. It registers an undo step on success or a
    /// decrypt warning, and calls pre.Item1 on open errors.
    /// </summary>
    public async void OnPasteSelected()
    {
        // Both hooks are taken before the clip file is read. An empty clip returns without calling
        // either of them.
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        string normalized = _recentFiles.GetTextFromClipDataFile();
        if (string.IsNullOrEmpty(normalized))
        {
            return;
        }

        var result = CraftingDocument.Paste(normalized, EncryptionHelper);

        if (result == PasteResult.successGroup)
        {
            // A paste reported as a group is followed by Ungroup on the document.
            CraftingDocument.Ungroup();
        }
        else if (result == PasteResult.successOneElement)
        {
            // Pass
        }
        else
        {
            switch (result)
            {
                // This case only shows a warning and breaks out of the switch, so it still reaches
                // undo and the filmstrip update below. Any result not listed here does the same.
                case PasteResult.error_decrypting:
                    ShowEncryptionWarning();
                    break;
                case PasteResult.error_opening:
                    // Open failures call pre.Item1 and show an error, then return before undo and
                    // the counter bumps.
                    pre.Item1();
                    await DisplayError();
                    return;
                case PasteResult.error_no_elements:
                    pre.Item1();
                    await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data", null));
                    return;
            }
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// Duplicate uses the common sequence: pre.Item1 and return when the document reports false,
    /// otherwise undo, the counter bumps and the filmstrip save.
    /// </summary>
    public void OnDuplicateSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Duplicate())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// Also called by OnCutSelected after a successful copy, so cut and delete share one undo and
    /// refresh path.
    /// </summary>
    public void OnDeleteSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Delete())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }
    #endregion

    #region Top menu group actions.  

    /// <summary>
    /// Group(false) makes a plain group; OnAttachSelected calls the same method with true.
    /// </summary>
    public void OnGroupSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Group(false))
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// Ungroup returning false leaves the counters and filmstrip untouched.
    /// </summary>
    public void OnUngroupSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Ungroup())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// Attaches by calling Group(true), then gives every selected path one material colour.
    /// </summary>
    public void OnAttachSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Group(true))
        {
            pre.Item1();
            return;
        }

        undo();

        var usedColor = CraftingDocument.GetSelectedPathPrintMaterialColor();

        // The print material colour is used unless its state is unknown, in which case the plain
        // material colour is tried. If neither gives a colour, white (255, 255, 255) is applied.
        if (usedColor.Item1 == PathPropertyState.unknown)
        {
            usedColor = CraftingDocument.GetSelectedPathMaterialColor();
        }
        CraftingDocument.SetSelectedPathsMaterialColor(usedColor.Item2 ?? new CraftingDocumentRGB() { r = 255, g = 255, b = 255 });

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }



    /// <summary>
    /// Detach follows the common sequence; a false result calls pre.Item1 and skips the refresh.
    /// </summary>
    public void OnDetachSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Detach())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    #endregion

    #region Show hide actions for top menu.  
    /// <summary>
    /// Hide affects the selection; a false result from the document means nothing is recorded or
    /// refreshed.
    /// </summary>
    public void OnHideSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.Hide())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// ShowAll works on the whole document, not just the selection. It records an undo step only
    /// when the document reports a change.
    /// </summary>
    public void OnShowAll()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.ShowAll())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// Lock applies to the selection and follows the same success and failure handling as Hide.
    /// </summary>
    public void OnLockSelected()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.Lock())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// UnlockAll mirrors ShowAll: it works on the whole document and refreshes only on success.
    /// </summary>
    public void OnUnlockAll()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var pre = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.UnlockAll())
        {
            pre.Item1();
            return;
        }

        undo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }
    #endregion
}
