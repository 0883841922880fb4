/*
 * Builds the path edit panel's state from the current document selection, handles the canvas's
 * selection, zoom and box-select commands, and renders printable elements into a one-page PDF with
 * corner markers. InitCraftingPathSettings sets visibility flags from what is selected, then calls
 * GetCraftingPathSettings. That method reads each path property from CraftingDocument, uses a
 * default wherever no value exists, and passes the resulting path type to SelectedDropDown to set
 * the panel header, icon and help id. Selection methods go through CraftingDocument setters and
 * increase SelectedSvgElementCounter only when the document reports a change. CreatePdfAsStream is
 * static and returns a rewound MemoryStream together with the margins it used.
 */
using CommunityToolkit.Maui.Core;
using CraftingDocumentNS;
using EmbroideryApp.Helpers;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Views;
using ImTools;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant;
using SkiaSharp;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Windows.Input;
using static EmbroideryApp.Resources.LanguageKeys;
namespace EmbroideryApp.ViewModels;


public partial class CraftingMachineCanvasPageViewModel
{
    #region crafting path tab
    /// <summary>
    /// Derives the panel flags from how many path and lettering elements are selected. For example,
    /// two plain paths hide the name field and show weld and make-holes. A single lettering element
    /// (one path, one lettering) also hides the name field and shows weld, but not make-holes. The
    /// return value comes from GetCraftingPathSettings, which always returns true.
    /// </summary>
    internal bool InitCraftingPathSettings()
    {
        IEnumerable<ICraftingDocumentElement> selectedElements = CraftingDocument.SelectedObjects;

        // The Where keeps only path elements, so the cast in Select never yields null and the
        // null-forgiving operator holds. The query is lazy, and each Count below enumerates the
        // selection again.
        IEnumerable<ICraftingDocumentPathElement> pathElements = selectedElements
            .Where(x => x is ICraftingDocumentPathElement)
            .Select(x => (x as ICraftingDocumentPathElement)!);
        int nbPaths = pathElements.Count();
        int nbLettering = pathElements.Where(x => x is ICraftingDocumentLetteringElement).Count();
        IsNamePathElementVisible = nbPaths == 1 && nbLettering == 0;
        IsWeldPathElementVisible = nbLettering > 0 || nbPaths > 1;
        IsMakeHolesAvailable = nbPaths > 1;
 
        IsBreakOutHolesAvailable = CraftingDocument.CanUncombine();
        IsAddBorderPathElementVisible = selectedElements.Count() == 1;
        CheckIfBorderShouldbeEnabledPath();
        return GetCraftingPathSettings();
    }


    /// <summary>
    /// The border option is enabled only when exactly one object is selected and the selected
    /// leaves are not all guide paths. A leaf that is not a path maps to null, which makes
    /// isAllGuide false. With no leaves, All returns true on the empty sequence, so the border
    /// stays disabled.
    /// </summary>
    private void CheckIfBorderShouldbeEnabledPath()
    {
        IEnumerable<ICraftingElementLeaf> selectedLeafs = CraftingDocument.SelectedObjects
            .Where(x => x is ICraftingElementLeaf).Select(x => (x as ICraftingElementLeaf)); ;
        bool isAllGuide = selectedLeafs.Select(x => x as ICraftingDocumentPathElement).All(x => x != null && x.PathType == CraftingPathType.Guide);
        IsAddBorderPathElementEnabled = CraftingDocument.SelectedObjects?.Count() == 1 && !isAllGuide;
        OnPropertyChanged(nameof(IsAddBorderPathElementEnabled));
    }


    /// <summary>
    /// The lookup matches the given path type. The first item is the fallback when no key matches.
    /// </summary>
    void SetSelectedCraftingPathType(CraftingPathType pathType)
    {
        // FindFirst searches by key. First throws on an empty item source, whereas the pen lookup
        // below uses FirstOrDefault.
        var selectedPathType = CraftingPathItemSource.FindFirst(x => x.Key == pathType);
        if (selectedPathType == null)
            selectedPathType = CraftingPathItemSource.First();
        if (selectedPathType == null) return;
        SelectedCraftingPathItem = selectedPathType;
    }


    /// <summary>
    /// Pen types are matched by their string key. If the item source is empty, the current pen
    /// selection is left as it was.
    /// </summary>
    void SetSelectedCraftingPenType(string penType)
    {
        var selectedPen = CraftingPathPenItemSource.FindFirst(x => x.Key == penType);
        if (selectedPen == null)
            selectedPen = CraftingPathPenItemSource.FirstOrDefault();
        if (selectedPen == null) return;
        SelectedCraftingPathPenItem = selectedPen;
    }


