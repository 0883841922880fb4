/*
 * Handles arrival on and departure from the crafting machine canvas page, and holds the
 * multiply-panel settings. OnNavigatedTo attaches the top menu, the clipboard listener and the
 * quasaBex handlers. It then reads the navigation parameters: a ShouldOpenFile request is sent on
 * to an image or PDF wizard, and result keys coming back from other pages insert designs, shapes,
 * borders or images into CraftingDocument, change the default machine, fill the mat, or open the
 * crafting project page. Most insert paths capture an undo function and an element clone before
 * changing the document, and several call the clone's action on failure. They finish by bumping
 * the element counters and calling Update_PopulateFilmstrip_SaveCCM. The multiply region exposes
 * the current multiply mode, the views each mode makes visible, and mirror flags kept in
 * preferences.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CraftingDocumentNS;
using CraftingDocumentNS.ComplexClassicGCode;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Pages.Crafting;
using EmbroideryApp.PageServices;
using EmbroideryApp.Services;
using EmbroideryApp.Views.Shared;
using quasaBex.App.Shared.Services;
using quasaBex.Crafting.Document;
using SkiaSharp;
using System.Text;
using EmbroideryApp.Utilities;
using LanguageKeys = EmbroideryApp.Services.LanguageKeys;
using static System.Net.Mime.MediaTypeNames;
using EmbroideryApp.Enums;
using EmbroideryApp.Controls;
using SkiaSharp.Extended;
using Button = Microsoft.Maui.Controls.Button;
using System;
using CraftingDocumentNS.ImageAlgorithms;
using EmbroideryApp.Helpful_Classes;
using EmbroideryApp.Views.HelpView;
using System.Data;
using Microsoft.UI.Xaml.Input;
using System.ComponentModel.Design;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using ColorPicker;
using Mopups.Services;
using Mopups.PreBaked.PopupActions;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Detaches what OnNavigatedTo attached: top menu, quasaBex design and font handlers, wheel
    /// gestures and, except on Mac Catalyst, the clipboard listener. The platform check must match
    /// the one in OnNavigatedTo so the handler is removed only where it was added.
    /// </summary>
    public async Task OnNavigatedFrom(NavigationType navigationType)
    {
        // Pairs with the "attachTopMenu" message that OnNavigatedTo sends first, so the shared top
        // menu is only wired while this page is shown.
        WeakReferenceMessenger.Default.Send<string>("detachTopMenu");
        // Handlers are removed by a key made from the class name plus a constant suffix, one key
        // for design files and one for library fonts.
        _quasaBexMsgHandler.UnhookQuasaBexDesignsMessages(nameof(CraftingMachineCanvasPageViewModel) + QuasaBexConstants.FILE);
        _quasaBexMsgHandler.UnhookQuasaBexLibFontMessages(nameof(CraftingMachineCanvasPageViewModel) + QuasaBexConstants.FONTS);
        UnbindPointerWheelGestures();
        if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            Clipboard.ClipboardContentChanged -= OnClipboardContentChanged;
        }
    }


    /// <summary>
    /// Raises change notifications for the four unit-related properties so bindings re-read them.
    /// OnNavigatedTo calls this as its last step, except on branches that return early.
    /// </summary>
    public void BumpMeasurementUnits()
    {
        OnPropertyChanged(nameof(MeasurementUnits));
        OnPropertyChanged(nameof(MeasurementUnitsCrafting));
        OnPropertyChanged(nameof(UseInch));
        OnPropertyChanged(nameof(UseMm));
    }

    /// <summary>
    /// Clipboard listener attached in OnNavigatedTo on every platform except Mac Catalyst; it only
    /// logs the UTC time of the change.
    /// </summary>
    private void OnClipboardContentChanged(object? sender, EventArgs e)
    {
        Console.WriteLine($"Last clipboard change at {DateTime.UtcNow:T}");
    }

    private void BindPointerWheelGestures()
    {
    }

    private void UnbindPointerWheelGestures()
    {
    }

    /// <summary>
    /// Sets a fixed zoom step rather than adding to the current zoom: each wheel step asks for 110
    /// percent.
    /// </summary>
    private void PointerWheelZoomIn()
    {
        ZoomByPercentage = 100.0f + 10.0f;
    }

    private void PointerWheelZoomOut()
    {
        // Inverse of the zoom-in step: 100 / 110 * 100 ≈ 90.91 percent, so one step in followed by
        // one step out returns to the same scale (1.1 × 0.9091 ≈ 1).
        ZoomByPercentage = 100.0f / (100.0f + 10.0f) * 100.0f;
    }


    /// <summary>
    /// Delegates to the canvas page when one is attached; with no page, the null-conditional call
    /// does nothing.
    /// </summary>
    private void ZoomToCanvas()
    {
        _canvasPage?.ZoomToCanvas();
    }

    private void ZoomToSelection()
    {
        _canvasPage?.ZoomToSelection();
    }


    /// <summary>
    /// Registers a handler for string messages on the default messenger that reacts only to
    /// "MeasurementChanged". The toolkit messenger throws if the same recipient registers twice for
    /// one message type, and the empty catch makes such a repeat call keep the first handler
    /// without error.
    /// </summary>
    private void SetDefaultGridSize()
    {
        try
        {
            WeakReferenceMessenger.Default.Register<string>(this, ((recipient, message) =>
            {
                if(message == "MeasurementChanged")
                {
                    // Picks the grid size from the current unit system, stores it in GridSizeInMm,
                    // and then persists it under "GridMeasurement".
                    if(MeasurementUnits == MeasurementUnitsEnum.Imperial)
                        GridSizeInMm = (float)10;
                    else
                        GridSizeInMm = (float)(12.7);

                    _preferences.Set("GridMeasurement", GridSizeInMm);
                }
            }
             ));
        }
        catch (Exception)
        {

        }
    }


    /// <summary>
    /// Runs each time the page is shown. The parameter checks after the ShouldOpenFile test are
    /// independent ifs, so one navigation can carry several results; any branch that returns also
    /// skips the later checks and BumpMeasurementUnits.
    /// </summary>
    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        WeakReferenceMessenger.Default.Send<string>("attachTopMenu");
        // Clears any top toolbar selection carried over from an earlier visit before the menu is
        // re-enabled.
        IsAnyTopToolbarItemSelected = false;

        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            IsAnyTopToolbarItemSelected = false;
           // On Mac Catalyst the top menu is re-enabled through MessagingCenter with a (bool, int)
           // payload.
           MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (true, 1));
        }

        if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            Clipboard.ClipboardContentChanged += OnClipboardContentChanged;
        }


        // Gesture binding and the quasaBex hooks are undone in OnNavigatedFrom, so each visit adds
        // and removes them once.
        BindPointerWheelGestures();

        _quasaBexMsgHandler.HookQuasaBexDesignsMessages(this, "CraftingMachineCanvasPage", parameters, MsgQuasaBexDesignHandler);
        _quasaBexMsgHandler.HookQuasaBexLibFontMessages(this, "CraftingMachineCanvasPage", parameters, MsgQuasaBexLibFontHandler);


        // Only the key's presence is tested, not its value. The file details are read with
        // TryGetValue, so a missing entry leaves null or the enum default, and Type then takes the
        // image-wizard branch unless it is PDF.
        if (parameters.ContainsKey("ShouldOpenFile"))
        {
             parameters.TryGetValue("FileName", out string? FileName);
             parameters.TryGetValue("FileBytes", out byte[]? FileBytes);
             parameters.TryGetValue("Type", out InsertImageFileType Type);
             parameters.TryGetValue("FilePath", out string? FilePath);
             // The flag stays true only while the wizard navigation is awaited and is cleared
             // afterwards.
             IsRedirectedtoImageWizard = true;
            if (Type == InsertImageFileType.PDF)
            {
                // PDF files go to the PDF wizard, which also receives FilePath; other types go to
                // the image wizard without it. Both are told the insert starts from the home page.
                await  _navigation.NavigateAsync("InsertPDFWizard", new Dictionary<string, object>
                    {
                        { "InsertingImageFromHomePage" , true },
                        { "FileName", FileName! },
                        { "FileBytes", FileBytes! },
                        { "Type", Type },
                        { "FilePath", FilePath! }
                    });
            }
            else
            {
                await _navigation.NavigateAsync(nameof(InsertImageWizardPage), new Dictionary<string, object>
                    {
                        { "InsertingImageFromHomePage" , true },
                        { "FileName", FileName! },
                        { "FileBytes", FileBytes! },
                        { "Type", Type }
                    });
            }
            IsRedirectedtoImageWizard = false;
            // Returning skips every result key below and the final BumpMeasurementUnits call.
            return;
        }
        else
        {
            // A colour-settings result from the prepare-project flow opens the crafting project
            // page with the current document, the chosen settings, the machine, and any custom
            // material settings.
            if (parameters.TryGetValue(PrepareProjectViewModel.ProjectResultKey, out CraftingMaterialColorSettings? result))
            {
                var cuttables = CraftingDocument.Elements
                            .Where<CraftingDocumentNS.ICraftingDocumentElement>((x => x is CraftingDocumentNS.ICraftingElementLeaf))
                            .Select<CraftingDocumentNS.ICraftingDocumentElement, CraftingDocumentNS.ICraftingElementLeaf>(x => x as CraftingDocumentNS.ICraftingElementLeaf)
                            .Where(x => x.Usage == CraftingDocumentNS.CraftingUsage.CutPath)
                            ;
                parameters.TryGetValue(PrepareProjectViewModel.CustomSettingsKey, out List<CraftingMaterialSettings>? CustomSettings);
                // The "IsNextPageLoaded" preference is reset to false before navigating.
                _preferences.Set("IsNextPageLoaded", false);
                await _navigation.NavigateAsync("CraftingProject",
                    new Dictionary<string, object>
                    {
                       { "OriginalCraftingDocument", _craftingDocument! },
                       { "CraftingMaterialColorSettings", result! },
                       { "CraftingMachineKey", _craftingProjectMachine! },
                       { "CustomSettingsKey", CustomSettings! }
                    });
            }
            if (parameters.TryGetValue("NewMachineResultKey", out CraftingMachinesItem? NewMachine))
            {
                // A machine chosen on another page becomes the default machine.
                _craftingMachinesService.SetDefaultMachine(NewMachine);
            }

            if (parameters.TryGetValue(PrepareProjectViewModel.FillMatResultKey, out string? SelectedMat))
            {
                // State is saved before the selected mat is applied, and the item count is
                // recalculated afterwards for the new mat.
                SaveState();
                UpdateSelectedMat(SelectedMat!);
                CalCulateNumberofItemsInMat();
            }

            if (parameters.TryGetValue((DesignsAndShapesPopUpViewModel.DesignsResultKey), out DesignAndShapeCategory? Designcategory))
            {
                // The design is looked up by matching the selected item name against the sample
                // items. If there is no match or no file path, the method returns and skips the
                // later keys.
                var FunctionalDesign = _craftingSamplesService.EnumerateItems().FirstOrDefault(x => x.ItemName == Designcategory?.SelectedItem);
                if (FunctionalDesign == null) return;
                var FileName = FunctionalDesign.ItemFilePath;
                if (FileName == null) return;
                var NewFolderPath = _craftingSamplesService.FolderPath;
                FileName = FunctionalDesign.ItemFilePath;

                // Here the undo function is captured first but invoked only after InsertCCMFile
                // succeeds. On failure, the first element of the clone pair is invoked instead and
                // the method returns.
                Action func = CraftingDocument.MakeAddPreUndoFunction();
                var Clone = CraftingDocument.CloneElementsBeforeMutation();
                if (!InsertCCMFile(FileName!))
                {
                    Clone.Item1(); return;
                }
                func();
                SvgElementCounter++;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM(false);

                // Inserting content while in fill-mat multiply mode switches multiply mode off;
                // the shape and common-shape branches below do the same.
                if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
                    DisableMultiplyMode();
            }

            if (parameters.TryGetValue((DesignsAndShapesPopUpViewModel.ShapesResultKey), out DesignAndShapeCategory? ShapeSelection))
            {
                // A shapes result with no item selected ends the method here.
                if (!ShapeSelection!.ItemSelected) return;
                var FunctionalShape = _craftingSamplesService.EnumerateItems().FirstOrDefault(x => x.ItemName == ShapeSelection?.SelectedItem);
                if (FunctionalShape == null) return;
                // Unlike the design branch, the undo function here is invoked before the shape is
                // built and inserted.
                Action func = CraftingDocument.MakeAddPreUndoFunction();
                func();
                var Clone = CraftingDocument.CloneElementsBeforeMutation();

                List<CraftingDocumentNS.ICraftingDocumentElement> holder = new List<CraftingDocumentNS.ICraftingDocumentElement>();
                foreach (var item in FunctionalShape.SamplesPathData)
                {
                    // Each sample path becomes a cut path with a fixed material colour; all of
                    // them are collected so they can be scaled and placed as one group.
                    var ShapeSVG = CraftingDocumentNS.ElementFactory.CreateCutPathWithSvgPathData(item, new CraftingDocumentNS.CraftingDocumentRGB { r = 170, g = 129, b = 172 });
                    holder.Add(ShapeSVG);
                }
                var bounds = holder.CalculateTotalTransformedBounds() ?? SKRect.Empty;

                // Empty or degenerate bounds skip scaling, and the shape is then inserted at its
                // own centre unchanged.
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    float desiredWidthMm = 3.0f;   
                    float desiredHeightMm = 3.0f;

                    // Worked example: bounds of 100 × 50 give scaleX = 3 × 25.4 / 100 = 0.762 and
                    // scaleY = 76.2 / 50 = 1.524.
                    double scaleXToGetWidth = desiredWidthMm * 25.4 / bounds.Width;
                    double scaleYToGetHeight = desiredHeightMm * 25.4 / bounds.Height;

                    // Taking the smaller factor keeps the aspect ratio. With 0.762 from the
                    // example above, the group becomes 76.2 × 38.1, so neither side exceeds 76.2.
                    float finalScale = (float)Math.Min((float)scaleXToGetWidth, (float)scaleYToGetHeight);


                    // Only leaf elements are transformed; the uniform scale is applied around the
                    // origin of the document space.
                    foreach (var root in holder.Where(x => x.IsLeafNode()))
                    {
                        root.TransformElement(SKMatrix.CreateScale(finalScale, finalScale));
                    }

                    // Recompute bounds in document's coordinate space
                    bounds = holder.CalculateTotalTransformedBounds() ?? SKRect.Empty;
                }

                // The group is inserted centred on the midpoint of its scaled bounds.
                CraftingDocument.Insert(holder, (bounds.MidX, bounds.MidY));
                SvgElementCounter++;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM(false);

                if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
                    DisableMultiplyMode();
            }

            // Common-shape results are inserted only according to the IsBorderGrouped parameter.
            // If that key is missing, result4 is not inserted at all.
            if (parameters.TryGetValue(CommonShapesViewModel.NewShapesResultKey, out List<CraftingDocumentNS.ICraftingDocumentElement>? result4))
            {
                Action func = CraftingDocument.MakeAddPreUndoFunction();
                func();
                var Clone = CraftingDocument.CloneElementsBeforeMutation();
                // All placements below use the centre of the combined bounds of result4, so
                // ungrouped items keep their positions relative to each other.
                var bounds = result4.CalculateTotalTransformedBounds() ?? SKRect.Empty;


                if (parameters.TryGetValue("IsBorderGrouped", out bool IsBorderGrouped))
                {
                    if (IsBorderGrouped)
                    {
                        // Grouped: the whole list is inserted in one call.
                        CraftingDocument.Insert(result4, (bounds.MidX, bounds.MidY));
                    }
                    else

                        foreach (var ShapeBorder in result4)
                        {
                            // Ungrouped: each element is inserted on its own, all at the same
                            // shared centre.
                            CraftingDocument.Insert([ShapeBorder], (bounds.MidX, bounds.MidY));
                        }
                }

                // An accompanying document, if present, has its root children inserted centred on
                // that document's own element bounds. Its bounds replace the ones computed above.
                if (parameters.TryGetValue("CraftingDocument", out CraftingDocumentNS.ICraftingDocument? ExistingCraftDoc1))
                {
                    bounds = ExistingCraftDoc1!.Elements.CalculateTotalTransformedBounds() ?? SKRect.Empty;
                    CraftingDocument.Insert(ExistingCraftDoc1.RootElement.Children, (bounds.MidX, bounds.MidY));
                }

                SvgElementCounter++;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM(false);

                if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
                    DisableMultiplyMode();
            }
            if (parameters.TryGetValue("BorderSettings", out CraftingBorderSettings borderSettings))
            {
                // Top-menu updates are turned off before the border is built.
                CanUpdateTopmenu = false;
                // Builds a border around the current document from the returned settings; the
                // callback passed to CreateBorder is empty.
                new CraftingBorderAlgorithm()
                {
                    AddBorderMarginInMm = borderSettings!.AddBorderMarginInMm,
                    ExcludeHolesSwitch = borderSettings!.ExcludeHolesSwitch,
                    IsAddBorderGroupedToggled = borderSettings!.IsAddborderGroupedToggled,
                    IsRoundCorner = borderSettings!.IsRoundCornerSelected,
                    MaterialColorAsHexString = borderSettings!.MaterialColor.ToHex(),
                   Document = CraftingDocument,
                }
                         .CreateBorder(((Action? Func, bool IsBorderFirstItem) tuple) =>
                         {
                         })
                             ;
            }

            // This value is read as an object and cast to bool below; the else-if at the end
            // checks it for null before its cast.
            parameters.TryGetValue("InsertingImageFromHomePage", out object ISmageFromHomePage);
            if (parameters.TryGetValue("InsertImageResult", out InsertImageResult insertImage))
            {
                Action AddPreUndo;
                (Action action, int elementsCount) Clone;
                // From the home page a new empty document replaces the current one. Otherwise a
                // document passed in the parameters, if any, replaces it. In both cases the undo
                // function and clone are taken after the replacement, so they refer to the
                // document being edited.
                if ((bool)ISmageFromHomePage)
                {
                    CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
                    AddPreUndo = _craftingDocument.MakeAddPreUndoFunction();
                    Clone = CraftingDocument.CloneElementsBeforeMutation();
                }
                else
                {
                    if (parameters.TryGetValue("CraftingDocument", out object ExistingCraftingDoc)) { CraftingDocument = (CraftingDocumentNS.ICraftingDocument)ExistingCraftingDoc; }
                    AddPreUndo = _craftingDocument.MakeAddPreUndoFunction();
                    Clone = CraftingDocument.CloneElementsBeforeMutation();
                }
                // The insert mode picks one of three paths: background removal goes to EditImage,
                // PDF-and-cut imports pages and returns, and every other mode inserts the image
                // and then post-processes by mode.
                if (insertImage.InsertImage == SelectedInsertImageEnum.RemoveBackground)
                {
                    EditImage(insertImage);
                }
                else if (insertImage.InsertImage == SelectedInsertImageEnum.PDFAndCut)
                {
                   try
                    {
                        IsPDF = true;
                        var SVGElements = insertImage.SVGElements;
                        var pageToImport = insertImage.PageNumbers;
                        // Page numbers start at 1 and advance for every element, skipped or not.
                        // With three elements and PageNumbers {2}, only the second is imported.
                        int pagenumber = 1;
                        foreach (var item in SVGElements)
                        {
                            if (item.ToString() == "" || !pageToImport.Contains(pagenumber))
                            {
                                pagenumber = pagenumber+1;
                                continue;
                            } 
                            pagenumber = pagenumber + 1;
                            if (SVGElements.Count() > 0)
                            {
                                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(item.ToString()));
                                // Each page is parsed as UTF-8 SVG text at the DPI stored in
                                // preferences, or the default DPI.
                                var dpi = _preferences.GetDPIforSVGOrDefault();
                                CraftingDocument.InsertSVG(stream, insertImage.FileName, dpi);
                                SvgElementCounter++;
                                SelectedSvgElementCounter++;
                            }

                            // Each imported page is converted to cutting paths right away; when
                            // conversion fails, the clone's action is invoked and the loop moves
                            // on to the next page.
                            if (!await ConvertSelectedEmbeddedSvgsToCuttingPaths())
                            {
                                Clone.action();
                            }
                        }
                        if (!IsPDF)
                        {
                            Clone.action();
                        }
                        SvgElementCounter++;
                        SelectedSvgElementCounter++;
                        Update_PopulateFilmstrip_SaveCCM(false);
                    }
                    catch (Exception ex) 
                    {
                        Console.WriteLine("Error : " + ex.Message);
                    }
                    // The PDF path returns here, so it skips the shared AddPreUndo call below and
                    // BumpMeasurementUnits.
                    return;
                }
                else
                {
                    InsertImage(insertImage);
                    // The canvas size properties are refreshed from the document after the image
                    // is inserted.
                    SvgCanvasWidth = CraftingDocument.WidthInMm;
                    SvgCanvasHeight = CraftingDocument.HeightInMm;
                    switch (insertImage.InsertImage)
                    {
                        case SelectedInsertImageEnum.BackgroudnGuide:
                            {
                                // Background-guide mode only retags the selected image elements
                                // and needs no conversion.
                                CraftingDocument.SetSelectedImageElementsType(CraftingDocumentNS.CraftingUsage.BackgroundGuide);
                            }
                            break;
                        case SelectedInsertImageEnum.CutToPaths:
                            // When path extraction fails, the clone's action is invoked, the
                            // counters and filmstrip are updated, and the method returns without
                            // calling AddPreUndo.
                            if (!await ConvertSelectedEmbeddedSvgsToCuttingPaths())
                            {
                                Clone.action();
                                Action AddPreUndo1 = _craftingDocument.MakeAddPreUndoFunction();
                                SvgElementCounter++;
                                SelectedSvgElementCounter++;
                                Update_PopulateFilmstrip_SaveCCM(false);
                                return;
                            }
                            break;
                        case SelectedInsertImageEnum.PenToPaths:
                            {
                                var isCutResult = CraftingDocument.ConvertSelectedEmbeddedSvgsToPens();
                                // If no paths are found, the same rollback-and-refresh runs as for
                                // cut paths, and an alert is shown before returning.
                                if (isCutResult == CraftingDocumentNS.ExtractPathsStatus.NoPathsFound)
                                {
                                    Clone.action();
                                    SvgElementCounter++;
                                    SelectedSvgElementCounter++;
                                    Update_PopulateFilmstrip_SaveCCM(false);
                                    await _pageDialogService.DisplayAlertOnMainThreadAsync(
                                        _i18n.GetString2(LanguageKeys.crafting_convert_to_pen_paths, "Convert to Pen Paths"),
                                        _i18n.GetString2(
                                            LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found,
                                            "Unable to convert - no compatible paths found"
                                        ),
                                        _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK")
                                    );
                                    return;
                                }
                                else
                                {
                                    var firstOption = CraftingPathPenItemSource.FirstOrDefault();
                                    // The first pen option in the list is applied to all selected
                                    // paths. With an empty list the pen type is "" and the width
                                    // is 1.0.
                                    string penType = firstOption != null ? firstOption.Key : "";
                                    float penTypeWidth = firstOption?.PenWidth ?? 1.0f;
                                    CraftingDocument.SetSelectedPathsPenType(penType, penTypeWidth);
                                    // Each selected path's material colour is added to the
                                    // recently used colours.
                                    foreach (var strokeColors in CraftingDocument.SelectedObjects.Where(x => x is CraftingDocumentNS.ICraftingDocumentPathElement).Select<CraftingDocumentNS.ICraftingDocumentElement, CraftingDocumentNS.ICraftingDocumentPathElement>(x => x as CraftingDocumentNS.ICraftingDocumentPathElement)
                                            .Select<CraftingDocumentNS.ICraftingDocumentPathElement, CraftingDocumentNS.CraftingDocumentRGB>(x => x.MaterialColor))
                                    {
                                        _lastUsedColors.AddColor((strokeColors.r, strokeColors.g, strokeColors.b));
                                    }
                                }
                            }
                            break;
                        case SelectedInsertImageEnum.PrintAndCut:
                            // Print-and-cut builds a border from the result's border settings. A
                            // false return triggers the rollback-and-refresh and an early return.
                            if (new CraftingBorderAlgorithm()
                            {
                                AddBorderMarginInMm = insertImage.BorderSettings!.AddBorderMarginInMm,
                                ExcludeHolesSwitch = insertImage.BorderSettings!.ExcludeHolesSwitch,
                                IsAddBorderGroupedToggled = insertImage.BorderSettings!.IsAddborderGroupedToggled,
                                IsRoundCorner = insertImage.BorderSettings!.IsRoundCornerSelected,
                                MaterialColorAsHexString = insertImage.BorderSettings!.MaterialColor.ToHex(),
                                Document = CraftingDocument,
                            }
                         .CreateBorder(((Action? Func, bool IsBorderFirstItem) tuple) =>
                         {

                         })
                             == false)
                            {
                                Clone.action();
                                SvgElementCounter++;
                                SelectedSvgElementCounter++;
                                Update_PopulateFilmstrip_SaveCCM(false);
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Reached only when no branch above returned; the undo function captured before
                // the insert is invoked here.
                AddPreUndo();
                SvgElementCounter++;
                SelectedSvgElementCounter++;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else if (ISmageFromHomePage != null && (bool)ISmageFromHomePage)
            {
                // With no image result but a home-page flag set, the page returns home without
                // awaiting the task.
                GoBackToHome().FireAndForgetSafeAsync();
            }
        }

        BumpMeasurementUnits();
    }

    #region MIC 03 - Multiplying Settings
    /// <summary>
    /// Which sub-page of the multiply panel is shown; it starts on the selection page.
    /// </summary>
    [ObservableProperty]
    private MultiplyPanelPageNavigationEnum _multiplyPanelPageNavigation = MultiplyPanelPageNavigationEnum.MultiplySelection;

    /// <summary>
    /// Current multiply mode, starting at FillMat. Several insert branches in OnNavigatedTo check
    /// this value and leave multiply mode when it is FillMat.
    /// </summary>
    [ObservableProperty]
    [property: SavedSetting(false)]
    private MultiplySelectionEnum _multiplySelectionState = MultiplySelectionEnum.FillMat;

    private HelpView.ID _multiplyPanelSelectedHeaderHelpID = HelpView.ID.H210;
    /// <summary>
    /// The result of SetProperty is discarded; change notification still comes from SetProperty
    /// itself.
    /// </summary>
    public HelpView.ID MultiplyPanelSelectedHeaderHelpID { get { return _multiplyPanelSelectedHeaderHelpID; } set { _ = SetProperty(ref _multiplyPanelSelectedHeaderHelpID, value); } }

    [ObservableProperty]
    private bool _allowSelectionMode;


    /// <summary>
    /// Tiles mode shows both the horizontal and the vertical views; Horizontal or Vertical shows
    /// only its own view.
    /// </summary>
    public bool  HorizontalViewVisible
    {
        get
        {
            return MultiplySelectionState == MultiplySelectionEnum.Horizontal || MultiplySelectionState == MultiplySelectionEnum.Tiles;
        }
    }

    public bool VerticalViewVisible
    {
        get
        {
            return MultiplySelectionState == MultiplySelectionEnum.Vertical || MultiplySelectionState == MultiplySelectionEnum.Tiles;
        }
    }

    /// <summary>
    /// The fill-mat view is visible only in FillMat mode, so it never shows at the same time as the
    /// horizontal or vertical views.
    /// </summary>
    public bool FillMatViewVisible
    {
        get
        {
            return MultiplySelectionState == MultiplySelectionEnum.FillMat;
        }
    }

    
    private string _multiplyTitle;
    /// <summary>
    /// The setter is private, so only this class can change the title.
    /// </summary>
    public string MultiplyTitle { get => _multiplyTitle; private set => SetProperty(ref _multiplyTitle, value); }


    /// <summary>
    /// The getter reads the preference, not the document. The setter always saves the value to
    /// preferences and notifies, but it only touches the document when undo is enabled.
    /// </summary>
    public bool VerticalMirrorOn
    {
        get => _preferences.Get("VerticalMirrorOn", false);
        set
        {

            if (undoEnabled)
            {
                // An undo item is recorded only for a real change, so setting the same value again
                // adds no undo entry.
                if (VerticalMirrorOn != value)
                {
                    Action PreAction = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    // Create the undo item
                    PreAction();
                }
                // MultiplyProperties is read, one field is changed, and the whole value is
                // assigned back to the document.
                var Multiplyparams = CraftingDocument.MultiplyProperties;
                Multiplyparams.VerticalMirrorOn = value;
                CraftingDocument.MultiplyProperties = Multiplyparams;
            }
            _preferences.Set("VerticalMirrorOn", value);
            OnPropertyChanged(nameof(VerticalMirrorOn));
        }
    }

    /// <summary>
    /// Works like VerticalMirrorOn, but with its own preference key and the horizontal field of
    /// MultiplyProperties.
    /// </summary>
    public bool HorizontalMirrorOn
    {
        get => _preferences.Get("HorizontalMirrorOn", false); 
        set 
        {
            if (undoEnabled)
            {
                // As in the vertical setter, an undo item is recorded only when the value actually
                // changes.
                if (HorizontalMirrorOn != value)
                {
                    Action PreAction = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    // Create the undo item
                    PreAction();

                }
                var Multiplyparams = CraftingDocument.MultiplyProperties;
                Multiplyparams.HorizontalMirrorOn = value;
                CraftingDocument.MultiplyProperties = Multiplyparams;
            }
            _preferences.Set("HorizontalMirrorOn", value);
            OnPropertyChanged(nameof(HorizontalMirrorOn));
        }
    }

    #endregion


}
