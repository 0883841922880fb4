/*
 * Implements selection resizing by percentage, undo and redo button state, menu enabled states and
 * setup for the canvas page view model. Percentage resizing scales from a size snapshot taken by
 * SetupSelectionPercentage. A width or height percentage becomes a new size, which is applied to
 * the selection through the canvas page after an undo snapshot, and the other percentage is then
 * recomputed from the same snapshot. The current document's undo manager keeps the undo and redo
 * toolbar buttons up to date through a handler attached in the CraftingDocument setter. The
 * constructor stores the injected services, builds the toolbars, lists and document, and sets the
 * grid size last.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using System;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using System.Collections.Generic;
using SkiaSharp;
using CraftingDocumentNS;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui;
using Cyvarix.Crafting.Views.Controls;
using Mopups.Interfaces;
using Cyvarix.Crafting.Utility;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using System.IO;
using System.Threading;
using Svg.Skia;
using System.Linq;
using Cyvarix.Crafting.Views;
using Newtonsoft.Json;
using CommunityToolkit.Maui.Alerts;
using Plugin.Maui.AppRating;
using System.Numerics;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Services;
using Microsoft.Extensions.DependencyInjection;
using static Cyvarix.Crafting.Services.IRecentFilesService;
using UglyToad.PdfPig;
using System.Threading.Tasks;
using static Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel :
    ViewModelBase,
    ISubMenuViewModel
  , IHelpViewModel
  , IToolbarViewModel
  , ITopLeftBarViewModel
  , ITopRightBarViewModel
  , IZoomToolBarViewModel
  , quasaBex.App.Shared.Services.INavigationParameterReceiver
  , INavigatedFrom
  , IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Returns the current selection size as a percentage of the snapshot, rounded to one decimal.
    /// For example, a snapshot width of 200 and a current width of 150 give 0.75, then Round(750) /
    /// 10 = 75.0.
    /// </summary>
    public (double width, double height) CalculateUpdatedWidthHeightPercentages()
    {
        var selectionRectDimensionsInMm = _selectionSizeAtSelectionRectangleSet;
        var origWid = selectionRectDimensionsInMm.Item1;
        var origHei = selectionRectDimensionsInMm.Item2;
        // A snapshot side within the tolerance of zero counts as an unchanged ratio of 1, so that
        // side reports 100 instead of dividing by almost nothing.
        var widthPer = Math.Abs(origWid) < toleranceForDimensionScaling ? 1d : SelectionWidthInMm / origWid;
        var heightPer = Math.Abs(origHei) < toleranceForDimensionScaling ? 1d : SelectionHeightInMm / origHei;
        // Multiplying by 1000, rounding and dividing by 10 turns a ratio into a percentage with
        // one decimal: 0.12345 becomes Round(123.45) = 123, then 12.3.
        var updatedWidth = Math.Round(widthPer * 1000) / 10;
        var updatedHeight = Math.Round(heightPer * 1000) / 10;
        return (updatedWidth, updatedHeight);
    }

    /// <summary>
    /// Records the selection rectangle's size as the 100% reference that both percentage handlers
    /// and CalculateUpdatedWidthHeightPercentages scale from. With no selection rectangle, the
    /// snapshot and the percentages stay as they are.
    /// </summary>
    public void SetupSelectionPercentage()
    {
        if (_canvasPage.SelectionRectangle is { } selRect)
        {
            _selectionSizeAtSelectionRectangleSet = (selRect.WidthInDmm(), selRect.HeightInDmm());

            SelectionWidthPercentage = 100;
            SelectionHeightPercentage = 100;
        }
    }

    /// <summary>
    /// Each read builds a new Command that ignores its parameter and runs the width handler.
    /// </summary>
    public ICommand SelectionWidthPercentageCmd
    {
        get => new Command(_ => OnSelectionWidthPercentageChanged());
    }

    public ICommand SelectionHeightPercentageCmd
    {
        get => new Command(_ => OnSelectionHeightPercentageChanged());
    }

    /// <summary>
    /// Rejects the NaN or infinity that a division by a zero width or height produces in the
    /// proportional-size formulas below.
    /// </summary>
    private static bool IsGoodNumber(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

    /// <summary>
    /// Resizes the selection to absolute sizes, where a null argument leaves that side alone.
    /// Nothing happens unless the selection rectangle also supports replacing its selected
    /// elements.
    /// </summary>
    void ApplySelectionPercentageChange(double? newWidth, double? newHeight)
    {
        if (_canvasPage.SelectionRectangle is ISelectionRectangle selRect &&
            selRect as IWithReplaceableSelectedSvgElements is { } selRectWithReplaceable)
        {
            var doc = CraftingDocument;
            // The undo state is captured before any element is mutated, so that one undo restores
            // the size from before this change.
            doc.MakeAddPreUndoFunction().Invoke();
            doc.CloneElementsBeforeMutation();

            // The selection is refilled with the elements that are now inside the selection box,
            // so the resize acts on the current contents of the box.
            var elementsInSelection = doc.ElementsToDrawBoundedInSelectionBox().Item2;
            selRectWithReplaceable.ReplaceSelection(elementsInSelection);

            // Width is applied before height. With locked proportions both are passed in, and each
            // is pushed to the canvas page and mirrored into the size property.
            if (newWidth != null)
            {
                _canvasPage.OnSetWidthOrHeightFromPanel(selRect, (float)newWidth, WH.width);
                SelectionWidthInMm = (float)newWidth;
            }

            if (newHeight != null)
            {
                _canvasPage.OnSetWidthOrHeightFromPanel(selRect, (float)newHeight, WH.height);
                SelectionHeightInMm = (float)newHeight;
            }

            // The surface is redrawn once, after both sides are set, and then the element counter
            // and filmstrip are refreshed.
            _canvasPage.InvalidateSurface();
            BumpSvgElementCounterAndPopulateFilmstripEtc(true);
        }
    }

    /// <summary>
    /// Takes the same two undo-capture steps as ApplySelectionPercentageChange, without changing
    /// any element.
    /// </summary>
    private void saveLastState()
    {
        var doc = CraftingDocument;
        doc.MakeAddPreUndoFunction().Invoke();
        doc.CloneElementsBeforeMutation();
    }

    private void OnSelectionWidthPercentageChanged()
    {
        if (_canvasPage.SelectionRectangle is ISelectionRectangle selRect)
        {
            // The new width is the percentage of the snapshot width, not of the current width. For
            // example, 50 with a snapshot width of 80 gives 40.
            double? newWidth = SelectionWidthPercentage * _selectionSizeAtSelectionRectangleSet.Item1 / 100;
            double? newHeight = null;
            // With locked proportions, the height follows the current rectangle's aspect ratio. A
            // current size of 80 by 40 with a new width of 40 gives a height of 20.
            if (TransformLockProportions)
            {
                var origWidDmm = selRect.WidthInDmm();
                var origHeiDmm = selRect.HeightInDmm();
                newHeight = newWidth * origHeiDmm / origWidDmm;
            }
            // newWidth was assigned just above and is never null here. The height check applies
            // only when proportions were locked.
            if (IsGoodNumber(newWidth!.Value) &&
                (newHeight is not { } goodHeight || IsGoodNumber(goodHeight)))
            {
                ApplySelectionPercentageChange(newWidth, newHeight);

                // set height without invoking this method
                (_, var heightPercentage) = CalculateUpdatedWidthHeightPercentages();
                SelectionHeightPercentage = heightPercentage;
            }

            // lock object proportion based on individual transform lock object switch
            IndividualSwitchToggled();
        }
    }
    /// <summary>
    /// Mirrors the width handler with the sides swapped. The new height comes from the snapshot
    /// height, and a locked width follows the current aspect ratio.
    /// </summary>
    private void OnSelectionHeightPercentageChanged()
    {
        if (_canvasPage.SelectionRectangle is ISelectionRectangle selRect)
        {
            // For example, 150 with a snapshot height of 20 gives a new height of 30.
            double? newHeight = SelectionHeightPercentage * _selectionSizeAtSelectionRectangleSet.Item2 / 100;
            double? newWidth = null;
            if (TransformLockProportions)
            {
                var origWidDmm = selRect.WidthInDmm();
                var origHeiDmm = selRect.HeightInDmm();
                newWidth = newHeight * origWidDmm / origHeiDmm;
            }
            if (IsGoodNumber(newHeight!.Value) &&
                (newWidth is not { } goodWidth || IsGoodNumber(goodWidth)))
            {
                ApplySelectionPercentageChange(newWidth, newHeight);

                // set width without invoking this method
                (var widthPercentage, _) = CalculateUpdatedWidthHeightPercentages();
                SelectionWidthPercentage = widthPercentage;
            }

            // lock object proportion based on individual transform lock object switch
            IndividualSwitchToggled();
        }
    }

    // Transform Lock Objects
    public void OnTransformLockObjectSwitchToggled()
    {
        // Sets or clears the resize block on each selected object or group to match
        // TransformLockObjects.
        foreach (var item in CraftingDocument.SelectedObjectsAndGroups)
        {
            // object lock or unlock
            if (TransformLockObjects)
                item.IsDisableResize = true;
            else
                item.IsDisableResize = false;

            // check group type
            if (item.IsParentGroupType())
            {
                // When an item's parent is a group, every item that the parent enumerates,
                // including the item's siblings, gets the same resize flag.
                var grpItems = item.Parent.Enumerate().ToList();

                // lock or unlock group child items
                grpItems.ForEach(i => i.IsDisableResize = TransformLockObjects);
            }
        }

        // The counter is bumped and the filmstrip refreshed only once, after the loop, instead of
        // once per item.
        SelectedSvgElementCounter++;
        // only need to update the surface once
        PopulateFilmstripOnly(false);
    }

    /// <summary>
    /// Both flags read the current document's undo manager on each access, with no cached value.
    /// </summary>
    public bool UndoIsAvailable => CraftingDocument.UndoRedoManager.UndoAvailable;
    public bool RedoIsAvailable => CraftingDocument.UndoRedoManager.RedoAvailable;

    /// <summary>
    /// Any property change on the undo manager re-evaluates both buttons, whichever property
    /// changed.
    /// </summary>
    private void OnUndoRedoManagerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        BumpUndoRedoManagerAvailability();
    }

    private void BumpUndoRedoManagerAvailability()
    {
        // Only the undo and redo items are touched. Every other top-left bar item keeps its
        // enabled state.
        foreach (var item in TopLeftBarItemSource.Where(x => x.ItemClassID?.Equals(TopLeftBarCID_UndoButton) == true || x.ItemClassID?.Equals(TopLeftBarCID_RedoButton) == true))
        {
            if (item.ItemClassID?.Equals(TopLeftBarCID_UndoButton) == true)
            {
                item.IsEnabled = UndoIsAvailable;
            }
            else
            {
                item.IsEnabled = RedoIsAvailable;
            }
        }
    }

    // Get Edit available items state
    internal Dictionary<AppMenuItem, bool> EditMenuEnabledActions()
    {
        // Cut, Copy, Duplicate and Delete follow HasSelection. Paste depends only on the recent
        // files service, so it can be enabled with nothing selected.
        return new Dictionary<AppMenuItem, bool>()
        {
            {AppMenuItem.Undo, UndoIsAvailable},
            {AppMenuItem.Redo, RedoIsAvailable},
            {AppMenuItem.Cut, HasSelection},
            {AppMenuItem.Copy, HasSelection},
            {AppMenuItem.Paste, _recentFiles.CanPaste()},
            {AppMenuItem.Duplicate, HasSelection},
            {AppMenuItem.Delete, HasSelection},
        };
    }

    // Get Object available items state
    internal Dictionary<AppMenuItem, bool> ObjectMenuEnabledActions()
    {
        // The selection and the weld and align checks are each read once, and then reused for
        // every menu entry that depends on them.
        var hasSelection = HasSelection;
        var isWeldable = CraftingDocument.CanWeldSelectedPaths();
        var isAlignable = CraftingDocument.CanAlign();
        return new Dictionary<AppMenuItem, bool>()
        {
            {AppMenuItem.Group, CanGroup},
            {AppMenuItem.Ungroup, CanUngroup},
            {AppMenuItem.Attach, CanAttach},
            {AppMenuItem.Detach, CanDetach},
            {AppMenuItem.Hide, hasSelection},
            {AppMenuItem.Lock, hasSelection},
            {AppMenuItem.HorizontalAlignLeft, isAlignable},
            {AppMenuItem.HorizontalAlignCenter, isAlignable},
            {AppMenuItem.HorizontalAlignRight, isAlignable},
            {AppMenuItem.HorizontallyDistribute, isAlignable},
            {AppMenuItem.VerticalAlignTop, isAlignable},
            {AppMenuItem.VerticalAlignCenter, isAlignable},
            {AppMenuItem.VerticalAlignBottom, isAlignable},
            {AppMenuItem.VerticallyDistribute, isAlignable},
            {AppMenuItem.MoveToFront, hasSelection},
            {AppMenuItem.MoveForward, hasSelection},
            {AppMenuItem.MoveBackward, hasSelection},
            {AppMenuItem.MoveToBack, hasSelection},
            {AppMenuItem.Weld, isWeldable},
            {AppMenuItem.MakeHoles, IsMakeHolesAvailable},
            {AppMenuItem.BreakOutHoles, IsBreakOutHolesAvailable},
            {AppMenuItem.AddBorder, hasSelection},
        };
    }

    // Get Output available items state
    internal Dictionary<AppMenuItem, bool> OutputMenuEnabledActions()
    {
        // Setup Connection is enabled only when the machine list is empty, and the other entries
        // only when it has machines. Start also needs StartButtonEnabled.
        return new Dictionary<AppMenuItem, bool>()
        {
            {AppMenuItem.SetupConnection, CraftingMachinesListIsEmpty},
            {AppMenuItem.MachineInformation, !CraftingMachinesListIsEmpty},
            {AppMenuItem.UpdateFirmware, !CraftingMachinesListIsEmpty},
            {AppMenuItem.Start, StartButtonEnabled && !CraftingMachinesListIsEmpty},
        };
    }

    // Get File available items state
    internal Dictionary<AppMenuItem, bool> FileMenuEnabledActions()
    {
        // Save and Save As stay disabled for a document with no elements.
        bool isAnyElements = CraftingDocument.Elements.Any(); //at least one object exists in the Document

        return new Dictionary<AppMenuItem, bool>()
        {
            {AppMenuItem.Save, isAnyElements},
            {AppMenuItem.SaveAs, isAnyElements},
        };
    }

    public static bool IsAnyTopToolbarItemSelected { get; private set; }

    public bool FirmwareUpdateflag
    {
        get => _firmwareUpdateflag;
        set => SetProperty(ref _firmwareUpdateflag, value);
    }

    public bool ShowApplyButton
    {
        get => _showApplyButton;
        set => SetProperty(ref _showApplyButton, value);
    }

    public bool ShowMultiplyError
    {
        get => _showMultiplyError;
        set => SetProperty(ref _showMultiplyError, value);
    }

    public ICommand CoachMarkDismissed
    {
        get => new AsyncRelayCommand(CoachMarkDismiss);
    }

    public bool IsUpgradeNeeded
    {
        get => _isUpgradeNeeded;
        set => SetProperty(ref _isUpgradeNeeded, value);
    }

    public string MultiplyErrorString
    {
        get => _MultiplyError;
        set => SetProperty(ref _MultiplyError, value);
    }

    // Ctrl button press property
    public bool IsCtrlBtnPressed
    {
        get => _isCtrlBtnPressed;
        set
        {
            // SetProperty returns true only when the value actually changes, so setting the same
            // state again leaves multiple selection untouched.
            if (SetProperty(ref _isCtrlBtnPressed, value))
            {
                // Pressing Ctrl turns multiple selection on. Releasing it turns multiple selection
                // off only if the user had not switched it on by hand.
                if (_isCtrlBtnPressed is true && IsMultipleSelection is false)
                    IsMultipleSelection = true;

                else if (_isCtrlBtnPressed is false && IsManuallyToggledMultipleSelection is false)
                    IsMultipleSelection = false;
            }
        }
    }


    public SKRect? RectForZoomToRect()
    {
        // Returns null when no zoom rectangle has been dragged.
        if (zoomToRectanglePoints is not { } zTRP)
            return null;
        // The corners are normalised so a drag in any direction gives left ≤ right and top ≤
        // bottom. For example, a start of (10,50) and an end of (5,20) give (5,20,10,50).
        return new SKRect
        (
            Math.Min(zTRP.start.X, zTRP.end.X),
            Math.Min(zTRP.start.Y, zTRP.end.Y),
            Math.Max(zTRP.start.X, zTRP.end.X),
            Math.Max(zTRP.start.Y, zTRP.end.Y)
        );
    }


    /// <summary>
    /// Each of these flags queries the current document again on every read.
    /// </summary>
    public bool IsWeldEnabled => CraftingDocument.CanWeldSelectedPaths();
    public bool IsGroupEnabled => CraftingDocument.CanGroup();
    public bool IsUngroupEnabled => CraftingDocument.CanUngroup();
    public bool IsDetachEnabled => CraftingDocument.CanDetach();
    public bool IsMakeHolesEnabled => CraftingDocument.CanCombine();
    public bool IsBreakoutHolesEnabled => CraftingDocument.CanUncombine();
    public bool IsAnyElements => CraftingDocument.Elements.Any(); //at least one element exists in the Document

    public CraftingDocumentNS.ICraftingDocument CraftingDocument
    {
        get => _craftingDocument;
        set
        {
            // The handler is removed from the old document's undo manager first, so that
            // document's history no longer changes the toolbar.
            if (_craftingDocument is { } someOldCraftingDocument)
            {
                someOldCraftingDocument.UndoRedoManager.PropertyChanged -= OnUndoRedoManagerPropertyChanged;
            }
            SetProperty(ref _craftingDocument, value);
            if (_craftingDocument is { } someNewCraftingDocument)
            {
                // The toolbar is refreshed at once, so the buttons match the new document's
                // history before any undo manager change is raised.
                someNewCraftingDocument.UndoRedoManager.PropertyChanged += OnUndoRedoManagerPropertyChanged;
                BumpUndoRedoManagerAvailability();
            }
        }
    }
    public int SvgElementCounter
    {
        get => _svgElementCounter;
        private set
        {
            SetProperty(ref _svgElementCounter, value);
        }
    }

    public int SelectedSvgElementCounter
    {
        get => _selectedSvgElementCounter;
        private set
        {
            SetProperty(ref _selectedSvgElementCounter, value);
        }
    }

    /// <summary>
    /// Raised elsewhere to ask the view to show the coach marks.
    /// </summary>
    public event EventHandler<EventArgs>? TriggerCoachMarksEvent;
    public CraftingDocumentNS.CraftingPathType PathType { get; set; } = CraftingDocumentNS.CraftingPathType.CutOrScore;

    private FilmStripCraftingIcon _emptyFilmStripItem = new FilmStripCraftingIcon();
    private float _imageGuideOpacity = 0.5f;
    private float _capturedMatImageGuideOpacity = 1f;
    private string _imageTabIcon = FontIcons.Tab_cut;
    private HelpView.ID _imageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_print_title;
    private HelpView.ID _imageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_print;
    private bool _isImageNameAvailable = true;
    private bool _IsImageSVGType = true;
    private bool _IsImageBitmapType = true;
    private bool _isAddBorderToImageAvailable = true;
    private bool _isAddBorderToImageAvailableEnabled = true;
    private int _letteringSizePoints = 60;
    private Color _strokeColor = Colors.Black;
    private float _strokeWidthInMm = 1;
    private float _strokeCutLengthInMm = 3;
    private float _strokeGapLengthInMm = 3;
    private Color _fillColor = Colors.White;
    private float _pathGuideOpacity = 0.5f;
    private Color _materialColor = Colors.White;
    private bool _isAddBorderPathElementEnabled = true;
    private HelpView.ID _pathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title;
    private string _editPanelHeader = "Shape";
    private string _pathTabIcon = FontIcons.Tab_cut;
    private int _Head = 1;

    public List<CoachMarkItem> CoachMarkItems { get; set; } = new List<CoachMarkItem>();

    private SKMatrix _drawMatrix = SKMatrix.Identity;
    private double _letteringHeightScalePercentage = 100.0f;
    private float _svgCanvasHeight = 300;
    private float _svgCanvasWidth = 300;
    private double _selectionWidthPercentage = 100;
    private double _selectionHeightPercentage = 100;
    private bool _transformLockProportions = true;

    private double _selectionHeightString = -10.0;
    private double _selectionWidthString = -10.0;

    bool undoEnabled = true;

    /// <summary>
    /// Stores every injected service, builds the toolbars and selection lists, creates an empty
    /// document and sets the grid size last.
    /// </summary>
    public CraftingMachineCanvasPageViewModel(II18n i18n,
        IPageDialogService dialog,
        INavigationService navigation,
        ICraftingLastUsedColors lastUsedColors,
        Microsoft.Maui.Storage.IPreferences preferences,
        ICraftingFontProvider fontProvider,
        IZeroconf zeroconf,
        ICraftingMachinesService craftingMachinesService,
        ICraftingMaterialsService craftingmaterialsService,
        ICraftingSamplesOrShapesService craftingSamplesService,
        ILibSodium libSodium,
        IMsnCryptKeys msnCryptKeys,
        IQuasaBexMessageReceiver msnMsgRecvr,
        IRecentFilesService recentFiles,
        IVaultSynchronizeService vaultSynchronizeService,
        IApi api,
        IVault2API vaultAPI,
        ICraftingFontProvider craftingFontProvider,
        IAnalytics analytics,
        IAppColorsWrapperService appColorsWrapperService,
        IPopupNavigation popupNavigation,
        ICraftingWalkThroughService craftingWalkThroughService)
        : base(analytics)
    {
        // Every exception thrown during construction is passed on to the caller, so a view model
        // left without a document or grid size is never handed out.
        try
        {
            _fontProvider = fontProvider;
            _i18n = i18n;
            _pageDialogService = dialog;
            _preferences = preferences;
            _navigation = navigation;
            // Navigation parameters are read once, at construction time.
            _navigationParameters = _navigation.GetParameters();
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

            // The toolbar item sources are built before the message handler, the firmware check
            // and the device list subscription are set up.
            InitializeToolbar();
            SetupQuasaBexMessageHandler();
            // The returned task is not awaited, so construction continues while the firmware check
            // runs.
            CheckForFirmwareUpdatesAsync();
            SubscribeForDeviceListUpdate();

            // The encryption helper is built from the crypto services stored above.
            EncryptionHelper = new CraftingEncryptionHelper(_libSodium, _msnCryptKeys);
            SetupCraftingMachinesListening();

            SelectedLetteringProperties = MakeDefaultLetteringProperties();

            // Filmstrip
            SetFilmStripSource();

            // Mats and machine sizes
            SetPresetCanvasSizes();

            // Set Source for MatSize selection
            SetMatItems();

            // Set available machines
            SetCraftingMachineItems();

            // Create Document
            CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
            // The document is created through the CraftingDocument property setter, which hooks up
            // the undo handler and refreshes the undo and redo buttons. Lettering support is
            // attached here with the font provider.
            CraftingDocument.SetCraftingLetteringHelper(new CraftingLetteringHelper(_fontProvider));

            // The path, image and lettering lists are set up only after the document exists.
            SetCraftingPathItems();
            SetImagePathItems();
            SetLetteringPresets();

            // The zoom toolbar is shown only on the Mac Catalyst and Windows platforms.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                ZoomToolBarIsVisible = true;
            }

            _recentFiles = recentFiles;
            _vaultSynchronizeService = vaultSynchronizeService;
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                // The quit confirmation service is resolved from the application's service
                // container. If it is not found, the reset below is skipped.
                Services.IQuitConfirmationService? quitConfirmationService = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services?.GetService<Services.IQuitConfirmationService>();
                if (quitConfirmationService is not null)
                {
                    // A freshly built page starts with no unsaved changes, and with the
                    // close-button check turned off.
                    quitConfirmationService.HasUnsavedChanges = false;
                    quitConfirmationService.CheckIfUserPressedCloseButton = false;
                }
            }


            // *******************************************************************
            // You MUST call SetDefaultGridSize() **after** all the
            // ViewModelBase properties have been initialized, because it
            // uses _craftingSettingsAccessor.Value, which is raw
            // property access to the backing field.
            // *******************************************************************
            SetDefaultGridSize();

            FillMatSelected = true;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Completes at once, so the dismiss command does nothing beyond finishing.
    /// </summary>
    private Task CoachMarkDismiss()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds every toolbar collection, each from its own factory method. The top-right bar starts
    /// with its update indicator off.
    /// </summary>
    private void InitializeToolbar()
    {
        TopLeftBarItemSource = GetTopLeftBarItemSource();
        TopRightBarItemSource = MakeTopRightBarItemSource(false);
        ZoomToolbarItemSource = MakeZoomToolbarItemSource();
        SelectionToolgroupItemSource = SelectionToolbarItemSource();
        ClipboardToolgroupItemSource = ClipboardToolbarItemSource();
        ToolbarItemSource = ToolbarItemListSource();
        FinalToolgroupItemSource = FinalToolbarItemSource();
        MultiplyPanelItemSource = MakeMultiplyToolbarSource();
    }

    ICollection<ToolbarItems> GetTopLeftBarItemSource()
    {
        // Mac Catalyst and Windows both use the desktop top-left bar. Every other platform uses
        // the other set.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            return TopLeftBarItemSourceUWP;
        else
            return TopLeftBarItemSourceNonUWP;
    }

    private void SetMatItems()
    {
        // The selected mat is a separate instance that matches the first list entry, except that
        // its label also appends the word for mat. A size of 304.8 mm is 12 inches and 609.6 mm is
        // 24 inches.
        SelectedMatItem = new CraftingMatItem(
            CraftingMatItem.keyMat24InchBy12InchLandscape,
            304.8f,
            609.6f,
            FontIcons.Label_mat_24x12_ls,
            "Mat_24x12_Ls",
            _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat")
        );

        // Set Source for MatSize
        CraftingMatItems = new[]
        {
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape")),
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait")),
            new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"")),
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"")),
            new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")),
        };
    }

    // applies only in case of lan connection type
    private async Task CheckForFirmwareUpdatesAsync()
    {
        // The update indicator and the red dot are cleared before the check, so a result from an
        // earlier check is not left showing.
        TopRightBarItemSource = MakeTopRightBarItemSource(false); // clear indicator
        ShowRedDotUpdateButton = false;

        // A selected machine that connects over Wi-Fi is used as it is. Otherwise,
        // VerifyCraftingProjectSendMachine(false) picks the machine to query.
        Func<Task<CraftingMachinesItem>> getItem = SelectedCraftingMachine is { } selectedMachine && selectedMachine.ConnectionType == CraftingMachineConnectionType.wifi
            ? () => Task.FromResult(selectedMachine)
            : () => VerifyCraftingProjectSendMachine(false);

        CraftingMachinesItem lastUsedOrFirstMachine = await getItem();

        // Information is then collected from whichever machine was chosen.
        await CollectInfo(lastUsedOrFirstMachine);
    }

    public List<CoachMarkItem> GetCoachmarksDataSource()
    {
        // The coach marks are reloaded from the walkthrough service on each call, and the stored
        // list is replaced before it is returned.
        CoachMarkItems = _craftingWalkThroughService.GetCanvasPageCoachMarks();
        return CoachMarkItems;
    }
}