    void SetSelectedGuideColor(CraftingGuideColor guideColor)
    {
        // GuideColor keeps the requested value even when the lookup below falls back to the first
        // list item.
        GuideColor = guideColor;
        var selectedColor = CraftingGuideColorItemSource.FindFirst(x => x.Key == guideColor);
        if (selectedColor == null)
            selectedColor = CraftingGuideColorItemSource.First();
        if (selectedColor == null) return;
        SelectedCraftingPathColourItem = selectedColor;
    }


    /// <summary>
    /// Each document getter returns a pair: Item1 is the mixed-value state and Item2 is the value,
    /// or null when there is none. Missing values fall back to black stroke, 1 mm width, 3 mm cut
    /// and gap lengths, 0.5 opacity, white fill and material, and no guide colour. Several getters
    /// are called more than once.
    /// </summary>
    internal bool GetCraftingPathSettings()
    {
        CraftingPathName = CraftingDocument.GetSelectedPathName();
        (bool hasOnlyRootChild, SelectedPathProperties selectedPathProperties) = CraftingDocument.GetSelectedPathProperties();
        HasMixedPathTypes = selectedPathProperties.PathTypeState == PathPropertyState.HasMixedValues;
        PathType = selectedPathProperties.PathType;
        SetSelectedCraftingPathType(PathType);
        // Passes SelectedCraftingPathItem.Key rather than PathType, so if the path type had no
        // matching list item, the header follows the fallback item. For that reason
        // SetSelectedCraftingPathType must run first.
        SelectedDropDown(SelectedCraftingPathItem.Key);
        HasMixedPenTypes = selectedPathProperties.PenTypeState == PathPropertyState.HasMixedValues;
        PenType = selectedPathProperties.PenType;
        SetSelectedCraftingPenType(PenType);
        HasMixedStrokeColors = (CraftingDocument.GetSelectedPathStrokeColor().Item1 == PathPropertyState.HasMixedValues);
        HasStrokeColor = CraftingDocument.GetSelectedPathStrokeColor().Item2.HasValue;
        HasStrokeSize = CraftingDocument.GetSelectedPathStrokeColor().Item2.HasValue;
        // A missing stroke colour becomes RGB 0,0,0, and its Hex string is parsed by
        // Color.FromArgb.
        CraftingDocumentRGB? strokeColorOrNull = CraftingDocument.GetSelectedPathStrokeColor().Item2;
        if (!strokeColorOrNull.HasValue) strokeColorOrNull = new CraftingDocumentRGB() { r = 0, g = 0, b = 0 };
        StrokeColor = Color.FromArgb(strokeColorOrNull.Value.Hex);
        HasMixedStrokeWidths = (CraftingDocument.GetSelectedPathStrokeWidth().Item1 == PathPropertyState.HasMixedValues);
        float? strokeWidth = CraftingDocument.GetSelectedPathStrokeWidth().Item2;
        if (!strokeWidth.HasValue) strokeWidth = 1;
        StrokeWidthInMm = strokeWidth.Value;
        HasMixedStrokeCutLengths = (CraftingDocument.GetSelectedPathStrokeCutLength().Item1 == PathPropertyState.HasMixedValues);
        float? strokeCutLength = CraftingDocument.GetSelectedPathStrokeCutLength().Item2;
        if (!strokeCutLength.HasValue)
        {
            strokeCutLength = 3;
        }
        StrokeCutLengthInMm = strokeCutLength.Value;
        HasMixedStrokeGapLengths = (CraftingDocument.GetSelectedPathStrokeGapLength().Item1 == PathPropertyState.HasMixedValues);
        float? strokeGapLength = CraftingDocument.GetSelectedPathStrokeGapLength().Item2;
        if (!strokeGapLength.HasValue)
        {
            strokeGapLength = 3;
        }
        StrokeGapLengthInMm = strokeGapLength.Value;
        // For opacity only the value is read. No mixed-state flag is set from Item1.
        float? pathGuideOpacity = CraftingDocument.GetSelectedPathStrokeOpacity().Item2;
        if (!pathGuideOpacity.HasValue) pathGuideOpacity = 0.5f;
        PathGuideOpacity = pathGuideOpacity.Value;
        HasMixedFillColors = (CraftingDocument.GetSelectedPathFillColor().Item1 == PathPropertyState.HasMixedValues);
        HasFillColor = CraftingDocument.GetSelectedPathFillColor().Item2.HasValue;
        CraftingDocumentRGB? selectedFillColor = CraftingDocument.GetSelectedPathFillColor().Item2;
        if (!selectedFillColor.HasValue) selectedFillColor = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
        FillColor = Color.FromArgb(selectedFillColor.Value.Hex);
        HasMixedGuideColors = (CraftingDocument.GetSelectedPathGuideColor().Item1 == PathPropertyState.HasMixedValues);
        CraftingGuideColor? guideColor = CraftingDocument.GetSelectedPathGuideColor().Item2;
        if (!guideColor.HasValue) guideColor = CraftingGuideColor.NoGuideColor;
        SetSelectedGuideColor(guideColor.Value);
        HasMixedMaterialColors = (CraftingDocument.GetSelectedPathMaterialColor().Item1 == PathPropertyState.HasMixedValues);
        CraftingDocumentRGB? selectedMaterialColor = CraftingDocument.GetSelectedPathMaterialColor().Item2;
        if (!selectedMaterialColor.HasValue) selectedMaterialColor = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
        MaterialColor = Color.FromArgb(selectedMaterialColor.Value.Hex);

        // When the selection reports only a root child, the lettering defaults are applied after,
        // and on top of, the values assigned above.
        if (hasOnlyRootChild)
            SetDefaultLetteringPathProperties();
        // Runs last, once every property above has been assigned.
        BumpSelectedCraftingPathType();
        return true;
    }
    #endregion

