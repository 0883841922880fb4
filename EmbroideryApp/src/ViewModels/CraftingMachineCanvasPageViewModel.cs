using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Storage;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Services;
using Mopups.Interfaces;
using quasaBex.SewingAssistant.Crafting.Document;
using SkiaSharp;
using Svg.Skia;
using Svg.Model;
using static EmbroideryApp.Services.CraftingHardwareManagerService;
using Microsoft.Maui;
using AppHelpLinks = EmbroideryApp.Constants.HelpWeb;
using Microsoft.Maui.Platform;
using Plugin.Maui.AppRating;
using Microsoft.Extensions.DependencyInjection;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel,
    IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region Constants

    private const string TopLeftBarCID_UndoButton = "UndoButton";
    private const string TopLeftBarCID_RedoButton = "RedoButton";
    private const int PathThicknessChangedDelayInMilliseconds = 500;

    int _filmstripUpdateCounter;
    int _isFilmstripSpinnerVisibleCounter;
    private ObservableCollection<FilmStripCraftingItem> _filmStrip;

    bool _isBreakApartVisible;
    bool _isRemoveBackgroundVisible;

    bool _hasMixedImageTypes = false;
    private ImagePathTypeItem _selectedImagePathItem;
    private string _selectedImagePathItemName;
    private string _craftingImageName;
    private bool _isImageGuideVisible;

    int _changeCraftingImageGuideOpacityCounter;

    public const string DefaultLetteringFontName = "Avenir";

    private CraftingDocumentNS.LetteringProperties SelectedLetteringProperties;

    bool _hasLetteringText;
    private string _letteringText;

    private bool _hasMixedFonts;
    private string _letteringFont;
    
    bool _hasMixedFontStyle;
    private CraftingFontStyle _selectedFontStyle;

    bool _hasMixedLetteringSize;

    bool _hasMixedLetteringGap;
    private int _letteringGap;
    
    bool _hasMixedLetteringLineHeight;
    private double _letteringLineHeight;

    int _changeLettersCounter;
    int _isInUpdateLettering;

    private bool _letteringReverse;

    bool _hasMixedLetteringAlignment;
    private ICollection<CraftingFontStyle> _letteringFontStyles;

    #endregion

    #region Crafting Group/Multiple Selection Variables

    private QuasaBexMessageHandler<CraftingMachineCanvasPageViewModel> _quasaBexMsgHandler;
    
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

    private bool _isGroupSelected;
    private string _groupName;
    private bool _hasGroupedElements;
    private bool _hasAttachedElements;
    private bool _canGroup;
    private bool _canAddBorder;
    private bool _canUngroup;
    private bool _canAttach;
    private bool _canDetach;

    private CraftingEditPanelTabType _multiOrGroupTab;
    private string _multiOrGroupEditHeading;

    private HelpView.ID _multipleOrGroupEditHelpID;

    private HelpView.ID _multipleSelectNameLabelHelpId;
    private HelpView.ID _multipleSelectNameEntryHelpId;
    private HelpView.ID _multipleSelectUngroupHelpId;
    private HelpView.ID _multipleSelectDetachHelpId;
    private HelpView.ID _multipleSelectAddBorderHelpId;
    private ICollection<CraftingEditPanelTabItem> _multiOrGroupTabItems;
    
    #endregion

    #region Path/Image Properties

    bool _hasMixedPathTypes = false;
    bool _hasMixedPenTypes = false;
    bool _hasMixedStrokeColors = false;
    bool _hasStrokeColor;
    bool _hasMixedStrokeWidths = false;
    bool _hasMixedStrokeCutLengths = false;
    bool _hasMixedStrokeGapLengths = false;
    bool _hasMixedFillColors = false;
    bool _hasStrokeSize;
    bool _hasFillColor;
    bool _hasMixedGuideColors = false;
    bool _hasMixedMaterialColors = false;
    bool _isNamePathElementVisible = false;
    bool _isWeldPathElementVisible = false;
    bool _isMakeHolesAvailable = false;
    bool _isBreakOutHolesAvailable = false;
    bool _isAddBorderPathElementVisible = false;

    private CraftingPathTypeItem _selectedCraftingPathItem;
    private CraftingPathColorItem _selectedCraftingPathColourItem;
    private CraftingPathPenTypeItem _selectedCraftingPathPenItem;

    int _changeCraftingPathCutLengthCounter;
    int _changeCraftingPathGapLengthCounter;
    int _changeCraftingPathGuideOpacityCounter;
    
    private Timer _delayPathThicknessChangedTimer;

    string _craftingPathName;

    #endregion

    #region Children

    /// <summary>
    /// Static, so one value is shared by every instance of this view model, unlike the per-instance
    /// _craftingDocument below it.
    /// </summary>
    public static CraftingDocumentNS.ICraftingDocument CraftingDocuments;
    private CraftingDocumentNS.ICraftingDocument _craftingDocument;

    #endregion

    #region CutPlot

    private bool _hasSelection;
    private bool _canUpdateTopmenu;

    private CraftingSelectionEnum _craftingSelectionState;

    private bool _startButtonEnabled;
    private int _storeLocalCCMFile;
    int _HeadToolType;
    #endregion

    private bool CanGroupFlag = false;
    private bool CanUnGroupFlag = false;
    private bool CanDetachFlag = false;
    private bool CanWeldFlag = false;
    private bool CanCombineFlag = false;
    private bool CanUncombineFlag = false;
    private bool CanAlignFlag = false;
    private bool IsAddBorderAvailableFlag = true;
    private bool isRenameEnabled = true;
    private CraftingMachinesItem _craftingProjectMachine;

    private bool HasElementsFlag = false;

    private CraftingTouchMode _craftingTouchMode;
    private const string CraftingUnitsKey = "unit_Crafting";

    #region Top right toolbar variables

    private double _selectionWidth;
    private double _selectionHeight;

    private bool _canTransformLockProportions;

    private bool _transformIndividually;
    private bool _transformIndividuallySwitch;

    private bool _lastUsedSwitchState;

    private bool _transformLockObjects;
    private bool _resettransformLockObjectsSwitch;
    private bool _firmwareUpdateflag;

    private double _transformRotation;
    int _transformRotationCounter;

    private bool _canResize;

    int _selectedWidthChangedCounter;
    int _selectedHeightChangedCounter;
    private (float, float) _selectionSizeAtSelectionRectangleSet;

    #endregion Top Right Tool Bar

    private bool _showRedDotUpdateButton;

    /// <summary>
    /// Null until a zoom rectangle has been set; otherwise it holds the rectangle's two corner
    /// points.
    /// </summary>
    public (SKPoint, SKPoint)? zoomToRectanglePoints = null;

    #region Multiply panel variables

    private bool _showApplyButton;
    private bool _showMultiplyError;
    private bool _isUpgradeNeeded;
    public string _MultiplyError;

    #endregion Multiply panel variables

    #region Constructors

    int _svgElementCounter = 0;
    int _selectedSvgElementCounter = 0;

    #endregion

    #region Toolbar and submenu methods

    private readonly II18n _i18n;
    private readonly IPageDialogService _pageDialogService;
    private readonly Microsoft.Maui.Storage.IPreferences _preferences;
    private readonly INavigationService _navigation;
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
    private readonly IVault2API _vault2API;
    private readonly IAppColorsWrapperService _appColorsWrapperService;
    private readonly IPopupNavigation _popupNavigation;
    private readonly ICraftingWalkThroughService _craftingWalkThroughService;

    private const float DefaultCanvasSizeMM = 300;
    private const string DefaultGridColor = "#7092BE";
    private const int DefaultHorizontalRepeats = 1;
    private const float DefaultHorizontalSize = 25.4F;
    private const int DefaultVerticalRepeats = 1;
    private const float DefaultVerticalSize = 25.4F;

    private ToolbarItems _selectedToolbarItem;
    private ToolbarItems _selectedTopRightItem;
    private ToolbarItems _selectedMultiplyPanelItem;

    private MaterialSizeItem CustomPresetCanvasSize;
    private MaterialSizeItem _selectedPresetCanvasSize;
    private CraftingMatItem _selectedMatItems;

    public bool _isCtrlBtnPressed = false;

    #endregion


    private bool BreakOutHolesFlagStoredValue;
    private bool AddBorderFlagStoredValue;

    private bool HasAttachedElementsFlagStoredValue;
    private bool HasGroupedElementsFlagStoredValue;

    public bool _IsGoBackPressed;
    public bool _IsPDF;
    public bool _IsRedirectedtoImageWizard;
    
    #region Properties

    #region Gestures

    private float _zoomByPercentage;

    public bool _rightToolbarItemVisible;

    private bool _zoomToolBarIsVisible = false;
    private CraftingDocumentNS.EPltMode _pltMode;

    #endregion

    private ICollection<SubMenuItem> _subMenuItemSource;
    /// <summary>
    /// Static, so the selected toolbar items are shared by all instances rather than kept per page.
    /// </summary>
    private static ToolbarItems _toolbarItems;

    #region Crafting File Save Variables

    private CancellationTokenSource _debounceCancellationTokenSource;

    #endregion

    private int _pauseAddUndoRedo = 0;
    int _changeCraftingDocumentSizeCounter = 0;
    bool _showFilmStrip = true;
    bool _isUpdating;
    bool _isPopupShown = false;

    bool _isInsertShapeClicked = false;
    bool _isMultipleSelection = false;
    bool _isManuallyToggledMultipleSelection = false;

    #endregion

    #region Multiply Panel Variables

    private HelpView.ID _multiplyPanelSelectedHeaderHelpID = HelpView.ID.Multiply_SlidePanel_SelectedHeader;

    public int TestHorizontalRepeats = 0;
    public int TestVerticalRepeats = 0;

    #endregion Multiply Panel Variables

    #region Save Variables

    bool _isGridElementOutside;

    #endregion

    #region Selection Properties

    float _selectedElementHeight;
    float _selectedElementWidth;

    #endregion

    internal CraftingMachineCanvasPage _canvasPage;

    private Dictionary<string, object> params1;
    private bool _isBusy;
    bool _isInHelpMode;
    private MultiplySelectionEnum _multiplySelectionState;
    private bool isForPrinting;

    bool _isSaving;

    public bool IsContextMenuDisplayed { get; set; }
    private bool HasDocumentBeenSaved { get; set; }
    string _multiplyTitle;
    public bool IsShortCutPanActivated { get; set; }
    public bool IsSavedFile { get; set; }
    public string SavedFileID { get; set; }
    public string PreviousName { get; set; }

    /// <summary>
    /// Desktop Save As. A null file name or folder means the location picker was cancelled;
    /// IsSaving is then cleared and false returned with no state changed. On success the document
    /// is stored under a new project ID and a new path.
    /// </summary>
    private async Task<bool> FileSaveAsUWP()
    {
        DateTime modifiedTime = DateTime.Now;
        (string fileName, string folder) = await SaveCCMFileToSelectedLocation(CraftingProjectID, modifiedDateTime: modifiedTime, fileName: ProjectName);

        if (fileName == null || folder == null)
        {
            IsSaving = false;
            return false;
        }

        // This must run before CraftingProjectID is replaced, because it deletes the auto-save
        // entry keyed by the old ID.
        _recentFiles.DeleteAutoSaveFile(CraftingProjectID);
        // A fresh GUID makes the saved copy a separate recent-files entry from the document that
        // was open.
        CraftingProjectID = Guid.NewGuid().ToString();

        // The stored path joins the chosen folder and file name with a forward slash.
        FolderPath = $"{folder}/{fileName}";
        // The extension is stripped for the display name; for example, "Card.ccm" becomes "Card".
        ProjectName = Path.GetFileNameWithoutExtension(fileName);
        // Cleared before storing so the new entry does not carry the old document's upload ID; it
        // is refilled only after a successful sync.
        FileUploadId = string.Empty;
        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        // If the sync fails, FileUploadId stays empty, but the save still counts as done and true
        // is returned.
        var isSyncSuccess = await _vaultSynchronizeService.SynchronizeOnDemandAsync();
        if (isSyncSuccess)
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);

        HasDocumentBeenSaved = true;

        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Encrypts protected elements and writes the document, then saves it through IAppFileService
    /// under ProjectName. A non-zero result returns false without changing the project ID; zero
    /// continues into UpdateFile, which re-registers the file under a new ID.
    /// </summary>
    private async Task<bool> RenameFile()
    {
        // re-encrypt
        CraftingDocument.EncryptProtectedElements(EncryptionHelper);

        CraftingDocumentNS.ICraftingDocumentExtensions.SaveCCM(CraftingDocument, false);

        // PreviousName is passed only when IsSavedFile is set; otherwise an empty string goes in
        // its place. The service is resolved from the running application's service provider each
        // time, and a null anywhere in that chain throws.
        var fileResult = IsSavedFile
            ? (await Microsoft.Maui.Controls.Application.Current!.Handler!.MauiContext!.Services!.GetService<IAppFileService>()!.SaveFile(FolderPath, ProjectName, PreviousName))
            : (await Microsoft.Maui.Controls.Application.Current!.Handler!.MauiContext!.Services!.GetService<IAppFileService>()!.SaveFile(FolderPath, ProjectName, string.Empty));

        if (fileResult != 0)
            return false;

        await UpdateFile();

        return true;
    }

    /// <summary>
    /// True only when an auto-save file exists for the current CraftingProjectID.
    /// </summary>
    public bool CheckUpdated()
    {
        if (_recentFiles.HasAutoSaveFile(CraftingProjectID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Re-registers the current document under a new project ID and removes the old recent-files
    /// entry. FileID must be read before CraftingProjectID changes, because it looks up the old
    /// ID's upload ID. Callers that then call _vault2API.DeleteFile rely on FileID still holding
    /// that old value.
    /// </summary>
    private async Task<bool> UpdateFile()
    {
        FileID = _recentFiles.GetRecentFileUploadId(CraftingProjectID);
        CraftingProjectID = Guid.NewGuid().ToString();
        FileUploadId = string.Empty;
        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        var isSyncSuccess = await _vaultSynchronizeService.SynchronizeOnDemandAsync();
        if (isSyncSuccess)
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);

        // Removes the old entry only after the new one has been stored and moved, so a
        // recent-files entry exists throughout.
        _recentFiles.DeleteFile(FileID);

        HasDocumentBeenSaved = true;

        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Mobile Save As: prompts for a name, then stores the document as a new recent file under a
    /// new ID. Unlike the desktop path, it sets no FolderPath and no WinUI unsaved-changes flag.
    /// </summary>
    private async Task<bool> FileSaveAs()
    {
        var promptLabelText = _i18n.GetString2(LanguageKeys.crafting_document_properties_file_name, "File Name", (CultureInfo)null);

        string result = string.Empty;
        // An empty answer shows the prompt again; for example, clearing the field and tapping Save
        // returns "" and loops. Only null, which comes from Cancel, leaves the loop early.
        while (string.IsNullOrEmpty(result))
        {
            result = await _pageDialogService.DisplayPromptAsync(_i18n.GetString2(LanguageKeys.ccm_rename, "Save CCM", (CultureInfo)null), promptLabelText,
                _i18n.GetString2(LanguageKeys.project_save, "Save", (CultureInfo)null), _i18n.GetString2(LanguageKeys.common_label_cancel, "Cancel", (CultureInfo)null), initialValue: ProjectName);

            if (result == null)
            {
                IsSaving = false;
                return false;
            }
        }

        // The auto-save is deleted under the old ID before a new one is assigned.
        _recentFiles.DeleteAutoSaveFile(CraftingProjectID);

        CraftingProjectID = Guid.NewGuid().ToString();
        ProjectName = result;
        FileUploadId = string.Empty;
        StoreLocalCCMFile();
        _recentFiles.MoveToRecentFilesFolder(CraftingProjectID);

        var isSyncSuccess = await _vaultSynchronizeService.SynchronizeOnDemandAsync();
        if (isSyncSuccess)
            FileUploadId = _recentFiles.GetRecentFileUploadId(CraftingProjectID);

        HasDocumentBeenSaved = true;

        IsSaving = false;
        return true;
    }

    /// <summary>
    /// Desktop save over an existing file. It writes the serialized document to FolderPath with the
    /// ".ccm" extension. If the write fails, an error is shown and false is returned with IsSaving
    /// cleared.
    /// </summary>
    private async Task<bool> FileSaveUWP()
    {
        var ccm = CraftingDocumentNS.ICraftingDocumentExtensions.SaveCCM(CraftingDocument, false);

        var fileResult = (await Microsoft.Maui.Controls.Application.Current!.Handler!.MauiContext!.Services!.GetService<IAppFileService>()!.SaveFile(ccm, FolderPath, ProjectName, ".ccm"));
        if (fileResult == FileSaveStatus.Failed)
        {
            await SaveError();
            IsSaving = false;
            return false;
        }

        // A document saved earlier in this session but with no SavedFileID is re-registered under
        // a new ID, and its old upload is deleted from the vault. UpdateFile clears IsSaving on
        // this path.
        if (SavedFileID == null && HasDocumentBeenSaved)
        {
            await UpdateFile();
            await _vault2API.DeleteFile(FileID);
            return true;
        }

        var Id = CraftingProjectID;

        // A local copy is stored only if no auto-save exists for this ID; otherwise the auto-save
        // file is moved into recent files as it stands.
        if (!_recentFiles.HasAutoSaveFile(Id))
        {
            StoreLocalCCMFile();
        }

        _recentFiles.MoveToRecentFilesFolder(Id);

        HasDocumentBeenSaved = true;

        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            SetHasUnsavedChangesForWindows();
        }

        IsSaving = false;

        return true;
    }
    
    /// <summary>
    /// Sets IsSaving before branching; each branch clears it on every return, and ExecuteIfNotBusy
    /// clears it if an exception is thrown.
    /// </summary>
    private async Task<bool> OnFileSaveAs()
    {
        IsSaving = true;
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            return await FileSaveAsUWP();
        }
        else
        {
            return await FileSaveAs();
        }

    }

    /// <summary>
    /// Falls back to Save As when the document has never been saved or has no name. On desktop it
    /// also does so when FolderPath is empty, because FileSaveUWP needs a target folder.
    /// </summary>
    private async Task<bool> OnFileSave()
    {
        IsSaving = true;

        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            if (!HasDocumentBeenSaved || string.IsNullOrEmpty(ProjectName) || string.IsNullOrEmpty(FolderPath))
            {
                return await FileSaveAsUWP();
            }

            return await FileSaveUWP();
        }
        else
        {
            if (!HasDocumentBeenSaved || string.IsNullOrEmpty(ProjectName))
            {
                return await FileSaveAs();
            }

            // Same re-registration as in FileSaveUWP: a saved document without SavedFileID gets a
            // new ID, and its previous upload is deleted.
            if (SavedFileID == null && HasDocumentBeenSaved)
            {
                await UpdateFile();
                await _vault2API.DeleteFile(FileID);
                return true;
            }

            var id = CraftingProjectID;

            if (!_recentFiles.HasAutoSaveFile(id))
            {
                StoreLocalCCMFile();
            }

            _recentFiles.MoveToRecentFilesFolder(id);

            // The sync result is ignored here, so FileUploadId is not refreshed on this path.
            await _vaultSynchronizeService.SynchronizeOnDemandAsync();

            HasDocumentBeenSaved = true;
            IsSaving = false;
            return true;
        }

    }

    /// <summary>
    /// Renames only in place: the name changes and the file is stored again under the same project
    /// ID. Cancelling returns before ProjectName is touched. PreviousName is set first, so it holds
    /// the old name even when the rename is cancelled.
    /// </summary>
    private async Task OnFileRename()
    {
        var modifiedTime = DateTime.Now;
        PreviousName = ProjectName;
        var promptLabelText = _i18n.GetString2(LanguageKeys.crafting_document_properties_file_name, "File Name", (CultureInfo)null);

        string result = string.Empty;
        while (string.IsNullOrEmpty(result))
        {
            result = await _pageDialogService.DisplayPromptAsync(_i18n.GetString2(LanguageKeys.crafting_canvas_rename_file, "Rename File", (CultureInfo)null), promptLabelText,
                _i18n.GetString2(LanguageKeys.project_rename, "Rename", (CultureInfo)null), _i18n.GetString2(LanguageKeys.common_label_cancel, "Cancel", (CultureInfo)null), initialValue: ProjectName);

            if (result == null)
            {
                return;
            }
        }

        ProjectName = result;
        StoreLocalCCMFile();
        HasDocumentBeenSaved = true;
    }

    /// <summary>
    /// A call made while another is running is dropped, not queued. Exceptions from the action are
    /// caught; a save in progress is ended and reported. The finally block clears _isBusy so a
    /// throw does not block later calls.
    /// </summary>
    protected async Task ExecuteIfNotBusy(Func<Task> actionToExecute)
    {
        if (_isBusy)
        {
            return;
        }

        _isBusy = true;

        try
        {
            await actionToExecute();
        }
        catch (Exception)
        {
            // An exception while no save is in progress produces no message at all.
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

    /// <summary>
    /// Copy is run on a clone of the document, and the clone's serialized form is written to a
    /// clip-data file held by the recent-files service rather than to the system clipboard. If Copy
    /// returns false, nothing is written and the earlier clip data stays.
    /// </summary>
    private async Task<bool> CopySelected()
    {

        var doc = CraftingDocument.Clone();

        if (!doc.Copy(EncryptionHelper))
            return false;

        string workingPath = CraftingDocumentNS.ICraftingDocumentExtensions.SaveCCM(doc, false);

        await _recentFiles.SaveTextToClipDataFile(workingPath);

        return true;
    }

    /// <summary>
    /// The delete runs only after the copy has succeeded, so a failed copy leaves the selection in
    /// place. Because the method is async void, exceptions are not returned to the caller.
    /// </summary>
    public async void OnCutSelected()
    {
        if (!await CopySelected())
            return;

        OnDeleteSelected();

    }

    public async void OnCopySelected()
    {
        // The result is ignored; both counters are bumped even if nothing was copied.
        await CopySelected();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;
    }


    /// <summary>
    /// Despite its name, messageKey receives display text; when it is omitted, the localized "Try
    /// again" string is used.
    /// </summary>
    private async Task SaveError(string messageKey = null)
    {  
        messageKey ??= _i18n.GetString2(LanguageKeys.common_label_try_again, "Try again", (CultureInfo)null); // A resource string that explain save error

        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_save_ccm_error, "Save CCM Error", (CultureInfo)null), messageKey,
            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", (CultureInfo)null));
    }

    /// <summary>
    /// Callers pass already-localized text; the default is the "not in ccm format" message.
    /// </summary>
    private async Task DisplayError(string messageKey = null)
    {
        messageKey ??= _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm, "File is not in the ccm file format", (CultureInfo)null); // "File is not in the ccm file format"

        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_open_ccm_error, "Open CCM Error", (CultureInfo)null), messageKey,
            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", (CultureInfo)null));
    }

    /// <summary>
    /// Pastes the clip data written by CopySelected. Empty clip data returns before any change, so
    /// no undo entry is recorded.
    /// </summary>
    public async void OnPasteSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var ccm = _recentFiles.GetTextFromClipDataFile();

        if (string.IsNullOrEmpty(ccm))
            return;

        var result = CraftingDocument.Paste(ccm, EncryptionHelper);

        // When nothing could be pasted, the document's Ungroup is called, and the flow still
        // records undo and refreshes.
        if (result == CraftingDocumentNS.PasteResult.nothingToPaste)
        {
            CraftingDocument.Ungroup();
        }

        if (result != CraftingDocumentNS.PasteResult.succeeded && result != CraftingDocumentNS.PasteResult.nothingToPaste)
        {
            switch (result)
            {
                // A password failure only shows a warning and breaks out of the switch, so undo is
                // still recorded and the view refreshed.
                case CraftingDocumentNS.PasteResult.passwordFailure:
                    this.ShowEncryptionWarning();
                    break;

                case CraftingDocumentNS.PasteResult.readFailed:
                    // Read and decompress failures call the pre-paste clone's first delegate and
                    // return before undo is recorded. Any other non-success result falls through
                    // the switch and continues like a success.
                    redoaction.Item1();
                    await DisplayError();
                    return;

                case CraftingDocumentNS.PasteResult.decompressFailed:
                    redoaction.Item1();
                    await DisplayError(_i18n.GetString2(LanguageKeys.crafting_file_is_bad_ccm, "Cannot load ccm file data", (System.Globalization.CultureInfo)null));
                    return;
            }
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);

        return;
    }

    /// <summary>
    /// Duplicates the selection using the shared sequence: a false result calls the pre-change
    /// clone's first delegate and returns without an undo entry or a refresh.
    /// </summary>
    public void OnDuplicateSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var copy = CraftingDocument.Duplicate();

        if (!copy)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    public void OnDeleteSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var delete = CraftingDocument.Delete();
        if (!delete)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    /// <summary>
    /// Group with attach set to false; OnAttachSelected uses the same call with attach set to true.
    /// </summary>
    public void OnGroupSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var group = CraftingDocument.Group(attach: false);

        if (!group)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    public void OnUngroupSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var ungroup = CraftingDocument.Ungroup();

        if (!ungroup)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    /// <summary>
    /// Attaches the selection as a group, then gives all selected paths one material color.
    /// </summary>
    public void OnAttachSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var group = CraftingDocument.Group(attach: true);

        if (!group)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        // The print material color is preferred. When no path reports one, the plain material
        // color is read instead. If that item is also null, white (255, 255, 255) is used.
        var getSelectedColor = CraftingDocument.GetSelectedPathPrintMaterialColor();

        if (getSelectedColor.state == CraftingDocumentNS.PathPropertyState.NoneSelected)
        {
            getSelectedColor = CraftingDocument.GetSelectedPathMaterialColor();
        }

        var color = getSelectedColor.item ?? new CraftingDocumentNS.CraftingDocumentRGB() { r = 255, g = 255, b = 255 };

        // This runs after addPreUndo, so the color change comes after the undo entry for the
        // attach has been recorded.
        CraftingDocument.SetSelectedPathsMaterialColor(color);

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    public void OnDetachSelected()
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var ungroup = CraftingDocument.Detach();

        if (!ungroup)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    /// <summary>
    /// Hides the selection using the shared sequence; a false result from Hide calls the clone's
    /// first delegate and leaves the view as it was.
    /// </summary>
    public void OnHideSelected()
    {
        var selectionBounds = CraftingDocument.SelectedObjectsAndGroups;

        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var hide = CraftingDocument.Hide();
        if (!hide)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    public void OnShowAll()
    {
        var selectionBounds = CraftingDocument.SelectedObjectsAndGroups;

        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var show = CraftingDocument.ShowAll();
        if (!show)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    /// <summary>
    /// Locks the selection; OnUnlockAll below follows the same sequence with UnlockAll.
    /// </summary>
    public void OnLockSelected()
    {
        var selectionBounds = CraftingDocument.SelectedObjectsAndGroups;

        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var locked = CraftingDocument.Lock();
        if (!locked)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    public void OnUnlockAll()
    {
        var selectionBounds = CraftingDocument.SelectedObjectsAndGroups;

        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        var unlock = CraftingDocument.UnlockAll();
        if (!unlock)
        {
            redoaction.Item1();
            return;
        }

        addPreUndo();

        SvgElementCounter = SvgElementCounter + 1;
        SelectedSvgElementCounter = SelectedSvgElementCounter + 1;

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    /// <summary>
    /// Moves each selected element by (x, y) in canvas coordinates. Unlike the other commands, it
    /// records the undo entry first, so an entry is added even when nothing moves.
    /// </summary>
    private void OnMove(float x, float y)
    {
        var addPreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var redoaction = CraftingDocument.CloneElementsBeforeMutation();

        addPreUndo();

        foreach (CraftingDocumentNS.ICraftingDocumentElement element in CraftingDocument.SelectedObjects)
        {
            // Checked for each element. While any top toolbar item is selected, no element moves,
            // but the grid and filmstrip updates below still run.
            if (!IsAnyTopToolbarItemSelected)
            {
                // For example, x = 2 and y = -1 give a translation that shifts each element 2
                // units right and 1 unit up, since y grows downward in SkiaSharp. Both counters
                // rise once per moved element, so three elements add 3 to each.
                this.TransformElement(element, SKMatrix.CreateTranslation(x, y));

                SelectedSvgElementCounter = SelectedSvgElementCounter + 1;
                SvgElementCounter = SvgElementCounter + 1;
            }
        }

        // Needs _canvasPage to be set; it recomputes which grid elements lie outside after the
        // move.
        _canvasPage.SetGridElementsOutsideProperties();

        Update_PopulateFilmstrip_SaveCCM(selectionChanged: false);
    }

    private SKPoint originalPosition;
    private bool moved;
}
