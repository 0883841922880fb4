/*
 * Backs the crafting canvas page. The constructor stores the injected services, builds every
 * toolbar item source, creates a fresh crafting document and starts a firmware check without
 * waiting for it. The transform-panel handlers rescale the current selection from percentage
 * fields. The menu methods build enabled-state dictionaries from the live document and selection
 * on each call. Undo/redo button state follows the document's UndoRedoManager through a
 * PropertyChanged subscription that the CraftingDocument setter moves from the old document to the
 * new one. That setter writes to TopLeftBarItemSource, so the toolbar sources must be built before
 * a document is assigned.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.Views;
using EmbroideryApp.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Mopups.Interfaces;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using SkiaSharp;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{

    #region Transform Panel Shortcuts
    private FilmStripCraftingIcon _emptyFilmStripItem = new FilmStripCraftingIcon();
    /// <summary>
    /// The percentage is measured against the width recorded in
    /// _selectionSizeAtSelectionRectangleSet, not the current width. For a recorded width of 200
    /// dmm, 150 % gives 300 dmm. With proportions locked, the height keeps the current aspect
    /// ratio: a 200 x 100 selection widened to 300 gets a height of 150. IndividualSwitchToggled
    /// still runs when the new sizes are rejected, but not when there is no selection rectangle.
    /// </summary>
    private void OnSelectionWidthPercentageChanged()
    {
        ISelectionRectangle? sr = _canvasPage.SelectionRectangle;
        if (sr == null)
        {
            return;
        }
        // SelectionWidthPercentage is a plain double, so this value is never null, which is why
        // the Value access below is unguarded.
        double? newWidthDmm = SelectionWidthPercentage * _selectionSizeAtSelectionRectangleSet.Item1 / 100.0;
        double? newHeightDmm = null;
        if (TransformLockProportions)
        {
            float widthDmm = sr.WidthInDmm();
            float heightDmm = sr.HeightInDmm();
            // A current width of zero makes this division infinite or NaN, and that result goes to
            // the IsGoodNumber check below.
            newHeightDmm = newWidthDmm * heightDmm / widthDmm;
        }

        if (IsGoodNumber(newWidthDmm!.Value))
        {
            // A null height means proportions are unlocked, so only the width is changed.
            if (newHeightDmm == null || IsGoodNumber(newHeightDmm!.Value))
            {
                ApplySelectionPercentageChange(newWidthDmm, newHeightDmm);
                // The other percentage field is recomputed from the resized selection so that both
                // fields describe the same shape.
                double resultingPercentage = CalculateUpdatedWidthHeightPercentages().Item2;
                SelectionHeightPercentage = resultingPercentage;
            }
        }

        IndividualSwitchToggled();
    }

    /// <summary>
    /// Mirrors the width handler. The height percentage is taken against the recorded height in
    /// Item2, a locked width follows the current aspect ratio, and the width field is then
    /// refreshed from Item1 of the recomputed percentages.
    /// </summary>
    private void OnSelectionHeightPercentageChanged()
    {
        ISelectionRectangle? sr = _canvasPage.SelectionRectangle;
        if (sr == null)
        {
            return;
        }
        double? newWidthDmm = null;
        double? newHeightDmm = SelectionHeightPercentage * _selectionSizeAtSelectionRectangleSet.Item2 / 100.0;
        if (TransformLockProportions)
        {
            float widthDmm = sr.WidthInDmm();
            float heightDmm = sr.HeightInDmm();
            newWidthDmm = newHeightDmm * widthDmm / heightDmm;
        }

        if ( IsGoodNumber(newHeightDmm!.Value))
        {
            if (newWidthDmm == null || IsGoodNumber(newWidthDmm!.Value))
            {
                ApplySelectionPercentageChange(newWidthDmm, newHeightDmm);
                double resultingPercentage = CalculateUpdatedWidthHeightPercentages().Item1;
                SelectionWidthPercentage = resultingPercentage;
            }
        }

        IndividualSwitchToggled();
    }

    /// <summary>
    /// Copies TransformLockObjects into IsDisableResize on every selected element or group. When an
    /// element's parent is a group type, every element that the parent enumerates gets the same
    /// flag, so one locked member locks its whole group. Bumping SelectedSvgElementCounter raises a
    /// change notification for anything bound to it, and the filmstrip is then repopulated.
    /// </summary>
    public void OnTransformLockObjectSwitchToggled()
    {
        var selectedObjectsAndGroups = CraftingDocument.SelectedObjectsAndGroups;
        foreach (var element in selectedObjectsAndGroups)
        {
            if (TransformLockObjects)
            {
                element.IsDisableResize = true;
            }
            else
            {
                element.IsDisableResize = false;
            }

            if (element.IsParentGroupType())
            {
                element.Parent.Enumerate().ToList().ForEach(i =>
                {
                    i.IsDisableResize = TransformLockObjects;
                });
            }
        }
        SelectedSvgElementCounter++;
        PopulateFilmstripOnly(false);
    }
    #endregion

    private string _imageTabIcon = FontIcons.Tab_cut;
    private HelpView.ID _imageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_print_title;
    private HelpView.ID _imageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_print;
    private bool _isImageNameAvailable = true;
    private bool _IsImageSVGType = true;
    private bool _IsImageBitmapType = true;
    private bool _isAddBorderToImageAvailable = true;
    private bool _isAddBorderToImageAvailableEnabled = true;
    #region Undo/Redo

    /// <summary>
    /// Both flags are read live from the current document's manager on every access, so they are
    /// only as fresh as the last notification.
    /// </summary>
    public bool UndoIsAvailable => CraftingDocument.UndoRedoManager.UndoAvailable;
    public bool RedoIsAvailable => CraftingDocument.UndoRedoManager.RedoAvailable;

    /// <summary>
    /// Any property change on the manager, whatever its name, refreshes both buttons.
    /// </summary>
    void OnUndoRedoManagerPropertyChanged(object? sender, PropertyChangedEventArgs e) => BumpUndoRedoManagerAvailability();

    private void BumpUndoRedoManagerAvailability()
    {
        // Items whose ItemClassID is null drop out through the "?? false" fallback. Because only
        // undo and redo IDs pass this filter, the else branch below handles the redo button only.
        var ub = TopLeftBarItemSource.Where(x => (x.ItemClassID?.Equals(TopLeftBarCID_UndoButton) ?? false) || (x.ItemClassID?.Equals(TopLeftBarCID_RedoButton) ?? false));
        foreach (var b in ub)
        {
            if (b.ItemClassID?.Equals(TopLeftBarCID_UndoButton) ?? false)
            {
                b.IsEnabled = UndoIsAvailable;
            }
            else
            {
                b.IsEnabled = RedoIsAvailable;
            }
        }
    }
    #endregion

    #region Wire-up of SubMenu items to SubMenuManager
    /// <summary>
    /// A new dictionary is built on each call, so it is a snapshot of the state at call time. Paste
    /// depends on the recent-files service rather than on the selection, and it dereferences
    /// _recentFiles, which the constructor assigns after the document is created.
    /// </summary>
    internal Dictionary<AppMenuItem, bool> EditMenuEnabledActions() => new()
            {
                { AppMenuItem.Undo, UndoIsAvailable },
                { AppMenuItem.Redo, RedoIsAvailable },
                { AppMenuItem.Cut, HasSelection },
                { AppMenuItem.Copy, HasSelection },
                { AppMenuItem.Paste, _recentFiles.CanPaste() },
                { AppMenuItem.Duplicate, HasSelection },
                { AppMenuItem.Delete, HasSelection }
            };
    internal Dictionary<AppMenuItem, bool> ObjectMenuEnabledActions()
    {
        // The selection, weld and align checks are each evaluated once here and shared by every
        // entry that uses them.
        bool hasSelection = HasSelection;
        bool welded = CraftingDocument.CanWeldSelectedPaths();
        bool alignable = CraftingDocument.CanAlign();

        return new()
            {
                { AppMenuItem.Group, CanGroup },
                { AppMenuItem.Ungroup, CanUngroup },
                { AppMenuItem.Attach, CanAttach },
                { AppMenuItem.Detach, CanDetach },
                { AppMenuItem.Hide, hasSelection },
                { AppMenuItem.Lock, hasSelection },

                { AppMenuItem.HorizontalAlignLeft, alignable },
                { AppMenuItem.HorizontalAlignCenter, alignable },
                { AppMenuItem.HorizontalAlignRight, alignable },
                { AppMenuItem.HorizontallyDistribute, alignable },

                { AppMenuItem.VerticalAlignTop, alignable },
                { AppMenuItem.VerticalAlignCenter, alignable },
                { AppMenuItem.VerticalAlignBottom, alignable },
                { AppMenuItem.VerticallyDistribute, alignable },

                { AppMenuItem.MoveToFront, hasSelection },
                { AppMenuItem.MoveForward, hasSelection },
                { AppMenuItem.MoveBackward, hasSelection },
                { AppMenuItem.MoveToBack, hasSelection },

                { AppMenuItem.Weld, welded },
                { AppMenuItem.MakeHoles, IsMakeHolesAvailable },
                { AppMenuItem.BreakOutHoles, IsBreakOutHolesAvailable },
                { AppMenuItem.AddBorder, hasSelection },
            };
    }
    /// <summary>
    /// Setup Connection is offered only while no machine is listed; the machine actions need at
    /// least one. Start also needs StartButtonEnabled.
    /// </summary>
    internal Dictionary<AppMenuItem, bool> OutputMenuEnabledActions() => new()
            {
                { AppMenuItem.SetupConnection, CraftingMachinesListIsEmpty },
                { AppMenuItem.MachineInformation, !CraftingMachinesListIsEmpty },
                { AppMenuItem.UpdateFirmware, !CraftingMachinesListIsEmpty },
                { AppMenuItem.Start,  StartButtonEnabled && !CraftingMachinesListIsEmpty },
            };

    internal Dictionary<AppMenuItem, bool> FileMenuEnabledActions()
    {
        // Save and Save As are disabled for a document with no elements.
        bool hasItems = CraftingDocument.Elements.Any();

        return new()
            {
                { AppMenuItem.Save, hasItems },
                { AppMenuItem.SaveAs, hasItems },
            };
    }
    #endregion

    /// <summary>
    /// Static, so the value is shared by every instance of this view model.
    /// </summary>
    public static bool IsAnyTopToolbarItemSelected { get; private set; }
    private bool _firmwareUpdateflag;
    public bool FirmwareUpdateflag
    {
        get => _firmwareUpdateflag;
        set => SetProperty(ref _firmwareUpdateflag, value);
    }

    private bool _showApplyButton;
    public bool ShowApplyButton
    {
        get => _showApplyButton;
        set => SetProperty(ref _showApplyButton, value);
    }
    private bool _showMultiplyError;
    public bool ShowMultiplyError
    {
        get => _showMultiplyError;
        set => SetProperty(ref _showMultiplyError, value);
    }

    public List<CoachMarkItem> CoachMarkItems { get; set; } = [];
    /// <summary>
    /// The getter builds a new command on every read. The command's action completes at once
    /// without doing anything.
    /// </summary>
    public ICommand CoachMarkDismissed => new AsyncRelayCommand(CoachMarkDismiss);

    public event EventHandler<EventArgs> TriggerCoachMarksEvent;
    private bool _isUpgradeNeeded;
    public bool IsUpgradeNeeded
    {
        get => _isUpgradeNeeded;
        set => SetProperty(ref _isUpgradeNeeded, value);
    }
    private string _MultiplyError;
    public string MultiplyErrorString
    {
        get => _MultiplyError;
        set => SetProperty(ref _MultiplyError, value);
    }

    private Task CoachMarkDismiss()
    {
        return Task.CompletedTask;
    }
    private bool _isCtrlBtnPressed;
    public bool IsCtrlBtnPressed
    {
        get => _isCtrlBtnPressed;
        set
        {
            // The branches run only when the value actually changes. Pressing Ctrl turns multiple
            // selection on. Releasing it turns multiple selection off unless the user switched it
            // on manually.
            if (SetProperty(ref _isCtrlBtnPressed, value))
            {
                if (_isCtrlBtnPressed && !IsMultipleSelection)
                {
                    IsMultipleSelection = true;
                }
                else if (!_isCtrlBtnPressed && !IsManuallyToggledMultipleSelection)
                {
                    IsMultipleSelection = false;
                }
            }
        }
    }

    public SKRect? RectForZoomToRect()
    {
        // Normalises the two drag points so the drag direction does not matter. For example,
        // (50,10) and (20,40) give left 20, top 10, right 50 and bottom 40. Anything other than a
        // pair of points yields null.
        return zoomToRectanglePoints switch
        {
            (SKPoint p1, SKPoint p2) => new SKRect(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y)),
            _ => null,
        };
    }


    #region Enable/Disable Toolgroup items
    /// <summary>
    /// Each of these flags asks the document on every read, and nothing is cached here.
    /// </summary>
    public bool IsWeldEnabled
    {
        get
        {
            return CraftingDocument.CanWeldSelectedPaths();
        }
    }
    public bool IsGroupEnabled
    {
        get
        {
            return CraftingDocument.CanGroup();
        }
    }
    public bool IsUngroupEnabled
    {
        get
        {
            return CraftingDocument.CanUngroup();
        }
    }
    public bool IsDetachEnabled
    {
        get
        {
            return CraftingDocument.CanDetach();
        }
    }
    public bool IsMakeHolesEnabled
    {
        get
        {
            // Make Holes maps to the document's combine check and Break Out Holes to its uncombine
            // check.
            return CraftingDocument.CanCombine();
        }
    }
    public bool IsBreakoutHolesEnabled
    {
        get
        {
            return CraftingDocument.CanUncombine();
        }
    }
    #endregion

    public bool IsAnyElements => CraftingDocument.Elements.Any();

    private CraftingDocumentNS.ICraftingDocument _craftingDocument = default!;
    public CraftingDocumentNS.ICraftingDocument CraftingDocument
    {
        get => _craftingDocument;
        set
        {
            // The handler is removed from the old document first so that a replaced document stops
            // refreshing this view model. If the same instance is assigned again, the remove
            // followed by the add still leaves exactly one subscription.
            if (_craftingDocument is not null)
            {
                _craftingDocument.UndoRedoManager.PropertyChanged -= OnUndoRedoManagerPropertyChanged;
            }
            SetProperty(ref _craftingDocument, value);
            if (_craftingDocument is not null)
            {
                _craftingDocument.UndoRedoManager.PropertyChanged += OnUndoRedoManagerPropertyChanged;
                // Syncs the undo/redo buttons with the new document straight away instead of
                // waiting for its first notification.
                BumpUndoRedoManagerAvailability();
            }
        }
    }
    public CraftingDocumentNS.CraftingPathType PathType { get; set; } = CraftingDocumentNS.CraftingPathType.CutBig;

    #region SVG Counter
    private int _svgElementCounter;
    public int SvgElementCounter
    {
        get => _svgElementCounter;
        // The setter is private, so the counter only changes from inside this class, as the
        // lock-switch handler does when it increments the selected counter.
        private set => SetProperty(ref _svgElementCounter, value);
    }
    private int _selectedSvgElementCounter;
    public int SelectedSvgElementCounter
    {
        get => _selectedSvgElementCounter;
        private set => SetProperty(ref _selectedSvgElementCounter, value);
    }
    #endregion

    #region Path attributes section
    private Color _strokeColor = Colors.Black;
    private float _strokeWidthInMm = 1f;
    private float _strokeCutLengthInMm = 3f;
    private float _strokeGapLengthInMm = 3f;
    private Color _fillColor = Colors.White;
    private float _pathGuideOpacity = 0.5f;
    private Color _materialColor = Colors.White;
    private bool _isAddBorderPathElementEnabled = true;
    private HelpView.ID _pathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title;
    private string _editPanelHeader = "Shape";
    private string _pathTabIcon = FontIcons.Tab_cut;
    #endregion

    #region private member variables
    private int _Head = 1;

    private float _imageGuideOpacity = 0.5f;
    private int _letteringSizePoints = 60;
    private double _letteringHeightScalePercentage = 100.0;
    private double _selectionWidthPercentage = 100.0;
    private double _selectionHeightPercentage = 100.0;
    private bool _transformLockProportions = true;
    private SKMatrix _drawMatrix = SKMatrix.Identity;
    private float _svgCanvasHeight = 300;
    private float _svgCanvasWidth = 300;

    private double _selectionHeightString = -10.0;

    private double _selectionWidthString = -10.0;

    #endregion

    private bool undoEnabled = true;

    #region constructor
    /// <summary>
    /// Any exception during construction is passed on to the caller, so a partly initialised view
    /// model is never handed out.
    /// </summary>
    public CraftingMachineCanvasPageViewModel(II18n i18n, IPageDialogService dialog, INavigationService navigation, ICraftingLastUsedColors lastUsedColors, IPreferences preferences, ICraftingFontProvider fontProvider, IZeroconf zeroconf, ICraftingMachinesService craftingMachinesService, ICraftingMaterialsService craftingmaterialsService, ICraftingSamplesOrShapesService craftingSamplesService, ILibSodium libSodium, IMsnCryptKeys msnCryptKeys, IQuasaBexMessageReceiver msnMsgRecvr, IRecentFilesService recentFiles, IVaultSynchronizeService vaultSynchronizeService, IApi api, IVault2API vaultAPI, ICraftingFontProvider craftingFontProvider, IAnalytics analytics, IAppColorsWrapperService appColorsWrapperService, IPopupNavigation popupNavigation, ICraftingWalkThroughService craftingWalkThroughService) : base(analytics)
    {
        try
        {
            _fontProvider = fontProvider;
            _i18n = i18n;
            _pageDialogService = dialog;
            _preferences = preferences;
            _navigation = navigation;
            this.params1 = _navigation.GetParameters();
            _lastUsedColors = lastUsedColors;
            _zeroconf = zeroconf;
            _craftingMachinesService = craftingMachinesService;
            _craftingMaterialsService = craftingmaterialsService;
            _craftingSamplesService = craftingSamplesService;
            _libSodium = libSodium;
            _msnCryptKeys = msnCryptKeys;
            _msnMsgRecvr = msnMsgRecvr;
            _api = api;
            _vault2API = vaultAPI;
            _craftingFontProvider = craftingFontProvider;
            _appColorsWrapperService = appColorsWrapperService;
            _popupNavigation = popupNavigation;
            _craftingWalkThroughService = craftingWalkThroughService;

            // Must run before CraftingDocument is assigned below, because the document setter
            // enumerates TopLeftBarItemSource to enable the undo/redo buttons.
            InitializeToolbar();
            SetupQuasaBexMessageHandler();
            // The task is discarded, so construction does not wait for it. An exception raised
            // after its first await is not seen by the surrounding catch.
            _ = CheckForFirmwareUpdatesAsync();
            SubscribeForDeviceListUpdate();
            EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
            SetupCraftingMachinesListening();
            SelectedLetteringProperties = MakeDefaultLetteringProperties();
            SetFilmStripSource();
            SetPresetCanvasSizes();
            SetMatItems();
            SetCraftingMachineItems();

            // Every new view model starts with its own empty document, and assigning it subscribes
            // to that document's undo/redo manager.
            CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
            CraftingDocument.SetCraftingLetteringHelper(new CraftingLetteringHelper(_fontProvider));
            SetCraftingPathItems();
            SetImagePathItems();
            SetLetteringPresets();

            // The zoom toolbar is shown only on Mac Catalyst and Windows.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                ZoomToolBarIsVisible = true;
            }

            // EditMenuEnabledActions reads _recentFiles, so menu state depends on this assignment
            // having happened.
            _recentFiles = recentFiles;
            _vaultSynchronizeService = vaultSynchronizeService;

            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                // The pattern match skips the reset when the MAUI service container has no
                // quit-confirmation service. When the service exists, a freshly opened canvas
                // starts with no unsaved changes flagged and no pending close-button check.
                if (Application.Current.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>() is { } quitService)
                {
                    quitService.HasUnsavedChanges = false;
                    quitService.CheckIfUserPressedCloseButton = false;
                }
            }

            SetDefaultGridSize();
            FillMatSelected = true;
        }
        catch (Exception) { throw; }
    }

    private void InitializeToolbar()
    {
        // Each toolbar collection is assigned once here. The top-left source is chosen per
        // platform by GetTopLeftBarItemSource.
        TopLeftBarItemSource = GetTopLeftBarItemSource();
        TopRightBarItemSource = MakeTopRightBarItemSource(false);
        ZoomToolbarItemSource = MakeZoomToolbarItemSource();
        SelectionToolgroupItemSource = SelectionToolbarItemSource();
        ClipboardToolgroupItemSource = ClipboardToolbarItemSource();
        ToolbarItemSource = ToolbarItemListSource();
        FinalToolgroupItemSource = FinalToolbarItemSource();
        MultiplyPanelItemSource = MakeMultiplyToolbarSource();
    }
    #endregion

    #region TopLeftBar
    private ICollection<ToolbarItems> GetTopLeftBarItemSource()
    {
        // Platforms other than Mac Catalyst and Windows get the non-desktop bar; those two get the
        // desktop one.
        if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) &&
            !DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            return TopLeftBarItemSourceNonUWP;
        }
        else
        {
            return TopLeftBarItemSourceUWP;
        }
    }
    #endregion

    private void SetMatItems()
    {
        // Sizes are in millimetres: 304.8 is 12 x 25.4 and 609.6 is 24 x 25.4. The default
        // selection is a separate instance from the landscape entry in the list, and its label
        // carries an extra "Mat" suffix.
        SelectedMatItem = new CraftingMatItem
            (
                CraftingMatItem.keyMat24InchBy12InchLandscape,
                304.8f,
                609.6f,
                FontIcons.Label_mat_24x12_ls,
                "Mat_24x12_Ls",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape", null) + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat", null)
            );
        CraftingMatItems = new CraftingMatItem[]
        {
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape", null)),
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait", null)),
                new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"", null)),
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"", null)),
                new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat", null))
        };
    }
    #region Firmware Updates
    /// <summary>
    /// Rebuilds the top-right bar and hides the update red dot before checking. A machine already
    /// connected over Bluetooth is used directly; otherwise the machine comes from
    /// VerifyCraftingProjectSendMachine(false). Whichever machine results is passed to CollectInfo.
    /// </summary>
    private async Task CheckForFirmwareUpdatesAsync()
    {
        TopRightBarItemSource = MakeTopRightBarItemSource(false);
        ShowRedDotUpdateButton = false;
        var item = SelectedCraftingMachine is { ConnectionType: ECrfConnector.Bluetooth }
            ? await Task.FromResult(SelectedCraftingMachine)
            : await VerifyCraftingProjectSendMachine(false);

        await CollectInfo(item);
    }

    #endregion

    #region Coachmarks
    public List<CoachMarkItem> GetCoachmarksDataSource()
    {
        // Each call replaces CoachMarkItems with the walk-through service's current list and
        // returns that same list.
        CoachMarkItems = _craftingWalkThroughService.GetCanvasPageCoachMarks();
        return CoachMarkItems;
    }
    #endregion

    /// <summary>
    /// Compares versions as decimal numbers, not as dotted segments. "V2.400" becomes 2.400, which
    /// is greater than 2.372, so the result is true. "2.1000" parses to 2.1 and returns false. A
    /// blank string, a lowercase "v" prefix or any text that fails to parse returns false. Parsing
    /// uses the invariant culture, so the dot is always the decimal separator.
    /// </summary>
    public bool IsVersionGreaterThan(string versionString, string compareVersionString = "2.372")
    {
        if (string.IsNullOrWhiteSpace(versionString))
            return false;

        if (versionString.StartsWith("V"))
            versionString = versionString.Substring(1);

        return decimal.TryParse(versionString, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal version) &&
               decimal.TryParse(compareVersionString, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal compVersion) &&
               version > compVersion;
    }
}
