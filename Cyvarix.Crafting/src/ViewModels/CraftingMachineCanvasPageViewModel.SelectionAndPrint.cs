/*
 * Handles selection on the crafting canvas, the enabled state of the toolbar and path panel, and
 * single-page PDF print output. Selection changes go through CraftingDocument methods that return
 * whether anything changed, and SelectedSvgElementCounter is bumped only then, so bound views
 * redraw only on real changes. Methods that mutate the document take an undo function from
 * MakeAddPreUndoFunction before the change and call it only after the change succeeds; where
 * CloneElementsBeforeMutation is also taken, its restore action runs on the failure path instead.
 * CreatePdfAsStream is static and only needs its arguments and the shared margin tables.
 */
using System.Windows.Input;
using Camera.MAUI;
using CommunityToolkit.Mvvm.Messaging;
using CraftingDocumentNS;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.VisualBasic;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;
using MetadataExtractor;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Services;


namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel,
    IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    private CraftingEncryptionHelper EncryptionHelper { get; set; }

    #region Properties of interface IToolbarViewModel
    //----------------------------------
    // Shared properties of "I"/Web
    //----------------------------------
    public bool HasSelection
    {
        get => _hasSelection;
        // The value is stored without an equality check, and change notifications go to the
        // dependent toolbar flags so bindings re-read them from the document; HasSelection itself
        // is not notified here.
        set
        {
            _hasSelection = value;
            OnPropertyChanged(nameof(CanAlignDesign));
            OnPropertyChanged(nameof(CanvasHasElements));
            OnPropertyChanged(nameof(CanWeldDesign));
            OnPropertyChanged(nameof(CanCombineDesign));
            OnPropertyChanged(nameof(CanUnCombineDesign));
            OnPropertyChanged(nameof(CanPasteDesign));
            OnPropertyChanged(nameof(CanDetachDesign));
            OnPropertyChanged(nameof(IsMachineListAvailabe));
            OnPropertyChanged(nameof(CanSendtoMachine));
            OnPropertyChanged(nameof(CanGroupEnabled));
            OnPropertyChanged(nameof(CanUngroupEnabled));
            OnPropertyChanged(nameof(CanDetachEnabled));
            OnPropertyChanged(nameof(CanMoveForward));
            OnPropertyChanged(nameof(CanMoveBackward));
        }
    }
    
    /// <summary>
    /// Both flags are recomputed from the document on every read, with true asking about forward
    /// movement and false about backward.
    /// </summary>
    public bool CanMoveForward => CraftingDocument.CanMoveElements(true);
    public bool CanMoveBackward => CraftingDocument.CanMoveElements(false);
    
    /// <summary>
    /// Paste availability comes from the recent-files service, not from the canvas selection.
    /// </summary>
    public bool CanPaste => _recentFiles.CanPaste();

    public bool CanAlign => CraftingDocument.CanAlign();

    public bool CanGroupEnabled => CraftingDocument.CanGroup();

    public bool CanDetachEnabled => CraftingDocument .CanDetach();

    public bool CanUngroupEnabled => CraftingDocument.CanUngroup();

    public bool CanUpdateTopmenu
    {
        get => _canUpdateTopmenu;
        set
        {
            _canUpdateTopmenu = value;
            OnPropertyChanged(nameof (CanUpdateTopmenu));
        }
    }

    /// <summary>
    /// These are evaluated on each read, so they are only as current as the last notification that
    /// made a binding re-query them.
    /// </summary>
    public bool hasElements => CraftingDocument.Elements.Any();
    public bool canWeld => CraftingDocument.CanWeldSelectedPaths();
    public bool CanCombine => CraftingDocument.CanCombine();
    public bool CanUnCombine => CraftingDocument.CanUncombine();

    /// <summary>
    /// SetProperty raises PropertyChanged only when the new value differs, and only this class can
    /// assign it.
    /// </summary>
    public CraftingSelectionEnum CraftingSelectionState {
        get => _craftingSelectionState;
        private set => SetProperty(ref _craftingSelectionState, value);
    }

    #endregion  

    #region Commands of interface IToolbarViewModel

    /// <summary>
    /// Each read builds a new Command instance, so every binding that queries these properties gets
    /// its own command object.
    /// </summary>
    public ICommand SelectItemCommand { get { return new Command<object>(OnSelectItemCommand); } }
    public ICommand SelectGroupItemCommand { get { return new Command<object>(OnSelectGroupItemCommand); } }
    
    internal void OnSelectNone()
    {
        // Unlike SelectNoneAndRefreshUI, this records no undo entry and only bumps the selection
        // counter when the document reports a change.
        if (CraftingDocument.SetSelectedNone()) SelectedSvgElementCounter++;
    }

    internal void OnMultipleselect()
    {
        // The first entry of the selection tool group is used as the move/select tool; First()
        // throws if that source is empty.
        var theMoveSelectItem = SelectionToolgroupItemSource.First();

        ToolbarSelectedItemCommand.Execute(theMoveSelectItem);
    }

    internal void OnSelectAll()
    {
        if (CraftingDocument.SetSelectedAll()) SelectedSvgElementCounter++; 
    }

    internal void Setselected(ICraftingDocumentElement selectedSvgElement)
    {
        if (CraftingDocument.SetSelected(selectedSvgElement)) SelectedSvgElementCounter++;
    }

    internal void OnZoomIn()
    {
        PointerWheelZoomIn();
    }

    internal void OnZoomOut()
    {
        PointerWheelZoomOut();
    }

    internal void OnZoomToCanvas()
    {
        ZoomToCanvas();
    }

    internal void OnZoomToSelection()
    {
        ZoomToSelection();
    }

    /// <summary>
    /// Toggles box-select and returns the new state: from default the first call returns true, and
    /// a second call returns false and restores default mode.
    /// </summary>
    internal bool SetBoxSelectMode()
    {
        if (CraftingTouchMode == CraftingTouchMode.boxSelect)
        {
            CraftingTouchMode = CraftingTouchMode.@default;
            return false;
        }

        CraftingTouchMode = CraftingTouchMode.boxSelect;
        return true;
    }

    /// <summary>
    /// Sets box-select without toggling, so repeated calls keep the mode on.
    /// </summary>
    internal void OnBoxSelect()
    {
        CraftingTouchMode = CraftingTouchMode.boxSelect;
    }

    private void SetSelectedElement(ICraftingDocumentElement? elementOrNull, bool isMultipleSelection)
    {
        if (CraftingDocument.SetSelectedElement(elementOrNull, isMultipleSelection)) SelectedSvgElementCounter += 1;
    }

    /// <summary>
    /// Arguments that are not document elements become null through the as-cast and are passed to
    /// the document as a null element.
    /// </summary>
    private void OnSelectItemCommand(object svgElement)
    {
        SelectedToolbarItem = null;

        SetSelectedElement(svgElement as ICraftingDocumentElement,
            isMultipleSelection: IsMultipleSelection);
    }

    /// <summary>
    /// Only filmstrip header rows carry a group; any other argument, or a header whose element is
    /// null, returns without changes.
    /// </summary>
    private void OnSelectGroupItemCommand(object selectedElement)
    {
        ICraftingDocumentElement groupElement = null;
        if (selectedElement is FilmStripCraftingHeader groupHeader)
            groupElement = groupHeader.CraftingElement;

        if (groupElement is null)
            return;

        // Expand toggle
        groupElement.SetGroupExpanded();

        // Loop filmstrip again, make children visible
        foreach (var item in FilmStrip)
        {
            // Only element rows are touched, and each gets its icons shown; when the group ends up
            // expanded its own row is hidden and its children's rows are shown, and when collapsed
            // the reverse.
            if (item is FilmStripCraftingElement child)
            {
                item.IsIconsVisible = true;
                if (child.CraftingElement.Equals(groupElement))
                {
                    child.IsVisible = !groupElement.IsGroupExpanded();
                }

                if (child.CraftingElement.Parent.Equals(groupElement))
                {
                    item.IsVisible = groupElement.IsGroupExpanded();
                }
            }
        }
    }

    /// <summary>
    /// Returns true whenever something was selected, even if SetSelectedNone reported no change,
    /// while the undo entry is added only when it did change; a null document counts as an empty
    /// selection and returns false.
    /// </summary>
    public bool SelectNoneAndRefreshUI()
    {
        if ((CraftingDocument?.SelectedObjects.Count() ?? 0) > 0)
        {
            // The undo function is taken before the selection is cleared so it captures the state
            // being left.
            var preUndo = CraftingDocument.MakeAddPreUndoFunction();
            if (CraftingDocument.SetSelectedNone())
            {
                preUndo();
            }
            SelectedSvgElementCounter++;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false without adding undo or bumping the counter when there is no document or the
    /// rectangle changed nothing.
    /// </summary>
    public bool SelectByRectangle(float left, float top, float right, float bottom)
    {
        if (CraftingDocument == null)
            return false;

        // Make an undoable copy of the document
        var isMultipleSelection = IsMultipleSelection;
        var preUndo = CraftingDocument!.MakeAddPreUndoFunction();

        if (!CraftingDocument.SelectByRectangle((left, top, right, bottom), isMultipleSelection))
            return false;

        preUndo();
        SelectedSvgElementCounter++;
        return true;
    }

    public bool SelectSvgElement(SKPoint ptDocument, bool allowEmptySelect = true)
    {
        // Hit test the canvas
        var selectedElement = CraftingDocument.RootElement.HitTest(ptDocument, _canvasPage?.RealWorldMmAsDocumentUnit() ?? 0.01f);

        if (selectedElement != null)
        {
            // Select group instead of (grand)child (as if enter was pressed)
            while (selectedElement != null)
            {
                if (selectedElement.Parent!.IsGroupType()) 
                    selectedElement = selectedElement.Parent;
                else 
                    break;
            }
        }
        else
        {
            // With allowEmptySelect true, a miss continues with a null element, which is then
            // handed to SetSelectedElement.
            if (!allowEmptySelect)
                return false;
        }

        // Fill-mat multiply mode is turned off before the selection moves.
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
        {
            DisableMultiplyMode();
        }

        var preUndoAction = CraftingDocument.MakeAddPreUndoFunction();
        var undoCloneAction = CraftingDocument.CloneElementsBeforeMutation();

        // Pending name edits from the panel are applied before the selection changes; if
        // RenameElement reports a change the undo entry is added, otherwise the clone's restore
        // action runs.
        if (CraftingDocument.RenameElement(GroupName, CraftingPathName, CraftingImageName))
        {
            preUndoAction();
        }
        else
        {
            undoCloneAction.Item1();
        }

        // Can return false after a rename has already been applied, when the selection itself did
        // not change.
        if (!CraftingDocument.SetSelectedElement(selectedElement, IsMultipleSelection))
            return false;

        SelectedSvgElementCounter++;
        return true;
    }


    internal static RectF? GetTotalBoundsF(IEnumerable<ICraftingDocumentElement> selectedSvgElements)
    {
        // A null result from CalculateTotalTransformedBounds passes straight through as null;
        // otherwise the Skia rectangle is copied edge by edge into a MAUI RectF.
        var totalTransformedBounds = selectedSvgElements.CalculateTotalTransformedBounds();
        if (totalTransformedBounds is null)
            return null;
        var rect = totalTransformedBounds.Value;
        return new RectF { Left = rect.Left, Top = rect.Top, Right = rect.Right, Bottom = rect.Bottom };
    }

    /// <summary>
    /// SvgElementCounter tracks content changes, separate from SelectedSvgElementCounter, which
    /// tracks selection changes.
    /// </summary>
    internal void BumpSvgElementCounter()
    {
        SvgElementCounter += 1;
    }

    internal void BumpSvgElementCounterAndPopulateFilmstripEtc(bool withFilmstripDelay)
    {
        SvgElementCounter += 1;
        // Also repopulates the filmstrip and saves, optionally with the filmstrip delay.
        Update_PopulateFilmstrip_SaveCCM(withFilmstripDelay);
    }
    #endregion

    #region ISubMenuViewModel Implementation
    public string CraftingProjectID
    {
        // Stored in preferences under the property name as the key, and null when never set;
        // setting it raises no change notification.
        get => _preferences.Get<string>(nameof (CraftingProjectID), null);
        set => _preferences.Set(nameof (CraftingProjectID), value);
    }
    public string FileID
    {
        get => _preferences.Get<string>(nameof (FileID), null);
        set => _preferences.Set(nameof (FileID), value);
    }

    public string FolderPath
    {
        get => _preferences.Get<string>(nameof (FolderPath), null);
        set => _preferences.Set(nameof (FolderPath), value);
    }

    /// <summary>
    /// Unlike the three properties above, this one is held in memory only.
    /// </summary>
    public string FileUploadId { get; set; }

    #endregion

    #region Properties

    /// <summary>
    /// Each read returns a new list snapshot of the service's machines.
    /// </summary>
    public ICollection<CraftingMachinesItem> CraftingMachineItems =>
        _craftingMachinesService.Machines.ToList();

    public bool CraftingMachinesListIsEmpty
    {
        get
        {
            // Both a null machine collection and an empty one count as empty.
            if (_craftingMachinesService.Machines == null)
            {
                return true;
            }

            if (_craftingMachinesService.Machines.Count() == 0)
            {
                return true;
            }

            return false;
        }
    }

    public bool StartButtonEnabled
    {
        get => _startButtonEnabled;
        set => SetProperty(ref _startButtonEnabled, value);
    }

    #endregion

    /// <summary>
    /// A new Command is built each time the property is read.
    /// </summary>
    public ICommand ExportPlt => new Command(OnExportPlt);

    /// <summary>
    /// Margins are (left, top, right, bottom) in mm, as CreatePdfAsStream reads them: portrait
    /// keeps the 19 mm band at the bottom, landscape at the right.
    /// </summary>
    private static (float, float, float, float) marginInMm_Portrait => (9f, 9f, 9f, 19f);

    private static (float, float, float, float) marginInMm_Landscape => (9f, 9f, 19f, 9f);

    internal static (Stream stream, (float, float, float, float)? margin) CreatePdfAsStream(float widthInMm, float heightInMm,
        bool isPortraitNotLandscape, IEnumerable<ICraftingDocumentElement> printingElements, II18n i18n)
    {
        // PDF units are points at 72 per inch with 25.4 mm per inch, so 210 mm gives 210 / 25.4 *
        // 72 ≈ 595.3 pt.
        float MmToPdfU(float mm)
        {
            return (float)(mm / 25.4 * 72.0);
        };
        // This value is written both as the PDF raster DPI and into the drawing scale below.
        var rasterDpi = DefaultCanvasSizeMM;
        var marginInMm = isPortraitNotLandscape ? marginInMm_Portrait : marginInMm_Landscape;
        var outerPageSizePdfU = (MmToPdfU(widthInMm), MmToPdfU(heightInMm));
        // For a 210 × 297 mm portrait page the content rectangle is about 25.5, 25.5, 569.8, 788.0
        // pt: 9 mm in from left and top, 9 mm in from the right and 19 mm up from the bottom.
        var innerPageRectPdfU = new SKRect(MmToPdfU(marginInMm.Item1),
            MmToPdfU(marginInMm.Item2),
            MmToPdfU(widthInMm - marginInMm.Item3),
            MmToPdfU(heightInMm - marginInMm.Item4));
        // The memory stream is not disposed here; it is rewound and handed to the caller, who owns
        // it.
        var stream = new MemoryStream();
        var docMetaData = new SKDocumentPdfMetadata
        {
            RasterDpi = rasterDpi,
            Producer = i18n.GetString2(LanguageKeys.crafting_pdf_metadata_producer, "quasaBex application"),
            Creation = DateTime.Now
        };
        using (var document = SKDocument.CreatePdf(stream, docMetaData))
        {
            // The inner rectangle is passed as the page's content area, and the matrix set below
            // applies on top of it.
            using (var canvas = document.BeginPage(outerPageSizePdfU.Item1, outerPageSizePdfU.Item2, innerPageRectPdfU))
            {
                // Element coordinates are scaled by rasterDpi / 25.4 in both axes before drawing.
                canvas.SetMatrix(SKMatrix.CreateScale(rasterDpi / 25.4f, rasterDpi / 25.4f));

                var drawParams = new CanvasDrawParams
                {
                    IsAntialiased = true,
                    UnitConversion = (x => x, x => x)
                };
                // Each element is drawn with its total matrix, so transforms from its parent
                // groups are included.
                printingElements.Select(x => (x, x.GetTotalMatrix())).DrawElements(canvas, drawParams);

                // Markers are drawn after the elements so they lie on top, in the same scaled
                // coordinate space.
                DrawPrintCornerMarkers(canvas, widthInMm, heightInMm, isPortraitNotLandscape);
            }

            // The page canvas is disposed before EndPage, and Close finishes writing the PDF into
            // the stream before it is rewound.
            document.EndPage();
            document.Close();
        }

        stream.Seek(0, SeekOrigin.Begin);

        // The chosen margin tuple is returned with the stream so the caller knows which margins
        // were used.
        return (stream, marginInMm);
    }

    private static void DrawPrintCornerMarkers(SKCanvas canvas, float width, float height, bool isPortraitNotLandscape)
    {
        // Left and top are 10 in both orientations; the side holding the wide margin is inset 20
        // instead of 10, so a 210-wide portrait page has right() = 200 and bottom() = height − 20.
        float left() => isPortraitNotLandscape ? 10 : 10;
        float top() => isPortraitNotLandscape ? 10 : 10;
        float right() => !isPortraitNotLandscape ? (width - 20) : width - 10;
        float bottom() => !isPortraitNotLandscape ? height - 10 : height - 20;

        var paint = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = 0.5f
        };

        // TopLeftCorner
        {
            // Each corner is an L of two lines starting 1 unit outside the inset point and running
            // 10 units inward along both edges.
            var x0 = left() - 1f;
            var x1 = left() + 10;
            var y0 = top() - 1f;
            var y1 = top() + 10;
            canvas.DrawLine(x0, y0, x1, y0, paint);
            canvas.DrawLine(x0, y0, x0, y1, paint);
        }

        // Top Mark
        {
            // A filled right triangle with 3-unit legs sits 12 units right of the top-left corner
            // line, aligned with its top edge.
            var p0 = new SKPoint(left() - 1f + 13f, top() - 1);
            var p1 = new SKPoint(left() - 1f + 13f, top() - 1 + 3);
            var p2 = new SKPoint(left() - 1f + 13f + 3, top() - 1);
            SKPath path = new SKPath();
            path.MoveTo(p0);
            path.LineTo(p1);
            path.LineTo(p2);
            path.Close();
            var fillPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
            };
            canvas.DrawPath(path, fillPaint);
        }

        // TopRightCorner
        {
            var x0 = right() + 1f;
            var x1 = right() - 10;
            var y0 = top() - 1f;
            var y1 = top() + 10;
            canvas.DrawLine(x0, y0, x1, y0, paint);
            canvas.DrawLine(x0, y0, x0, y1, paint);
        }

        // BottomLeftCorner
        {
            var x0 = left() - 1f;
            var x1 = left() + 10;
            var y0 = bottom() + 1f;
            var y1 = bottom() - 10f;
            canvas.DrawLine(x0, y0, x1, y0, paint);
            canvas.DrawLine(x0, y0, x0, y1, paint);
        }

        // BottomRightCorner
        {
            var x0 = right() + 1f;
            var x1 = right() - 10;
            var y0 = bottom() + 1f;
            var y1 = bottom() - 10f;
            canvas.DrawLine(x0, y0, x1, y0, paint);
            canvas.DrawLine(x0, y0, x0, y1, paint);
        }
    }

    internal bool InitCraftingPathSettings()
    {
        // Lettering elements also pass the path filter, so they are counted in both totals.
        var selection = CraftingDocument.SelectedObjects;
        var selectedPaths = selection.Where(x => x is ICraftingDocumentPathElement);
        var selectedPathsCount = selectedPaths.Count();
        var selectedTextCount = selectedPaths.Count(x => x is ICraftingDocumentLetteringElement);

        // Init visible
        IsNamePathElementVisible = selectedPathsCount == 1 && selectedTextCount == 0;

        IsWeldPathElementVisible = selectedTextCount > 0 || selectedPathsCount > 1;

        IsMakeHolesAvailable = selectedPathsCount > 1;

        IsBreakOutHolesAvailable = CraftingDocument.CanUncombine();

        IsAddBorderPathElementVisible = selection.Count() == 1;

        // Init enabled
        CheckIfBorderShouldbeEnabledPath();

        return GetCraftingPathSettings();
    }

    private void CheckIfBorderShouldbeEnabledPath()
    {
        // Non-path leaves turn into null and fail the pattern, so a selection holding one makes
        // the guide check false; with no leaves at all, All() is true and the border stays
        // disabled.
        var selectedPaths = CraftingDocument.SelectedObjects.Where(x=>x is ICraftingElementLeaf).Select(x => x as ICraftingDocumentPathElement);
        var hasGuidePathElement = selectedPaths.All(x => x is { PathType: CraftingPathType.guide or CraftingPathType.Image });
        var selection = CraftingDocument.SelectedObjects;

        // Notification is raised explicitly after the assignment so the binding refreshes.
        IsAddBorderPathElementEnabled = selection != null && selection.Count() == 1 && !hasGuidePathElement;
        OnPropertyChanged(nameof(IsAddBorderPathElementEnabled));
    }

    private void SetSelectedCraftingPathType(CraftingPathType pathType)
    {
        // When no item matches the path type, the first item is used instead.
        var pathItem = CraftingPathItemSource.FirstOrDefault(x => x.Key == pathType);
        pathItem ??= CraftingPathItemSource.First();

        if (pathItem == null)
            return;

        SelectedCraftingPathItem = pathItem;
    }

    private void SetSelectedCraftingPenType(string penType)
    {
        // Falls back to the first pen item, and leaves the selection unchanged when the source is
        // empty.
        var penTypeItem = CraftingPathPenItemSource.FirstOrDefault(x => x.Key == penType);
        penTypeItem ??= CraftingPathPenItemSource.FirstOrDefault();
        
        if (penTypeItem == null)
            return;

        SelectedCraftingPathPenItem = penTypeItem;
    }

    private void SetSelectedGuideColor(CraftingGuideColor guideColor)
    {
        // GuideColor is stored even when no list item matches, and the list selection then falls
        // back to the first entry.
        GuideColor = guideColor;
        var guideColorItem = CraftingGuideColorItemSource.FirstOrDefault(x => x.Key == guideColor);
        guideColorItem ??= CraftingGuideColorItemSource.First();

        if (guideColorItem == null)
            return;

        SelectedCraftingPathColourItem = guideColorItem;
    }

    public string CraftingPathName
    {
        get => _craftingPathName;
        set => SetProperty(ref _craftingPathName, value);
    }

    public string EditPanelHeader
    {
        get => _editPanelHeader;
        set => SetProperty(ref _editPanelHeader, value);
    }

    public string PathTabIcon
    {
        get => _pathTabIcon;
        set => SetProperty(ref _pathTabIcon, value);
    }

    internal void SelectedDropDown(CraftingPathType craftingPathType)
    {
        // With mixed path types only the header and help ID switch to the generic text, and
        // PathTabIcon keeps its previous value.
        if (HasMixedPathTypes)
        {
            PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_mixed_types;
            EditPanelHeader = _i18n.GetString2(LanguageKeys.common_label_path, "Path");
            return;
        }
        
        // Drag uses the cut icon and header, cut uses the print header, and Image shares the guide
        // entries; any value without a case leaves the previous icon, header and help ID in place.
        switch (craftingPathType)
        {
            case CraftingPathType.cut:
                PathTabIcon = FontIcons.Tab_path_print;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_print, "Path - Print");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_print;
                break;

            case CraftingPathType.pen:
                PathTabIcon = FontIcons.Tab_path_pen;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_pen, "Path - Pen");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_pen;
                break;
            case CraftingPathType.Drag:
                PathTabIcon = FontIcons.Tab_path_cut;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_cut, "Path - Cut");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_cut;
                break;

            case CraftingPathType.perforated_cut:
                PathTabIcon = FontIcons.Tab_path_perforated_cut;
                EditPanelHeader =
                    _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_perforated, "Path - Perforated");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_perforated_cut;
                break;

            case CraftingPathType.score:
                PathTabIcon = FontIcons.Tab_path_score;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_score, "Path - Score");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_score;
                break;

            case CraftingPathType.engrave:
                PathTabIcon = FontIcons.Tab_path_engrave;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_engrave, "Path - Engrave");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_engrave;
                break;

            case CraftingPathType.deboss:
                PathTabIcon = FontIcons.Tab_path_deboss;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_deboss, "Path - Deboss");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_deboss;
                break;

            case CraftingPathType.guide:
                PathTabIcon = FontIcons.Tab_path_guide;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_guide, "Path - Guide");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_guide;
                break;
            case CraftingPathType.Image:
                PathTabIcon = FontIcons.Tab_path_guide;
                EditPanelHeader = _i18n.GetString2(LanguageKeys.crafting_project_path_header_path_guide, "Path - Guide");
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_guide;
                break;
        }
    }

    void OnInsertLine(bool isHorizontalNotVertical)
    {
        // Fill-mat multiply mode is turned off before the line is inserted.
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat) DisableMultiplyMode();
        var preUndo = CraftingDocument.MakeAddPreUndoFunction();
        (Action, int)? undoData = null;
        // Exceptions from cloning or inserting are swallowed; when the clone was taken, its
        // restore action then runs, and when the clone itself threw, nothing is restored.
        try
        {
            undoData = CraftingDocument.CloneElementsBeforeMutation();
            if (CraftingDocument.InsertLine(GroupName, isHorizontalNotVertical, CraftingPathName
                , CraftingImageName, PathType
                , ForgroundColour, BackgroundColour,
                    LinestyleSelection, CraftingProjectID, CalculatedLineLength, CraftingPathColor))
            {
                // On success the undo entry is added, both counters are bumped, and the filmstrip
                // is refreshed without delay before returning.
                preUndo();
                SvgElementCounter += 1;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM(false);
                return;
            }
        }
        catch (Exception)
        {
        }

        // Also reached when InsertLine returns false, so a failed insert restores the cloned
        // elements.
        if (undoData != null)
        {
            undoData.Value.Item1();
        }
    }
}
