/*
 * Handles navigation into and out of the crafting canvas page and applies any results that other
 * pages send back. OnNavigatedTo attaches the top menu, clipboard listener and message hooks, then
 * checks the parameter dictionary for one result key after another: a file to open, project
 * settings, a machine, a mat, designs, shapes, borders or an inserted image. Each result changes
 * the shared CraftingDocument, usually between an undo snapshot and a counter bump plus filmstrip
 * refresh. OnNavigatedFrom undoes the attach steps. Zoom helpers and multiply-panel visibility
 * properties sit alongside.
 */
using System.Reflection;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ICraftingDocument = CraftingDocumentNS.ICraftingDocument;
using CraftingDocument = CraftingDocumentNS.CraftingDocument;
using CraftingMachinesService = Cyvarix.Crafting.Services.CraftingMachinesService;

#nullable enable
namespace Cyvarix.Crafting.ViewModels {
public partial class CraftingMachineCanvasPageViewModel :
ViewModelBase, 
ISubMenuViewModel,
IHelpViewModel,
IToolbarViewModel,
ITopLeftBarViewModel,
ITopRightBarViewModel,
IZoomToolBarViewModel,
INavigationParameterReceiver,
INavigatedFrom, IMultiplyPanelPageViewModel  {

    #region Methods
    /// <summary>
    /// Loads a design stored as an embedded resource in the running assembly, looked up by its
    /// manifest resource name. It returns false when no such resource exists. The using declaration
    /// keeps the stream open until the stream overload has returned, and then disposes it.
    /// </summary>
    private bool InsertCCMFile(string filePath)
    {
        //Load
        var assembly = Assembly.GetExecutingAssembly();
        using var stream = assembly.GetManifestResourceStream(filePath);
        if (stream == null)
            return false;

        // Parsing and inserting happen in the stream overload; this method only finds and opens
        // the resource.
        return InsertCCMFile(stream);
    }

    /// <summary>
    /// Undoes what OnNavigatedTo set up: it detaches the top menu, unhooks both message handlers,
    /// unbinds the wheel gestures, and drops the clipboard subscription on the platforms that added
    /// it. Nothing in the body is awaited, so the returned task has already finished.
    /// </summary>
    public async Task OnNavigatedFrom(NavigationType navigationType)
        {
            WeakReferenceMessenger.Default.Send("detachTopMenu");
            _quasaBexMsgHandler.UnhookQuasaBexDesignsMessages(nameof(CraftingMachineCanvasPageViewModel) + QuasaBexConstants.FILE);
            _quasaBexMsgHandler.UnhookQuasaBexLibFontMessages(nameof(CraftingMachineCanvasPageViewModel) + QuasaBexConstants.FONTS);
            UnbindPointerWheelGestures();

            // The clipboard handler is only added off Mac Catalyst, so it is only removed off Mac
            // Catalyst, which keeps the add and remove calls paired.
            if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                Clipboard.ClipboardContentChanged -= OnClipboardContentChanged;
            }
        }
        
        /// <summary>
        /// Raises change notifications for all four unit-related properties so that bindings read
        /// them again, for instance after the measurement units change. OnNavigatedTo calls it as
        /// its last step.
        /// </summary>
        public void BumpMeasurementUnits() {
            OnPropertyChanged(nameof(MeasurementUnits));
            OnPropertyChanged(nameof(MeasurementUnitsCrafting));
            OnPropertyChanged(nameof(UseInch));
            OnPropertyChanged(nameof(UseMm));
        }

        /// <summary>
        /// Only logs the time of the clipboard change in UTC. It does not read the clipboard
        /// contents.
        /// </summary>
        private void OnClipboardContentChanged(object? sender, EventArgs e) {
            Console.WriteLine($"Last clipboard change at {DateTime.UtcNow:T}");
        }

        private void BindPointerWheelGestures() {
        }

        private void UnbindPointerWheelGestures() {
        }

        /// <summary>
        /// Sets a 110 percent zoom step, so each wheel notch enlarges the view by 10 percent.
        /// </summary>
        private void PointerWheelZoomIn() {
            ZoomByPercentage = 110;
        }

        private void PointerWheelZoomOut() {
            // 1/1.1 × 100 is about 90.91, the exact inverse of the zoom-in step: 1.1 × 0.9091 ≈ 1,
            // so one notch in followed by one notch out brings the view back to its earlier scale.
            ZoomByPercentage = 1/1.1f*100;
        }