    #region EditPanel Path
    public string? CraftingPathName { get => _craftingPathName; set => SetProperty(ref _craftingPathName, value); }
    public string? EditPanelHeader { get => _editPanelHeader; set => SetProperty(ref _editPanelHeader, value); }
    public string? PathTabIcon { get => _pathTabIcon; set => SetProperty(ref _pathTabIcon, value); }

    /// <summary>
    /// With mixed path types, the generic path header and the mixed-types help id are used, and
    /// PathTabIcon keeps its previous value.
    /// </summary>
    internal void SelectedDropDown(CraftingPathType craftingPathType)
    {
        if (HasMixedPathTypes)
        {
            PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_mixed_types;
            EditPanelHeader = _i18n.GetString2(common_label_path, "Path", null);
            return;
        }

        switch (craftingPathType)
        {
            // Path types not listed below return without touching the header, icon or help id, so
            // the values from the previous selection stay in place.
            default:
                return;
            case CraftingPathType.Print:
                PathTabIcon = FontIcons.Tab_path_print;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_print, "Path - Print", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_print;
                break;
            case CraftingPathType.Pen:
                PathTabIcon = FontIcons.Tab_path_pen;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_pen, "Path - Pen", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_pen;
                break;
            case CraftingPathType.Cut:
                PathTabIcon = FontIcons.Tab_path_cut;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_cut, "Path - Cut", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_cut;
                break;
            case CraftingPathType.PerforatedCut:
                PathTabIcon = FontIcons.Tab_path_perforated_cut;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_perforated, "Path - Perforated", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_perforated_cut;
                break;
            case CraftingPathType.Score:
                PathTabIcon = FontIcons.Tab_path_score; 
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_score, "Path - Score", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_score;
                break;
            case CraftingPathType.Engrave:
                PathTabIcon = FontIcons.Tab_path_engrave;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_engrave, "Path - Engrave", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_engrave;
                break;
            case CraftingPathType.Deboss:
                PathTabIcon = FontIcons.Tab_path_deboss;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_deboss, "Path - Deboss", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_deboss;
                break;
            case CraftingPathType.Guide:
                PathTabIcon = FontIcons.Tab_path_guide;
                EditPanelHeader = _i18n.GetString2(crafting_project_path_header_path_guide, "Path - Guide", null);
                PathTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_label_path_title_guide;
                break;
        }
    }

    /// <summary>
    /// Fill-mat multiply mode is left first. The add-undo function is captured before
    /// CloneElementsBeforeMutation snapshots the elements, and InsertLines then mutates the
    /// document. On success, preUndo runs, both counters increase, and the filmstrip and save path
    /// are refreshed.
    /// </summary>
    private void OnInsertLine(bool isHorizontalNotVertical)
    {
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat) DisableMultiplyMode();