        /// <summary>
        /// The null-conditional call does nothing when no canvas page is attached.
        /// </summary>
        private void ZoomToCanvas() {
            _canvasPage?.ZoomToCanvas();
        }

        private void ZoomToSelection() {
            _canvasPage?.ZoomToSelection();
        }

        /// <summary>
        /// Registers this view model with the weak-reference messenger for string messages. On
        /// "MeasurementChanged" it picks a grid size based on MeasurementUnits and saves it in
        /// preferences under "GridMeasurement". The toolkit throws if the same recipient registers
        /// twice for one message type; the catch absorbs that, so a second call leaves the first
        /// handler in place.
        /// </summary>
        private void SetDefaultGridSize() {
            try {
            WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) => {
                if (message == "MeasurementChanged") {
                    if (MeasurementUnits == MeasurementUnitsEnum.Imperial) {
                        GridSizeInMm = 10f;
                    }
                    else {
                        GridSizeInMm = 12.7f;
                    }
                    _preferences.Set("GridMeasurement", GridSizeInMm);
                }

            });}
            catch (Exception){

            }
        }


   

        #endregion

        /// <summary>
        /// Runs each time the page is shown. The parameters say which page sent the user back here
        /// and carry that page's result. The file-open branch, several guard returns and the PDF
        /// branch leave the method early, and then no later check runs, BumpMeasurementUnits
        /// included.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            // Pairs with "detachTopMenu" in OnNavigatedFrom.
            WeakReferenceMessenger.Default.Send("attachTopMenu");
            IsAnyTopToolbarItemSelected = false;
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                IsAnyTopToolbarItemSelected = false;
                // On Mac Catalyst the first top menu item is also enabled through MessagingCenter,
                // with the tuple (true, 1) giving the enabled flag and the index.
                MessagingCenter.Send<object, (bool isEnabled, int index)>(this, "EnableTopMenu", (true, 1));
            }
            

            if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            { 
                Clipboard.ClipboardContentChanged += OnClipboardContentChanged; 
            }

            BindPointerWheelGestures();
            // Both hooks get this page's parameters, so their handlers can act on design or font
            // results that arrive through navigation.
            _quasaBexMsgHandler.HookQuasaBexDesignsMessages(this, nameof(CraftingMachineCanvasPage), parameters, MsgQuasaBexDesignHandler);
            _quasaBexMsgHandler.HookQuasaBexLibFontMessages(this, nameof(CraftingMachineCanvasPage), parameters, MsgQuasaBexLibFontHandler);

            // Opening a file from the home page passes this view straight on to an import wizard.
            // A missing "Type" leaves _type at its default, and a missing value leaves its local
            // null, which is then passed on as it is.
            if (parameters.ContainsKey("ShouldOpenFile"))
            {
                parameters.TryGetValue("FileName", out string ? _fileName);
                parameters.TryGetValue("FileBytes", out byte[]? _fileBytes);
                parameters.TryGetValue("Type", out InsertImageFileType _type);
                parameters.TryGetValue("FilePath", out string? _filePath);
                // The flag is set only while the wizard navigation is awaited. It is cleared
                // afterwards, and the method returns without handling any other key.
                IsRedirectedtoImageWizard = true;
                // PDFs go to the PDF wizard, which also gets the file path. Every other type goes
                // to the image wizard, which does not.
                if (_type == InsertImageFileType.PDF)
                {
                    await _navigation.NavigateAsync("InsertPDFWizard", new Dictionary<string, object>
                    {
                        { "InsertingImageFromHomePage", true },
                        { "FileName",  _fileName},
                        { "FileBytes",  _fileBytes},
                        { "Type", _type},
                        { "FilePath", _filePath},
                    });
                }
                else
                {
                    await _navigation.NavigateAsync("InsertImageWizardPage", new Dictionary<string, object>
                    {
                        { "InsertingImageFromHomePage", true },
                        { "FileName",  _fileName},
                        { "FileBytes",  _fileBytes},
                        { "Type", _type},
                    });
                }
                IsRedirectedtoImageWizard = false;
                return;
            }
            // The prepare-project page sends back material color settings. When they are present,
            // the page moves on to the project page with the current document, the machine and any
            // custom material settings, which may be null.
            if (parameters.TryGetValue<CraftingMaterialColorSettings>(PrepareProjectViewModel.ProjectResultKey, out var result))
            {

                var currentSelectedSvgElement =
                    (CraftingDocument.Elements.Where(x => x is ICraftingElementLeaf).Select(x => x as ICraftingElementLeaf))
                    .Where(x => x.Usage == CraftingUsage.cutting);

                parameters.TryGetValue<List<CraftingMaterialSettings>>(PrepareProjectViewModel.CustomSettingsKey, out var customMaterialSettings);
                // "IsNextPageLoaded" is reset to false before navigating, so its stored value
                // reads false until something sets it again.
                _preferences.Set("IsNextPageLoaded", false);
                await _navigation.NavigateAsync("CraftingProject", new Dictionary<string, object>
                {
                   { "OriginalCraftingDocument", _craftingDocument },
                   { "CraftingMaterialColorSettings", result },
                   { "CraftingMachineKey", _craftingProjectMachine },
                   { "CustomSettingsKey", customMaterialSettings }
                });
                
            }


            // A machine picked on the new-machine page becomes the default machine.
            if (parameters.TryGetValue("NewMachineResultKey", out CraftingMachinesItem? machineResultValue)) {
                _craftingMachinesService.SetDefaultMachine(machineResultValue);
            }

            // A fill-mat result carries the custom grid size as a string. The state is saved
            // first, and then the mat is updated and its item count worked out again from the new
            // mat.
            if (parameters.TryGetValue(PrepareProjectViewModel.FillMatResultKey, out string? customGridSizeString)) {
                SaveState();
                UpdateSelectedMat(customGridSizeString);
                CalCulateNumberofItemsInMat();
            }
            if (parameters.TryGetValue<DesignAndShapeCategory>(DesignsAndShapesPopUpViewModel.DesignsResultKey, out var designCategory)) {

                // The sample is matched by comparing its file path with the category's preview
                // image path. With no match the method returns, so any later result keys are
                // skipped.
                var selectedItem = _craftingSamplesService.EnumerateItems().FirstOrDefault(x => x.ItemFilePath == designCategory.PreviewImage);
                if (selectedItem == null) return;

                var fileName = selectedItem.ItemFilePath;

                if (fileName == null) return;
                
                var assetsSvgFilePath = selectedItem.ItemFilePath;

                // The undo entry is captured and the elements are cloned before the insert. On
                // failure, undo.Item1 restores the elements and no undo step is added. On success,
                // addUndo records the step.
                var addUndo = CraftingDocument.MakeAddPreUndoFunction();
                var undo = CraftingDocument.CloneElementsBeforeMutation();

                // The matched sample's path is used as an embedded resource name, which the
                // resource overload above looks up.
                var success = InsertCCMFile(assetsSvgFilePath);
                if (!success)
                {
                    undo.Item1();
                    return;
                }

                addUndo();
                // Both counters rise by one on every successful insert in this method before the
                // refresh call, just as in the shape, common-shape and image branches below.
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
                // An insert ends fill-mat multiply mode, so the fill-mat layout is not shown over
                // the changed document.
                if (MultiplySelectionState == MultiplySelectionEnum.FillMat) {
                    DisableMultiplyMode();
                }
            }

            if (parameters.TryGetValue<DesignAndShapeCategory>(DesignsAndShapesPopUpViewModel.ShapesResultKey, out var shapeCategory)) {

                // A shape result with nothing selected ends the whole method here.
                if (!shapeCategory.ItemSelected)
                    return;

                var selectedItem = _craftingSamplesService.EnumerateItems().FirstOrDefault(x => x.ItemFilePath == shapeCategory.PreviewImage);
                if (selectedItem == null) return;

                CraftingDocument.MakeAddPreUndoFunction().Invoke();
                CraftingDocument.CloneElementsBeforeMutation();

                var newShapesToBeInserted = new List<ICraftingDocumentElement>();

                foreach (var pathData in selectedItem.SamplesPathData) {
                    // Every SVG path string in the sample becomes its own cut path, all in the
                    // same fixed RGB color (170, 129, 172).
                    var cuttingElement = ElementFactory.CreateCutPathWithSvgPathData(pathData, new CraftingDocumentRGB { r = 170, g = 129, b = 172 });
                    newShapesToBeInserted.Add(cuttingElement);
                }

                // An empty list has no bounds, so a zero rectangle stands in. A zero-width or
                // zero-height result, such as a single straight line, skips scaling and is
                // inserted at (0, 0) or at its own midpoint.
                var bounds = newShapesToBeInserted.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
                if (bounds.Width > 0 && bounds.Height > 0) {
                    var mmWidthContraint = 3f;
                    var mmHeightContraint = 3f;

                    // The target edge is 3 × 25.4 = 76.2 units, and the smaller of the two ratios
                    // keeps the aspect ratio. Example: bounds of 152.4 by 76.2 give x = 0.5 and y
                    // = 1.0, so the scale is 0.5 and the shape ends up 76.2 by 38.1.
                    var xScaleRequired = mmWidthContraint * 25.4 / bounds.Width;
                    var yScaleRequired = mmHeightContraint * 25.4 / bounds.Height;

                    var scale = (float)Math.Min(xScaleRequired, yScaleRequired);

                    // Only leaf elements are transformed. The bounds are then worked out again, so
                    // the insert point is the midpoint of the scaled shapes.
                    foreach (var element in newShapesToBeInserted.Where(x => x.IsLeafNode())) {
                        element.TransformElement(SKMatrix.CreateScale(scale, scale));
                    }
                    bounds = newShapesToBeInserted.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
                }
                CraftingDocument.Insert(newShapesToBeInserted, (bounds.MidX, bounds.MidY));
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);

                if (MultiplySelectionState == MultiplySelectionEnum.FillMat) {
                    DisableMultiplyMode();
                }
            }

            // Shapes from the common-shapes page are inserted only when the "IsBorderGrouped" key
            // is present. True inserts them as one call; false inserts each one separately, but
            // all at the same midpoint of the combined bounds.
            if (parameters.TryGetValue<List<ICraftingDocumentElement>>(CommonShapesViewModel.NewShapesResultKey, out var newShapes)) {
                CraftingDocument.MakeAddPreUndoFunction().Invoke();
                CraftingDocument.CloneElementsBeforeMutation();

                var totalBounds = newShapes.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
                
                if (parameters.TryGetValue<bool>("IsBorderGrouped", out var isBorderGrouped)) {
                    if (isBorderGrouped) {
                        CraftingDocument.Insert(newShapes, (totalBounds.MidX, totalBounds.MidY));
                    }
                    else {
                        foreach (var item in newShapes) {
                            CraftingDocument.Insert([item], (totalBounds.MidX, totalBounds.MidY));
                        }
                    }
                }
                // A document passed along with the shapes has its root children inserted as well,
                // centered on the midpoint of that document's own element bounds.
                if (parameters.TryGetValue<ICraftingDocument>("CraftingDocument", out var csvDocument)) {
                    var allElementsBounds = csvDocument.Elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);

                    CraftingDocument.Insert(csvDocument.RootElement.Children, 
                        (allElementsBounds.MidX, allElementsBounds.MidY));

                }
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
                if (MultiplySelectionState == MultiplySelectionEnum.FillMat) {
                    DisableMultiplyMode();
                }
            }


            // A border request creates a border on the current document. CanUpdateTopmenu stays
            // false until CreateBorder invokes its callback, which sets it back to true.
            if (parameters.TryGetValue<CraftingBorderSettings>("BorderSettings", out var borderSettings)) {
                CanUpdateTopmenu = false;
                var algo = new CraftingBorderAlgorithm() {
                    AddBorderMarginInMm = borderSettings.AddBorderMarginInMm,
                    ExcludeHolesSwitch = borderSettings.ExcludeHolesSwitch,
                    IsAddBorderGroupedToggled = borderSettings.IsAddborderGroupedToggled,
                    IsRoundCorner = borderSettings.IsRoundCornerSelected,
                    MaterialColorAsHexString = borderSettings.MaterialColor.ToHex(),
                    Document = CraftingDocument
                };
                algo.CreateBorder(tuple => {
                    CanUpdateTopmenu = true;
                });
                
            }

            // Read here because both the image-result branch and the go-back-home branch below
            // depend on it. It stays null when the key is absent.
            parameters.TryGetValue("InsertingImageFromHomePage", out var insertingImageFromHomePage);

            // A mat-guide capture can bring back its own document, which replaces the current one
            // before the undo setup.
            if (parameters.TryGetValue<string>("capturematguide", out _)) {

                if (parameters.TryGetValue("CraftingDocument", out var doc)) {
                    CraftingDocument = (ICraftingDocument)doc;
                }

                _craftingDocument.MakeAddPreUndoFunction();
                CraftingDocument.CloneElementsBeforeMutation();
            }
            
            if (parameters.TryGetValue<InsertImageResult>("InsertImageResult", out var insertImage)) {

                // Both undo pieces are assigned in each branch below. _addAddCraftingOperationUndo
                // records the undo step, and _newUndo.undoAdd restores the elements cloned before
                // the insert.
                System.Action _addAddCraftingOperationUndo;
                (System.Action undoAdd, int insertedCount) _newUndo;
                // Images inserted from the home page start in a new, empty document. Otherwise a
                // passed-in document, if any, replaces the current one, and the insert lands in
                // that.
                if((bool)insertingImageFromHomePage!) {
                    CraftingDocument = CraftingDocumentNS.CraftingDocument.Create();
                    _addAddCraftingOperationUndo = _craftingDocument.MakeAddPreUndoFunction();
                    _newUndo = CraftingDocument.CloneElementsBeforeMutation();
                }
                else {

                    if(parameters.TryGetValue("CraftingDocument",out var csvDocument)) {
                        CraftingDocument = (ICraftingDocument)csvDocument;
                    }
                        _addAddCraftingOperationUndo = _craftingDocument.MakeAddPreUndoFunction();
                    _newUndo = CraftingDocument.CloneElementsBeforeMutation();
                }

                // Background removal is passed to EditImage and then continues to the shared undo
                // record and refresh at the end of this branch.
                if (insertImage.InsertImage == SelectedInsertImageEnum.RemoveBackground) {
                    EditImage(insertImage);
                }
                else if (insertImage.InsertImage == SelectedInsertImageEnum.PDFAndCut) {
                    // The PDF branch always returns after this try block, so BumpMeasurementUnits
                    // is not reached. An exception is only logged.
                    try {

                        IsPDF = true;
                        var svgList = insertImage.SVGElements;
                        var pagetoImport = insertImage.PageNumbers;
                        // Page numbers count from 1 and go up for every SVG, skipped or not.
                        // Example: with PageNumbers {2} and three SVGs, pages 1 and 3 are skipped
                        // and only page 2 is inserted.
                        var pagenumber = 1;
                        foreach (var svgelem in svgList) {
                            if (svgelem.ToString() == "" || !pagetoImport.Contains(pagenumber))
                            {
                                pagenumber++;
                                continue;
                            } 
                            else
                            {
                                pagenumber++;
                            }
                            if (svgList.Count() > 0) {
                                // Each page's SVG text is encoded as UTF-8 into a memory stream
                                // and inserted at the DPI set in preferences.
                                var svgStream = new MemoryStream(Encoding.UTF8.GetBytes(svgelem.ToString()));
                                var currentPreferencesDPIValue = _preferences!.GetDPIforSVGOrDefault();
                                CraftingDocument.InsertSVG(svgStream, insertImage.FileName, currentPreferencesDPIValue);
                                SvgElementCounter += 1;
                                SelectedSvgElementCounter += 1;
                            }
                            // Each imported page is converted to cutting paths right away. When
                            // that fails, the elements cloned before the insert are restored.
                            var success = await ConvertSelectedEmbeddedSvgsToCuttingPaths();
                            if (!success) {
                                _newUndo.undoAdd();
                            }
                        }
                        if(IsPDF == false)
                        {
                            _addAddCraftingOperationUndo();
                        }
                        SvgElementCounter += 1;
                        SelectedSvgElementCounter += 1;
                        Update_PopulateFilmstrip_SaveCCM(false);
                    }
                    catch (Exception e) {
                        Console.WriteLine("Error : " + e.Message);
                    }
                    return;
                }
                else {

                    // Every other insert type first places the image, then copies the document's
                    // size in millimetres to the canvas, and then applies the chosen follow-up
                    // step.
                    InsertImage(insertImage);
                    SvgCanvasWidth = CraftingDocument.WidthInMm;
                    SvgCanvasHeight = CraftingDocument.HeightInMm;

                    switch (insertImage.InsertImage) {
                        // Both guide types mark the selected image elements as guides rather than
                        // as cut or pen content.
                        case SelectedInsertImageEnum.CaptureMatGuide:
                            CraftingDocument.SetSelectedImageElementsType(CraftingUsage.guide);
                            break;
                        case SelectedInsertImageEnum.BackgroudnGuide:
                            CraftingDocument.SetSelectedImageElementsType(CraftingUsage.guide);
                            break;
                        case SelectedInsertImageEnum.CutToPaths:
                            var success = await ConvertSelectedEmbeddedSvgsToCuttingPaths();
                            // When the conversion fails, the pre-insert elements are restored, and
                            // an undo step is still recorded and the view refreshed before
                            // returning.
                            if (!success) {
                                _newUndo.undoAdd();
                                _addAddCraftingOperationUndo();
                                SvgElementCounter += 1;
                                SelectedSvgElementCounter += 1;
                                Update_PopulateFilmstrip_SaveCCM(false);
                                return;
                            }

                            break;


                        case SelectedInsertImageEnum.PenToPaths:
                            var status = CraftingDocument.ConvertSelectedEmbeddedSvgsToPens();
                            
                            // When no usable paths are found, the insert is rolled back, the undo
                            // step and refresh still run, and the user is shown a localized alert
                            // before the method returns.
                            if (status == ExtractPathsStatus.failed_no_valid_paths_found) {
                                _newUndo.undoAdd();
                                _addAddCraftingOperationUndo();
                                SvgElementCounter += 1;
                                SelectedSvgElementCounter += 1;
                                Update_PopulateFilmstrip_SaveCCM(false);
                                await _pageDialogService.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_convert_to_pen_paths, "Convert to Pen Paths"), _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found, "Unable to convert - no compatible paths found"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                return;

                            }

                            // The first pen configuration sets the default pen. When there is
                            // none, the key is empty and the width is 1.
                            var defaultconfiguration = CraftingPathPenItemSource.FirstOrDefault();
                            var selectedKey = defaultconfiguration != null ? defaultconfiguration.Key : "";
                            var selectedPenWidth = defaultconfiguration != null ? defaultconfiguration.PenWidth : 1;
                                
                            CraftingDocument.SetSelectedPathsPenType(selectedKey, selectedPenWidth);
                            

                            // The material color of every selected path element is added to the
                            // recently used colors.
                            foreach (var docElement in CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement).Select(x => x as ICraftingDocumentPathElement).Select(x => x!.MaterialColor)) {
                                _lastUsedColors.AddColor((docElement.r, docElement.g, docElement.b));
                            }

                            break;
                        case SelectedInsertImageEnum.PrintAndCut:
                            var insertBorderSettings = insertImage.BorderSettings;
                            var algo = new CraftingBorderAlgorithm() {
                                AddBorderMarginInMm = insertBorderSettings.AddBorderMarginInMm,
                                ExcludeHolesSwitch = insertBorderSettings.ExcludeHolesSwitch,
                                IsAddBorderGroupedToggled = insertBorderSettings.IsAddborderGroupedToggled,
                                IsRoundCorner = insertBorderSettings.IsRoundCornerSelected,
                                MaterialColorAsHexString = insertBorderSettings.MaterialColor.ToHex(),
                                Document = CraftingDocument
                            };


                            // Print-and-cut builds a border around the inserted image from the
                            // result's border settings. CreateBorder reports whether that worked,
                            // and if not, the insert is rolled back.
                            var borderCreated = algo.CreateBorder(_ => {});
                            if (!borderCreated) {
                                //Revert previous operations
                                _newUndo.undoAdd();
                                _addAddCraftingOperationUndo();
                                SvgElementCounter += 1;
                                SelectedSvgElementCounter += 1;
                                Update_PopulateFilmstrip_SaveCCM(false);
                                return;
                            }

                            break;
                    }
                }
                // This is the shared ending for the image types that succeed, background removal
                // included: record the undo step, bump both counters and refresh.
                _addAddCraftingOperationUndo();
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else if (insertingImageFromHomePage != null && (bool)insertingImageFromHomePage) {
                GoBackToHome().FireAndForgetSafeAsync();
            }
            // Runs only on paths that did not return earlier.
            BumpMeasurementUnits();
        }

    /// <summary>
    /// Help topic ID for the header that is currently selected in the multiply panel.
    /// </summary>
    public HelpView.ID MultiplyPanelSelectedHeaderHelpID {
        get => _multiplyPanelSelectedHeaderHelpID;
        set => SetProperty(ref _multiplyPanelSelectedHeaderHelpID, value);
    }

    /// <summary>
    /// Tiles mode shows both the horizontal and the vertical controls, and each single-direction
    /// mode shows only its own.
    /// </summary>
    public bool HorizontalViewVisible => MultiplySelectionState == MultiplySelectionEnum.Horizontal || MultiplySelectionState == MultiplySelectionEnum.Tiles;
    public bool VerticalViewVisible => MultiplySelectionState == MultiplySelectionEnum.Vertical || MultiplySelectionState == MultiplySelectionEnum.Tiles;
    public bool FillMatViewVisible => MultiplySelectionState == MultiplySelectionEnum.FillMat;

    /// <summary>
    /// Only this class can change the title, and SetProperty notifies bindings when the value
    /// changes.
    /// </summary>
    public string MultiplyTitle {
        get => _multiplyTitle;
        private set => SetProperty(ref _multiplyTitle, value);
    }
}

}