        var preUndo = CraftingDocument.MakeAddPreUndoFunction();
        (Action preMutationUndo, int oldElementCount)? fOldElementCount = default;
        try
        {
            fOldElementCount = CraftingDocument.CloneElementsBeforeMutation();
            if (InsertLines(isHorizontalNotVertical))
            {
                preUndo();
                SvgElementCounter++;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM();
                return;
            }
        }
        catch (Exception) { }
        // Reached when InsertLines returns false or throws, since exceptions are swallowed above.
        // The snapshot's undo restores the elements. If CloneElementsBeforeMutation itself threw,
        // no snapshot exists and nothing is rolled back.
        if (fOldElementCount.HasValue) fOldElementCount.Value.preMutationUndo();
    }
    #endregion

    #region PDF save

    /// <summary>
    /// The 19 mm margin sits at the bottom in portrait and on the right in landscape. The other
    /// sides are 9 mm.
    /// </summary>
    private static (float left, float top, float right, float bottom) marginInMm_Portrait => (9f, 9f, 9f, 19f);
    private static (float left, float top, float right, float bottom) marginInMm_Landscape => (9f, 9f, 19f, 9f);

    /// <summary>
    /// Page size and the content rectangle are converted from millimetres to PDF points. For a
    /// portrait 210 by 297 mm page: width ≈ 595.3 pt, left margin 9 mm ≈ 25.5 pt, right edge at 201
    /// mm ≈ 569.8 pt, bottom edge at 278 mm ≈ 788.0 pt. The margins come back as a nullable tuple
    /// but are always set here.
    /// </summary>
    internal static (Stream stream, (float left, float top, float right, float bottom)? marginInMmOrNot) CreatePdfAsStream(float widthInMm, float heightInMm, bool isPortraitNotLandscape, IEnumerable<ICraftingDocumentElement> printingElements, II18n i18n)
    {
        // One inch is 25.4 mm and 72 PDF points, so mm / 25.4 * 72 gives points.
        float MmToPdfU(float mm) => (float)(mm / 25.4 * /* pdf units: */72);

        // The same value serves as the PDF raster DPI and as the numerator of the per-millimetre
        // canvas scale below.
        float dpi = DefaultCanvasSizeMM;
        var marginInMm = isPortraitNotLandscape ? marginInMm_Portrait : marginInMm_Landscape;
        (float widthPdfU, float heightPdfU) = (MmToPdfU(widthInMm), MmToPdfU(heightInMm));
        var rect = new SKRect()
        {
            Left = MmToPdfU(marginInMm.left),
            Top = MmToPdfU(marginInMm.top),
            Right = MmToPdfU(widthInMm - marginInMm.right),
            Bottom = MmToPdfU(heightInMm - marginInMm.bottom),
        };

        // The stream is not disposed here. It is handed to the caller, who owns it.
        var stream = new MemoryStream();
        SKDocumentPdfMetadata metadata = new()
        {
            RasterDpi = dpi,
            Producer = i18n.GetString2(crafting_pdf_metadata_producer, "quasaBex application", null),
            Creation = DateTime.Now
        };
        using (SKDocument document = SKDocument.CreatePdf(stream, metadata))
        {
            using (SKCanvas? canvas = document.BeginPage(
                width: widthPdfU,
                height: heightPdfU,
                rect
                ))
            {
                // Scales by dpi / 25.4 on both axes. Elements and the corner markers are then
                // drawn in millimetre coordinates inside that scaled space.
                canvas.SetMatrix(SKMatrix.CreateScale(dpi / 25.4f, dpi / 25.4f));

                // Both unit conversions are identity functions, so element coordinates reach the
                // drawing code unchanged.
                var uc = new CraftingDocumentNS.CanvasDrawParams()
                {
                    IsAntialiased = true,
                    UnitConversion = (DocumentUnitToPatternUnit: (float x) => x, PatternUnitToDocumentUnit: (float x) => x)
                };

                // Each element is paired with its total matrix, so it is drawn with its full
                // accumulated transform.
                CraftingExtensions.DrawElements(
                    printingElements.Select(x => (x, x.GetTotalMatrix())),
                    canvas,
                    uc);



                // The markers are drawn after the elements so that they paint over any content
                // beneath them.
                DrawPrintCornerMarkers(canvas, widthInMm, heightInMm, isPortraitNotLandscape);
            }
            // finish the page
            document.EndPage();
            // finish the document
            document.Close();
        }
        // Rewound so that the caller reads the PDF from its first byte.
        stream.Seek(0, SeekOrigin.Begin);
        return (stream, marginInMm);
    }

    /// <summary>
    /// Places four L-shaped markers 10 mm in from the page edges, using 20 mm on the bottom in
    /// portrait and on the right in landscape, in line with the wider margin. For a 210 by 297 mm
    /// portrait page: right() = 200 and bottom() = 277. Each arm runs from 1 mm outside the corner
    /// point to 10 mm inside it, 11 mm in total.
    /// </summary>
    private static void DrawPrintCornerMarkers(SKCanvas canvas, float width, float height, bool isPortraitNotLandscape)
    {
        float left() => isPortraitNotLandscape ? (float)10 : (float)10;
        float top() => isPortraitNotLandscape ? (float)10 : (float)10;
        float right() => isPortraitNotLandscape ? (float)(width - 10) : (float)(width - 20);
        float bottom() => isPortraitNotLandscape ? (float)(height - 20) : (float)(height - 10);

        SKPaint paint = new()
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = 0.5f
        };
        // For the top left this gives a horizontal arm from x 9 to 20 at y 9, and a vertical arm
        // from y 9 to 20.
        float startX = left() - 1f;
        float endX = left() + 10;
        float startY = top() - 1;
        float endY = top() + 10;
        // Top left
        canvas.DrawLine(startX, startY, endX, startY, paint);
        canvas.DrawLine(startX, startY, startX, endY, paint);
        {
            // A small filled triangle placed 13 to 16 mm right of startX, with its point 3 mm
            // down. Only the top-left corner gets it, which sets that corner apart from the other
            // three.
            var point1 = new SKPoint((float)startX + 13, startY);
            var point2 = new SKPoint((float)startX + 13, startY + 3);
            var point3 = new SKPoint((float)startX + 16, startY);
            var path = new SKPath();
            path.MoveTo(point1);
            path.LineTo(point2);
            path.LineTo(point3);
            path.Close();
            var paint2 = new SKPaint();
            paint2.Style = SKPaintStyle.Fill;
            paint2.Color = SKColors.Black;
            canvas.DrawPath(path, paint2);
        }

        // Top right
        startX = right() + 1f;
        // The top-right corner reuses startY and endY from the top left, with its horizontal arm
        // pointing inward, for example from 201 to 190.
        endX = right() - 10;
        canvas.DrawLine(startX, startY, endX, startY, paint);
        canvas.DrawLine(startX, startY, startX, endY, paint);

        // Bottom left
        startX = left() - 1f;
        endX = left() + 10;
        // Bottom corners start 1 mm below bottom() and run 10 mm upward, for example from 278 to
        // 267 on the portrait A4 page.
        startY = bottom() + 1f;
        endY = bottom() - 10;
        canvas.DrawLine(startX, startY, endX, startY, paint);
        canvas.DrawLine(startX, startY, startX, endY, paint);

        // Bottom right
        startX = right() + 1f;
        // The bottom-right corner reuses the bottom-left startY and endY.
        endX = right() - 10;
        canvas.DrawLine(startX, startY, endX, startY, paint);
        canvas.DrawLine(startX, startY, startX, endY, paint);
    }

    #endregion
    #region CanvasCommonObject
    private CraftingEncryptionHelper EncryptionHelper { get; set; }

    /// <summary>
    /// Every assignment raises notifications for the dependent capability properties, so bindings
    /// re-query CraftingDocument. The value is not compared with the old one, and no notification
    /// is raised for HasSelection itself.
    /// </summary>
    public bool HasSelection
    {
        get => _hasSelection;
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
    /// Evaluated against the document on every read. Nothing is cached.
    /// </summary>
    public bool CanMoveForward => CraftingDocument.CanMoveElements(moveTowardsFront: true);
    public bool CanMoveBackward => CraftingDocument.CanMoveElements(moveTowardsFront: false);

    public bool CanPaste => _recentFiles.CanPaste();

    public bool CanAlign => CraftingDocument.CanAlign();

    public bool CanGroupEnabled => CraftingDocument.CanGroup();

    public bool CanDetachEnabled => CraftingDocument.CanDetach();

    public bool CanUngroupEnabled => CraftingDocument.CanUngroup();

    /// <summary>
    /// Notifies on every assignment, including when the value is unchanged.
    /// </summary>
    public bool CanUpdateTopmenu
    {
        get => _canUpdateTopmenu;
        set
        {
            _canUpdateTopmenu = value;
            OnPropertyChanged(nameof(CanUpdateTopmenu));
        }
    }

    public bool hasElements => CraftingDocument.Elements.Any();

    public bool canWeld => CraftingDocument.CanWeldSelectedPaths();

    public bool CanCombine => CraftingDocument.CanCombine();

    public bool CanUnCombine => CraftingDocument.CanUncombine();

    public CraftingSelectionEnum CraftingSelectionState { get => _craftingSelectionState; private set => SetProperty(ref _craftingSelectionState, value); }

    /// <summary>
    /// The getter builds a new Command on each read.
    /// </summary>
    public ICommand SelectItemCommand => new Command<object>(OnSelectItemCommand);

    public ICommand SelectGroupItemCommand => new Command<object>(OnSelectGroupItemCommand);

    internal void OnSelectNone()
    {
        // The counter increases only when the document reports that the selection actually
        // changed.
        if (CraftingDocument.SetSelectedNone()) SelectedSvgElementCounter++;
    }

    internal void OnMultipleselect()
    {
        // Runs the toolbar command with the first selection tool item. First throws if that source
        // is empty.
        ToolbarSelectedItemCommand.Execute(SelectionToolgroupItemSource.First());
    }

    internal void OnSelectAll()
    {
        if (CraftingDocument.SetSelectedAll()) SelectedSvgElementCounter++;
    }

    internal void Setselected(CraftingDocumentNS.ICraftingDocumentElement selectedSvgElement)
    {
        if (CraftingDocument.SetSelected(selectedSvgElement)) SelectedSvgElementCounter++;
    }

    internal void OnZoomIn() => PointerWheelZoomIn();

    internal void OnZoomOut() => PointerWheelZoomOut();

    internal void OnZoomToCanvas() => ZoomToCanvas();

    internal void OnZoomToSelection() => ZoomToSelection();

    /// <summary>
    /// Toggles between box-select and default touch mode. It returns true when box-select is now
    /// active.
    /// </summary>
    internal bool SetBoxSelectMode()
    {
        if (CraftingTouchMode == CraftingTouchMode.boxSelect)
        {
            CraftingTouchMode = CraftingTouchMode.@default;
            return false;
        }
        else
        {
            CraftingTouchMode = CraftingTouchMode.boxSelect;
            return true;
        }
    }

    /// <summary>
    /// Unlike SetBoxSelectMode, this always turns box-select on and never toggles it off.
    /// </summary>
    internal void OnBoxSelect()
    {
        CraftingTouchMode = CraftingTouchMode.boxSelect;
    }

    private void SetSelectedElement(CraftingDocumentNS.ICraftingDocumentElement? elementOrNull, bool isMultipleSelection)
    {
        ICraftingDocumentElement? svgElementOrNull = elementOrNull;
        if (CraftingDocument.SetSelectedElement(svgElementOrNull, isMultipleSelection))
            SelectedSvgElementCounter++;
    }

    private void OnSelectItemCommand(object svgElement)
    {
        // The toolbar selection is cleared first. An argument that is not a document element
        // becomes null before it reaches SetSelectedElement.
        SelectedToolbarItem = null;
        SetSelectedElement(svgElement as CraftingDocumentNS.ICraftingDocumentElement, IsMultipleSelection);
    }

    /// <summary>
    /// Only filmstrip headers are handled, and any other argument returns early. After the group's
    /// expansion is toggled, its own element row is shown only while collapsed, and its direct
    /// children's rows only while expanded. Entries that are not FilmStripCraftingElement are left
    /// untouched.
    /// </summary>
    private void OnSelectGroupItemCommand(object? selectedElement)
    {
        CraftingDocumentNS.ICraftingDocumentElement? svgElement = null;
        if (selectedElement is FilmStripCraftingHeader filmStripCraftingHeader)
        {
            svgElement = filmStripCraftingHeader.CraftingElement;
        }

        if (svgElement == null) return;

        svgElement.SetGroupExpanded();
        foreach (var pt in this.FilmStrip)
        {
            var f = pt as FilmStripCraftingElement;
            if (f != null)
            {
                if (f.CraftingElement.Equals(svgElement)) f.IsVisible = !svgElement.IsGroupExpanded();
                if (f.CraftingElement.Parent.Equals(svgElement)) pt.IsVisible = svgElement.IsGroupExpanded();
            }
        }
    }
    #endregion
}
