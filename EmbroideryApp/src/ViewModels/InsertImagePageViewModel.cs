/*
 * Runs a multi-step wizard that takes an image, SVG or PDF handed over in navigation parameters,
 * lets the user choose how it is inserted, and returns an InsertImageResult to the canvas page or
 * the previous page. InitializeProperties reads the parameters and picks the first step. The Apply
 * and Cancel commands then move InsertImageWizardPageStep forward or back, and each step change
 * refreshes the header and help ids. Background removal runs RemoveBackgroundFilter on a worker
 * thread whenever colour, tolerance, pixel-group or inner-area settings change, stores the output
 * in TransformedImage and asks the view to redraw. PDFs are parsed with PdfPig into one SVG string
 * per page plus a per-page flag for found path commands, and those flags gate which page
 * selections OpenFileAndClose accepts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using EmbroideryApp.Services;
using Microsoft.Maui.Graphics;
using EmbroideryApp.Application;
using CraftingDocumentNS.ImageAlgorithms;
using UglyToad.PdfPig.Geometry;
using static quasaBex.SewingAssistant.Sewnet;
using System.Linq;
using quasaBex.App.Shared.Models.SewingAssistant;
using EmbroideryApp.Models;
using System.Text.RegularExpressions;
using Svg.Picture;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Text;
using Microsoft.Maui;
using UglyToad.PdfPig.Graphics;
using EmbroideryApp.Utility;
using EmbroideryApp.Extensions;
using CraftingDocumentNS;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Services.SVGParser;
using static Microsoft.Maui.ApplicationModel.Permissions;
using EmbroideryApp.Views;
using Mopups.Services;
using MR.Gestures;
using CommunityToolkit.Maui.Core.Extensions;

namespace EmbroideryApp.ViewModels;

public class InsertImagePageViewModel : ViewModelBase
{
    #region - FilterSmallAreas -

    /// <summary>
    /// Public backing field; a write that bypasses FilterSmallAreasValue skips SetProperty.
    /// InitializeCutToPaths puts it back to 10.
    /// </summary>
    public double _filterSmallAreasValue = 10;

    public double FilterSmallAreasValue
    {
        get => _filterSmallAreasValue;
        set => SetProperty(ref _filterSmallAreasValue, value);
    }

    #endregion - FilterSmallAreas -

    #region - Reduce colors -

    /// <summary>
    /// Writes through NumberOfColors also refresh the reduced-colour preview; a direct write to
    /// this field does not.
    /// </summary>
    public int _numberOfColors = 10;

    /// <summary>
    /// Set without SetProperty, so a change here raises no notification from this class.
    /// </summary>
    public int MaximumColors
    {
        get;
        set;
    } = 100;

    public int NumberOfColors
    {
        get => _numberOfColors;
        set
        {
            // The result of SetProperty is ignored, so the preview update below runs even when the
            // same colour count is set again.
            SetProperty(ref _numberOfColors, value);
            UpdatePreviewForReducedColours();
        }
    }

    #endregion - Reduce colors -

    /// <summary>
    /// InitializeCutToPaths sets this to 3.
    /// </summary>
    public double _currentStrokeWidth;

    public double CurrentStrokeWidth
    {
        get => _currentStrokeWidth;
        set => SetProperty(ref _currentStrokeWidth, value);
    }

    public bool _removeOverlap;

    public bool RemoveOverlap
    {
        get => _removeOverlap;
        set => SetProperty(ref _removeOverlap, value);
    }



    /// <summary>
    /// Restores the cut-to-paths defaults. InitializeProperties calls it only when the wizard opens
    /// on CutToPaths for an embedded SVG element. NumberOfColors is not reset here.
    /// </summary>
    public void InitializeCutToPaths()
    {
        MaximumColors = 100;
        FilterSmallAreasValue = 10;
        RemoveOverlap = true;
        CurrentStrokeWidth = 3;
    }

    /// <summary>
    /// Pushes the current picture and colour count into the shared image wizard and redraws at once
    /// if the reduced image is already available within the limit argument 500. Otherwise nothing
    /// is drawn here, and HandleReducedColoursImageChange redraws once the wizard raises its change
    /// event. The out image is not used; only the redraw callback is invoked.
    /// </summary>
    private void UpdatePreviewForReducedColours()
    {
        // The background-removed picture is preferred, so colour reduction works on the result of
        // the remove-background step when one exists.
        var sourceImage = TransformedImage ?? Image;
        // Before any picture is loaded, the wizard is left untouched.
        if (sourceImage is null)
        {
            return;
        }

        var reducedColours = _numberOfColors;

        _imageWizard.Image = sourceImage;
        _imageWizard.ReducedColours = reducedColours;

        // Try to draw cached image synchronously for responsive UI
        if (_imageWizard.TryGetImageForReducedColours(out var cachedPreviewImage, 500))
        {
            PreviewImageRedraw?.Invoke();
        }
    }

    /// <summary>
    /// Subscribed in the constructor to the wizard's change event, which the constructor comment
    /// describes as coming from background processing. The redraw is therefore marshalled onto the
    /// main thread before it touches the view.
    /// </summary>
    private void HandleReducedColoursImageChange(object? sender, EventArgs e)
    {
        // Handle main thread UI update
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var reducedColours = _imageWizard.ReducedColours;

            // Called without a limit argument; the redraw happens only when the wizard reports a
            // result.
            if (_imageWizard.TryGetImageForReducedColours(out var previewImage))
            {
                PreviewImageRedraw?.Invoke();
            }
        });
    }

    /// <summary>
    /// Defaults to Print; InitializeProperties replaces it through RadioButtonSelected.
    /// </summary>
    private SelectedInsertImageEnum _selectedRadioButton = SelectedInsertImageEnum.Print;

    public SelectedInsertImageEnum SelectedRadioButton
    {
        get => _selectedRadioButton;
        set
        {
            // InvalidateHelpTexts runs only when SetProperty reports a changed value.
            if (SetProperty(ref _selectedRadioButton, value))
            {
                InvalidateHelpTexts();
            }
        }
    }

    private SelectedInsertPDFEnum _selectedPDFRadioButton;

    public SelectedInsertPDFEnum SelectedPDFRadioButton
    {
        get => _selectedPDFRadioButton;
        set => SetProperty(ref _selectedPDFRadioButton, value);
    }

    /// <summary>
    /// True stands for 72 DPI and false for 96, as mapped by DPIforSVGFromBool.
    /// </summary>
    private bool _IsSelectedDefaultDpi = true;

    public bool IsSelectedDefaultDpi
    {
        get => _IsSelectedDefaultDpi;
        set => SetProperty(ref _IsSelectedDefaultDpi, value);
    }

    public string _closeOrBackText;

    public string CloseOrBackText
    {
        get => _closeOrBackText;
        set => SetProperty(ref _closeOrBackText, value);
    }

    public string _applyOrNextInsertImageText;

    public string ApplyOrNextInsertImageText
    {
        get => _applyOrNextInsertImageText;
        set => SetProperty(ref _applyOrNextInsertImageText, value);
    }

    public string _errorText ;

    public string ErrorText
    {
        get => _errorText;
        set => SetProperty(ref _errorText, value);
    }

    /// <summary>
    /// Text typed by the user. GetSelectedPages parses it only in From mode, together with
    /// ToPageNumber.
    /// </summary>
    private string _fromPageNumber;

    public string FromPageNumber
    {
        get => _fromPageNumber;
        set => SetProperty(ref _fromPageNumber, value);
    }

    private string _toPageNumber;

    public string ToPageNumber
    {
        get => _toPageNumber;
        set => SetProperty(ref _toPageNumber, value);
    }

    /// <summary>
    /// Comma-separated page list with optional dashed spans, for example "1-3,5"; GetPageRange
    /// expands it.
    /// </summary>
    private string _range;

    public string Range
    {
        get => _range;
        set => SetProperty(ref _range, value);
    }

    /// <summary>
    /// Set from the PdfPig page count inside openPDF. It bounds every page check and pre-fills the
    /// "to" field in From mode.
    /// </summary>
    private int _totalPageNumber;

    public int TotalPageNumber
    {
        get => _totalPageNumber;
        set => SetProperty(ref _totalPageNumber, value);
    }


    private InsertImageWizardPageStep _insertImageWizardPageStep;

    public InsertImageWizardPageStep InsertImageWizardPageStep
    {
        get => _insertImageWizardPageStep;
        set
        {
            // The header and help ids are refreshed only on an actual step change.
            if (SetProperty(ref _insertImageWizardPageStep, value))
            {
                OnInsertImageWizardPageStepChange();
            }
        }
    }

    private int NumberOfPages;
    private bool TextAvailability;
    /// <summary>
    /// openPDF sets this to false on entry and back to true after success, an encrypted file or a
    /// failure. OnApplyInsertPDF does nothing until it is true.
    /// </summary>
    private bool isParsingFinished;
    private bool IsEncrypted;
    public bool ErrorDuringParsing;

    /// <summary>
    /// Each expression-bodied command property builds a new command object on every read.
    /// </summary>
    public ICommand CancelInsertImage => new Command(() => OnCancelInsertImage());

    public ICommand ApplyInsertImage => new AsyncRelayCommand(() => OnApplyInsertImage());

    public ICommand ApplyInsertPDF => new AsyncRelayCommand(() => OnApplyInsertPDF());

    public ICommand RadioButtonCommand => new Command<SelectedInsertImageEnum>(RadioButtonSelected);

    public ICommand RadioPDFButtonCommand => new Command<SelectedInsertPDFEnum>(RadioPDFButtonSelected);

    public ICommand RadioButtonDPICommand => new Command(() => OnRadioButtonDPISelected());

    bool ResetDPIToDefaultEveryTime => true; // for now we want it to default to 72 every time.

    /// <summary>
    /// Maps the radio state to a DPI value: true gives 72 and false gives 96.
    /// </summary>
    private static int DPIforSVGFromBool(bool isSelectedDefaultDpi)
    {
        return isSelectedDefaultDpi ? 72 : 96;
    }

    /// <summary>
    /// Because ResetDPIToDefaultEveryTime returns true, this always selects 72 and writes it to
    /// preferences. The branch that reads the stored value is reached only if that property returns
    /// false.
    /// </summary>
    void SetupRadioButtonDPISelected()
    {
        if (ResetDPIToDefaultEveryTime)
        {
            IsSelectedDefaultDpi = true;
            _preferences.SetDPIforSVG(DPIforSVGFromBool(IsSelectedDefaultDpi));
            return;
        }
        var checkedDPI = _preferences.GetDPIforSVGOrDefault();
        // In that branch, any stored value other than 72 shows the 96 option as selected.
        IsSelectedDefaultDpi = checkedDPI == 72;
    }

    /// <summary>
    /// Flips the choice and stores it at once; for example, from 72 a tap stores 96.
    /// </summary>
    void OnRadioButtonDPISelected()
    {
        IsSelectedDefaultDpi = !IsSelectedDefaultDpi;
        _preferences.SetDPIforSVG(DPIforSVGFromBool(IsSelectedDefaultDpi));
    }

    public ICommand RemoveBackgroundCommand => new Command(() => OnCutPathsRemoveBackgroundCommand());

    /// <summary>
    /// The selection is stored first because both button-text methods read SelectedRadioButton.
    /// </summary>
    public void RadioButtonSelected(SelectedInsertImageEnum item)
    {
        SelectedRadioButton = item;
        SetTextOfNextButton();
        SetTextOfBackButton();
    }
    /// <summary>
    /// EnableDisableControls runs before CheckErrors so the page fields of the new mode are reset
    /// first (From pre-fills 1 and the total page count) and errors are computed on those values.
    /// </summary>
    public void RadioPDFButtonSelected(SelectedInsertPDFEnum item)
    {
        SelectedPDFRadioButton = item;
        EnableDisableControls();
        SetTextOfNextButton();
        CheckErrors();
    }

    /// <summary>
    /// Clears the message and marks the selection valid. For All and Range it then recomputes the
    /// no-SVG page warning; for other modes it only collects the current page into a local list and
    /// sets no message. Exceptions are logged and swallowed.
    /// </summary>
    void CheckErrors()
    {
        try
        {
            List<int> selectedPages = new List<int>();
            ClearErrorMessage();
            IsValid = true;
            switch (SelectedPDFRadioButton)
            {
                case SelectedInsertPDFEnum.All:
                    GetPageDetailsNoSVG();
                    break;
                case SelectedInsertPDFEnum.Range:
                    GetPageDetailsNoSVG();
                    break;
                default:
                    {
                        selectedPages.Add(CurrentPage);
                        break;
                    }
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("GetSelectedPages", ex);
        }
    }

    /// <summary>
    /// Steps the wizard backwards. From the remove-background step, PrintAndCut and CutToPaths
    /// return to their own step with the untouched original image. Any other selection falls
    /// through the later checks with the step unchanged and leaves the wizard, either to the canvas
    /// page or back to the caller.
    /// </summary>
    void OnCancelInsertImage()
    {
        if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageRemoveBackground)
        {
            // ClearValues blocks filtering while it resets the sliders, so the reset does not
            // start new filter runs on the image being discarded.
            ClearValues();
            switch (SelectedRadioButton)
            {
                case SelectedInsertImageEnum.PrintAndCut:
                    {
                        // The original Image is restored to the wizard, the transformed slot and
                        // the view, discarding the removal result.
                        _imageWizard.Image = Image;
                        TransformedImage = Image;
                        RedrawImage?.Invoke(Image);
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                        return;
                    }
                case SelectedInsertImageEnum.CutToPaths:
                    {
                        _imageWizard.Image = Image;
                        TransformedImage = Image;
                        RedrawImage?.Invoke(Image);
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
                        return;
                    }
            }
        }
        // An existing raster or embedded-SVG element opened straight into cut-to-paths has no
        // earlier step, so cancel leaves the wizard. This matches SetTextOfBackButton showing
        // "Cancel" in that case.
        if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageCutToPaths)
        {
            if (Type == InsertImageFileType.RASTERIMAGE || Type == InsertImageFileType.EMBEDDEDSVG)
            {
                IsClosingWizard = true;
                IsCancelWizard = true;
                _navigation.GoBackAsync();
                return;
            }
        }
        if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImagePrintAndCut)
        {
            InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageOptions;
            return;
        }
        // IsFromCanvasPage is a static flag; it is cleared after navigating so a later wizard is
        // not treated as opened from the canvas.
        if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
        {
            IsClosingWizard = true;
            IsCancelWizard = true;
            _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object>
                    {
                        {"CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments },
                        {"InsertingImageFromHomePage", false }
                    });

            CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
            return;
        }

        //navigate back with cancel = true so image not inserted
        IsClosingWizard = true;
        IsCancelWizard = true;
        // NavigatedFromHomePage is passed back so the returning page knows where the wizard was
        // started.
        _navigation.GoBackAsync(
             modalParameters: new Dictionary<string, object>
             {
                    { "InsertingImageFromHomePage", NavigatedFromHomePage },
             }
         ).FireAndForgetSafeAsync();
    }


    /// <summary>
    /// Runs only once parsing has finished and OK is enabled. Type becomes SVG because the pages
    /// were converted to SVG strings, and the selection becomes PDFAndCut, which also refreshes the
    /// help ids.
    /// </summary>
    async Task OnApplyInsertPDF()
    {
        if (!OkButtonIsEnabled || !IsParsingFinished())
        {
            return;
        }
        _imageWizard.Image = TransformedImage;
        Image = TransformedImage;
        Type = InsertImageFileType.SVG;
        SelectedRadioButton = SelectedInsertImageEnum.PDFAndCut;
        await OpenFileAndClose();

    }

    /// <summary>
    /// OK is disabled for the duration of the call so a second tap during an awaited navigation
    /// returns at once; it is enabled again at the end.
    /// </summary>
    async Task OnApplyInsertImage()
    {
        if (!OkButtonIsEnabled)
            return;
        OkButtonIsEnabled = false;     
        // Leaving the remove-background step makes TransformedImage the new Image, so later steps
        // and Cancel from them start from the background-removed picture.
        if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageRemoveBackground)
        {
            ClearValues();
            switch (SelectedRadioButton)
            {
                case SelectedInsertImageEnum.PrintAndCut:
                    {
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                        break;
                    }
                case SelectedInsertImageEnum.CutToPaths:
                    {
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
                        // The colour preview is rebuilt here because Image has just changed to the
                        // removal result.
                        UpdatePreviewForReducedColours();
                        break;
                    }
                // For example, when RemoveBackground itself was chosen, the filtered picture is
                // inserted directly.
                default:
                    {
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        await OpenFileAndClose();
                        break;
                    }
            }
        }
        else
        {
            switch (InsertImageWizardPageStep)
            {
                // From the options step only PrintAndCut has a further page (the cut border);
                // every other choice finishes here.
                case InsertImageWizardPageStep.InsertImageOptions:
                    if (SelectedRadioButton == SelectedInsertImageEnum.PrintAndCut)
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                    else
                        await OpenFileAndClose();
                    break;
                // From the PrintAndCut or CutToPaths step, Apply finishes the wizard.
                default:
                    {
                        await OpenFileAndClose();
                        break;
                    }
            }
        }
        OkButtonIsEnabled = true;
    }

    /// <summary>
    /// The step is changed before the header is set, because the step change writes the generic
    /// "Insert Image" header, which this method then overwrites. Filter is started without
    /// awaiting, so the first removal result arrives later through RedrawImage.
    /// </summary>
    void OnCutPathsRemoveBackgroundCommand()
    {
        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageRemoveBackground;
        Filter();
        InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_image_remove_background, "remove background");
    }

    /// <summary>
    /// For PDFs the button keeps the "OK" set in InitializeProperties. For images, PrintAndCut and
    /// a PNG or JPG in CutToPaths show "Next"; everything else shows "OK".
    /// </summary>
    void SetTextOfNextButton()
    {
        if (!InsertImageIsPDF)
        {
            switch (SelectedRadioButton)
            {
                case SelectedInsertImageEnum.PrintAndCut:
                    ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
                    break;
                case SelectedInsertImageEnum.CutToPaths:
                    if (Type == InsertImageFileType.PNG || Type == InsertImageFileType.JPG)
                        ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
                    else
                        ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
                    break;
                default:
                    ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
                    break;
            }
        }
    }
    /// <summary>
    /// Shows "Cancel" for an existing raster or embedded-SVG element in cut-to-paths, where
    /// OnCancelInsertImage leaves the wizard, and "Back" everywhere else.
    /// </summary>
    void SetTextOfBackButton()
    {
        if (SelectedRadioButton == SelectedInsertImageEnum.CutToPaths && (Type == InsertImageFileType.EMBEDDEDSVG || Type == InsertImageFileType.RASTERIMAGE))
        {
            CloseOrBackText = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
        }
        else
            CloseOrBackText = _i18n.GetString2(LanguageKeys.common_label_back, "Back");
    }


    public bool IsParsingFinished()
    {
        return isParsingFinished;
    }

    private bool IsFileEncrypted()
    {
        return IsEncrypted;
    }

    /// <summary>
    /// Incremented rather than set, so each encrypted file gives a new value and a property change
    /// even if the previous file was encrypted too.
    /// </summary>
    private int _isEncrypted;
    public int EncryptedStatus
    {
        get => _isEncrypted;
        set => SetProperty(ref _isEncrypted, value);
    }

    private bool _isPDFSelected;
    public bool ISPDFSelected
    {
        get => _isPDFSelected;
        set => SetProperty(ref _isPDFSelected, value);
    }

    private bool _isInvalidSvg;
    public bool IsInvalidSvg
    {
        get => _isInvalidSvg;
        set => SetProperty(ref _isInvalidSvg, value);
    }

    /// <summary>
    /// pageSvg holds one builder per PDF page in page order, and a page without paths gets an empty
    /// builder. SvgStatusInPage is parallel to it, so index n is page n + 1. StringInPages is
    /// appended with each parsed page's text.
    /// </summary>
    private List<StringBuilder> pageSvg = new List<StringBuilder>();
    private List<bool> SvgStatusInPage = new List<bool>();
    private List<string> StringInPages = new List<string>();

    public List<StringBuilder> getConvertedPages()
    {
        return pageSvg;
    }

    /// <summary>
    /// True when no requested page exceeds NumberOfPages, or when any requested page has no path
    /// commands. Page numbers are 1-based; a page of 0 or past the parsed count makes ElementAt
    /// throw, which is logged and gives false.
    /// </summary>
    public bool checkAnyPageWithNoSvg(List<int> pages)
    {
        try
        {
            var TotalAnyPageWithNoSvg = !pages.Any(x => x > NumberOfPages);
            var AnyPageWithNoSvg = pages.Any(x => SvgStatusInPage.ElementAt(x - 1) == false);
            return TotalAnyPageWithNoSvg || AnyPageWithNoSvg;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError($"checkAnyPageWithNoSvg", ex);
            return false;
        }
    }
    /// <summary>
    /// True when at least one requested page produced path commands; for example, pages [1, 3] with
    /// flags [false, false, true] give true. A page of 0 or past the parsed count throws inside
    /// ElementAt and yields false, which callers report as "no compatible images".
    /// </summary>
    public bool CheckAnyPageWithOneSvg(List<int> pages)
    {
        try
        {
            var AnyPageWithOneSvg = pages.Any(x => SvgStatusInPage.ElementAt(x - 1) == true);
            return AnyPageWithOneSvg;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError($"CheckAnyPageWithNoSvg", ex);
            return false;
        }
    }


    /// <summary>
    /// Builds the PDF warning from the per-page flags and sets IsInvalidSvg only when some, but not
    /// all, pages lack paths. For example, flags [true, false, true, false] give indices 1 and 3,
    /// shown as pages "2, 4". All on an empty list is true, so with no parsed pages the
    /// no-compatible message is set.
    /// </summary>
    private void GetPageDetailsNoSVG()
    {
        IsInvalidSvg = false;
        var AllPageWithNoSvg = SvgStatusInPage.All(x => x == false);
        if (AllPageWithNoSvg)
        {
            ErrorMessage = $"{_i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found. Only SVG vector images are supported.")}";
        }
        else
        {
            var AnyPageWithNoSvg = SvgStatusInPage.Any(x => x == false);
            if (AnyPageWithNoSvg)
            {
                var pagenumbers = SvgStatusInPage.Select((value, index) => new { value, index }).Where(x => x.value == false).Select(x => x.index).ToList();
                pagenumbers = pagenumbers?.Select(x => x + 1).ToList();

                // Several pages are joined with ", "; a single page uses its number alone.
                string pageText = (pagenumbers != null && pagenumbers.Count > 1) ? string.Join(", ", pagenumbers) : (pagenumbers != null) ? pagenumbers.FirstOrDefault().ToString() : null;
                if (pagenumbers != null && pagenumbers.Count > 0)
                {
                    IsInvalidSvg = true;
                    // A single page without paths gets the same text as the case where no page has
                    // paths; only two or more pages are listed by number.
                    if (pagenumbers.Count == 1)
                    {
                        ErrorMessage = $"{_i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found. Only SVG vector images are supported.")}";
                    }
                    else
                    {
                        ErrorMessage = ErrorMessage = $"{_i18n.GetString2(LanguageKeys.crafting_pdf_import_multiple_page, "Pages")} {pageText} {_i18n.GetString2(LanguageKeys.crafting_pdf_import__invalid_multiple_svg, " contain unsupported objects that will not be imported. Only SVG vector images are supported.")}";
                    }
                }
            }
        }
    }


    public List<String> getStringsInPage()
    {
        return StringInPages;
    }
    /// <summary>
    /// Parses the PDF on a worker task and converts each page's vector paths into an SVG document
    /// string. The caller in InitializeProperties does not await it, so isParsingFinished and
    /// ErrorDuringParsing tell the rest of the class when results are ready.
    /// </summary>
    public async Task openPDF(String filePath)
    {
        ErrorDuringParsing = false;
        isParsingFinished = false;
        // The per-page SVG list is replaced on each call; the status list is replaced inside the
        // parse.
        pageSvg = new List<StringBuilder>();
        try
        {
            await Task.Run(() =>
            {
                // The thread's cultures are saved so they can be restored after the en-US parse
                // below.
                var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                var uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                //bug fix: parser fails wiith other regions due to decimal point used
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                string filename = filePath;


                using (UglyToad.PdfPig.PdfDocument pdfDoc = UglyToad.PdfPig.PdfDocument.Open(filename, new UglyToad.PdfPig.ParsingOptions() { Password = "", SkipMissingFonts = true }))
                {
                    TotalPageNumber = pdfDoc.NumberOfPages;
                    StringBuilder svgContent = new StringBuilder();
                    IsEncrypted = pdfDoc.IsEncrypted;
                    SvgStatusInPage = new List<bool>();
                    // An encrypted file stops here with no pages converted; parsing counts as
                    // finished without an error, and EncryptedStatus changes.
                    if (IsEncrypted)
                    {
                        ErrorDuringParsing = false;
                        isParsingFinished = true;
                        EncryptedStatus++;
                        return;
                    }
                    foreach (var page in pdfDoc.GetPages())
                    {
                        var objectPath = new StringBuilder();
                        // Set as soon as any path command is reached on this page. A page whose
                        // paths contain no commands keeps false and counts as having no SVG.
                        bool pattern1 = false;
                        StringInPages.Add(page.Text);
                        if (page.Paths.Count > 0)
                        {
                            // The page size in PDF units becomes the SVG width and height.
                            objectPath.AppendLine($@"<svg xmlns=""http://www.w3.org/2000/svg"" width=""{page.Width}"" height=""{page.Height}"">");
                            foreach (var path in page.Paths)
                            {
                                // A path that throws is dropped whole, since its text is appended
                                // to objectPath only after all its commands are written.
                                try
                                {
                                    StringBuilder pathString = new StringBuilder();
                                    // Fill and stroke colours go through PdfPig's RGB values into
                                    // a MAUI Color and are written as #RRGGBB without alpha; an
                                    // unfilled or unstroked path gets "none".
                                    var pathFillState = path.IsFilled ? "fill:" + Color.FromRgb(path.FillColor.ToRGBValues().r, path.FillColor.ToRGBValues().g, path.FillColor.ToRGBValues().b)
                                    .ToArgbHex(false) : "fill:none";
                                    var pathBorderState = path.IsStroked ? "stroke:" + Color.FromRgb(path.StrokeColor.ToRGBValues().r, path.StrokeColor.ToRGBValues().g, path.StrokeColor.ToRGBValues().b).ToArgbHex(false) : "stroke:none";
                                    // The PdfPig fill rule is lower-cased with "winding" removed,
                                    // so NonZeroWinding becomes "nonzero", EvenOdd becomes
                                    // "evenodd" and None becomes "none".
                                    var pathFillRule = "fill-rule:" + Regex.Replace(path.FillingRule.ToString().ToLower(), "winding", string.Empty, RegexOptions.IgnoreCase);
                                    var pathStrokeWidth = $"stroke-width:{path.LineWidth}";
                                    // The cap style name is lower-cased, for example Butt to
                                    // "butt" and Round to "round".
                                    var pathStrokeCap = "stroke-linecap:" + path.LineCapStyle.ToString().ToLower();
                                    pathString.AppendLine($@"<path style=""{pathFillState};{pathBorderState};{pathStrokeCap};{pathFillRule};{pathStrokeWidth}"" d=""");
                                    StringBuilder d = new StringBuilder();
                                    foreach (var subpah in path)
                                    {
                                        foreach (var commad in subpah.Commands)
                                        {
                                            pattern1 = true;
                                            // The page height is passed so PdfPig can flip y from
                                            // PDF's bottom-up coordinates to SVG's top-down ones.
                                            commad.WriteSvg(d, page.Height);
                                        }
                                    }
                                    pathString.AppendLine($@"{d.ToString()}");
                                    pathString.AppendLine(@""" />");
                                    objectPath.Append(pathString.ToString());
                                }
                                catch (Exception)
                                {

                                }

                            }
                            objectPath.AppendLine(" </svg>");
                        }
                        // A status flag and a builder are added for every page, including pages
                        // without paths, so both lists stay aligned with the page numbers.
                        SvgStatusInPage.Add(pattern1);
                        pageSvg.Add(objectPath);
                    }
                    if (SvgStatusInPage != null && SvgStatusInPage.Count > 0)
                        GetPageDetailsNoSVG();
                    isParsingFinished = true;
                }
                System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
            });
        }
        catch (Exception ex)
        {
            // Any parse failure shows the parse error, disables OK and still marks parsing
            // finished so OnApplyInsertPDF is not left waiting.
            ShowEncryptedErrorMessage();
            ErrorDuringParsing = true;
            OkButtonIsEnabled = false;
            isParsingFinished = true;
            ExceptionHandler.LogError("openPDF", ex);
        }
    }


    /// <summary>
    /// Turns the chosen PDF mode into 1-based page numbers. For example, From "2" to "5" gives [2,
    /// 3, 4, 5], and All with 3 pages gives [1, 2, 3]. On an invalid entry it shows the page error
    /// and usually returns an empty list, which OpenFileAndClose rejects.
    /// </summary>
    private List<int> GetSelectedPages()
    {
        try
        {
            List<int> selectedPages = new List<int>();
            ClearErrorMessage();
            IsValid = true;
            switch (SelectedPDFRadioButton)
            {
                case SelectedInsertPDFEnum.All:
                    {
                        selectedPages = Enumerable.Range(1, TotalPageNumber).Select(i => i).ToList();
                        // In All mode the list is still returned when no page has paths;
                        // OpenFileAndClose repeats this check and stops there.
                        var value = CheckAnyPageWithOneSvg(selectedPages);
                        if (!value)
                        {
                            ShowNoElementErrorMessage();

                        }
                        break;
                    }
                case SelectedInsertPDFEnum.From:
                    // If either field does not parse as a number, the list stays empty while
                    // IsValid stays true.
                    if (int.TryParse(FromPageNumber, out int start) && int.TryParse(ToPageNumber, out int end))
                    {
                        // ValidateInputs requires "from" strictly below "to", so 3 to 3 is
                        // rejected.
                        IsValid = (ValidateInputs(start, end) == true) ? true : false;
                        if (IsValid)
                            selectedPages = Enumerable.Range(start, end - start + 1).ToList();
                        else
                            ShowErrorMessage();
                    }
                    break;
                case SelectedInsertPDFEnum.Range:
                    // Spaces are removed first, so " 1 - 3 , 5 " parses like "1-3,5".
                    Range = Range.Replace(" ", "");
                    selectedPages = GetPageRange();
                    if (IsValid)
                    {
                        IsValid = ValidateRanges(selectedPages);
                        if (IsValid)
                            break;
                    }
                    ShowErrorMessage();
                    break;
                default:
                    {
                        selectedPages.Add(CurrentPage);
                        break;
                    }

            }
            return selectedPages;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("GetSelectedPages", ex);
            return new List<int>();
        }
    }

    /// <summary>
    /// Splits Range on commas and expands each "a-b" part inclusively. For example, "1-3,5" gives
    /// [1, 2, 3, 5], "5-3" adds nothing and "1-2-3" reads only 1 and 2. An empty part, as in
    /// "1,,3", marks the selection invalid but keeps the other pages. A non-number throws, is
    /// logged and gives an empty list, which ValidateRanges then rejects.
    /// </summary>
    public List<int> GetPageRange()
    {
        try
        {
            List<int> pages = new List<int>();
            foreach (var part in Range.Split(','))
            {
                if (!string.IsNullOrWhiteSpace(part))
                {
                    if (part.Contains("-"))
                    {
                        var range = part.Split('-');
                        int start = int.Parse(range[0]);
                        int end = int.Parse(range[1]);
                        for (int i = start; i <= end; i++)
                        {
                            pages.Add(i);
                        }
                    }
                    else
                    {
                        pages.Add(int.Parse(part));
                    }
                }
                else
                {
                    IsValid = false;
                    ShowErrorMessage();
                }
            }
            return pages;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("GetPageRange", ex);
            return new List<int>();
        }
    }


    private bool _isAllPagesSelecetd;
    private bool _isSetPagesSelected;
    private bool _isRangeSelected;

    /// <summary>
    /// Sets the visibility flags for the chosen PDF mode and clears the inputs of the other modes.
    /// The message is kept when a parse error or an invalid-page warning is showing.
    /// </summary>
    public void EnableDisableControls()
    {
        try
        {

            if (!ErrorDuringParsing && !IsInvalidSvg)
                ClearErrorMessage();
            switch (SelectedPDFRadioButton)
            {
                case SelectedInsertPDFEnum.All:
                    {
                        IsAllPagesSelected = true;
                        Range = ""; IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        FromPageNumber = ""; ToPageNumber = "";
                        break;
                    }
                case SelectedInsertPDFEnum.CurrentPage:
                    {
                        Range = ""; IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        FromPageNumber = ""; ToPageNumber = "";
                        break;
                    }
                case SelectedInsertPDFEnum.From:
                    {
                        IsSetPagesSelected = true;
                        Range = ""; IsRangeSelected = false;
                        // From mode starts with the whole document, for example "1" to "12" for a
                        // twelve-page file.
                        FromPageNumber = "1"; ToPageNumber = TotalPageNumber.ToString();
                        break;
                    }
                case SelectedInsertPDFEnum.To:
                    {
                        IsSetPagesSelected = true;
                        IsRangeSelected = false;
                        Range = "";
                        break;
                    }
                case SelectedInsertPDFEnum.Range:
                    {
                        IsRangeSelected = true;
                        IsSetPagesSelected = false;
                        FromPageNumber = ""; ToPageNumber = "";
                        break;
                    }
                default:
                    {
                        IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        break;
                    }
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("EnableDisableControls", ex);
        }
    }

    /// <summary>
    /// The colour to be removed as background; every set through PickedColor starts a filter run.
    /// </summary>
    public Microsoft.Maui.Graphics.Color _pickedColor = Colors.White;

    public Microsoft.Maui.Graphics.Color PickedColor
    {
        get => _pickedColor; set { SetProperty(ref _pickedColor, value); Filter(); }
    }


    /// <summary>
    /// While ClearValues is resetting, nothing runs. If a run is already in progress, only a rerun
    /// request is recorded, so a burst of slider changes ends with one extra run using the latest
    /// values.
    /// </summary>
    private async Task Filter()
    {
        if (_blockFiltering)
        {
            return;
        }

        if (isFilteringInProgress)
        {
            scheduleRefresh = true;
        }
        else
        {
            await Task.Run(() => FilterImage());
        }
    }

    private bool isFilteringInProgress = false;
    private bool scheduleRefresh = false;

    /// <summary>
    /// Runs RemoveBackgroundFilter on the current Image with the picked RGB colour, pixel-group
    /// value, inner-area toggle and tolerance. Its callback puts each result on the main thread as
    /// TransformedImage and redraws it. isFilteringInProgress covers the Process call; a rerun
    /// requested meanwhile starts right after.
    /// </summary>
    private Task FilterImage()
    {
        // Without an image or a colour there is nothing to filter, and the in-progress flag is not
        // touched.
        if (Image is null || PickedColor is null)
        {
            return Task.CompletedTask;
        }
        isFilteringInProgress = true;
        try
        {
            var skPickedColor = PickedColor.ToSKColor();
            RemoveBackgroundFilter.Process(Image, (skPickedColor.Red, skPickedColor.Green, skPickedColor.Blue), PixelGroupValue, RemoveInnerAreaToggle, ToleranceValue,
            (skImage) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    TransformedImage = skImage;
                    RedrawImage?.Invoke(skImage);
                });
            });
        }
        finally
        {
            isFilteringInProgress = false;
            if (scheduleRefresh)
            {
                scheduleRefresh = false;
                Filter();
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Assigned within the assembly; every caller checks it for null before invoking.
    /// </summary>
    public Action<SkiaSharp.SKImage> RedrawImage
    {
        get; internal set;
    }

    public Action PreviewImageRedraw
    {
        get; internal set;
    }

    /// <summary>
    /// Default 10; ClearValues restores it, and every set starts a filter run.
    /// </summary>
    private float _toleranceValue = 10;
    public float ToleranceValue
    {
        get => _toleranceValue;
        set { SetProperty(ref _toleranceValue, value); Filter(); }
    }

    private float _pixelGroupValue = 10;
    public float PixelGroupValue
    {
        get => _pixelGroupValue; set { SetProperty(ref _pixelGroupValue, value); Filter(); }
    }

    private SkiaSharp.SKImage image;
    /// <summary>
    /// The setter does not call SetProperty, so replacing the image raises no notification from
    /// this class.
    /// </summary>
    public SkiaSharp.SKImage Image
    {
        get => image;
        set
        {
            image = value;
        }
    }

    /// <summary>
    /// Latest filter output, or the original after a cancel; OpenFileAndClose sends this, not
    /// Image, as the result picture.
    /// </summary>
    public SkiaSharp.SKImage TransformedImage { get; set; }

    /// <summary>
    /// Owned by this view model; the constructor subscribes to its change event and the finalizer
    /// unsubscribes.
    /// </summary>
    private readonly IImageWizard _imageWizard = new ImageWizard();

    public IImageWizard ImageWizard => _imageWizard;

    public bool _IsClosingWizard;

    public bool IsClosingWizard
    {
        get => _IsClosingWizard;
        set => SetProperty(ref _IsClosingWizard, value);
    }

    public bool _IsCancelWizard;

    public bool IsCancelWizard
    {
        get => _IsCancelWizard;
        set => SetProperty(ref _IsCancelWizard, value);
    }

    /// <summary>
    /// Page-selection validity; GetSelectedPages and CheckErrors set it to true before checking
    /// again.
    /// </summary>
    private bool _isValid;

    public bool IsValid
    {
        get => _isValid;
        set => SetProperty(ref _isValid, value);
    }

    private string _errorMessage;

    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    private readonly INavigationService _navigation;
    private readonly II18n _i18n;
    private readonly IPreferences _preferences;
    /// <summary>
    /// Captured in the constructor and read later by InitializeProperties.
    /// </summary>
    private Dictionary<string, object> _navigationparams;
    private const string CraftingUnitsKey = "unit_Crafting";

    public ICommand ColorPickerCommand => new Command(() => OnColorPickerCommand());
    public ICommand PageChanged => new Command(() => OnPageNavigated());

    public ICommand HolesOnOffCommand => new Command(() => { ExcludeHolesSwitch = !ExcludeHolesSwitch; });

    private bool _IsInHelpMode;
    private bool _blockFiltering;

    /// <summary>
    /// Every step except PrintAndCut gets the generic header; OnCutPathsRemoveBackgroundCommand
    /// replaces it for the remove-background step.
    /// </summary>
    void OnInsertImageWizardPageStepChange()
    {
        if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImagePrintAndCut)
            InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_image_wizard_create_cut_border, "Create Cut Border");
        else
            InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.common_label_insert_image, "Insert Image");
        InvalidateHelpTexts();
    }

    /// <summary>
    /// Image must be set, since GetRBGColors reads its size. Selecting the picker also turns off
    /// pan and zoom through ColorPickerSelected.
    /// </summary>
    public void OnColorPickerCommand()
    {
        GetRBGColors(Image);
        ColorPickerSelected = !ColorPickerSelected;
    }

    /// <summary>
    /// Replaces or appends the "#page=" part of FilePath. For example, "doc.pdf#page=2" with
    /// CurrentPage 5 becomes "doc.pdf#page=5". A null FilePath gives "#page=5".
    /// </summary>
    public void OnPageNavigated()
    {
        var pageIndex = FilePath?.IndexOf("#page=", StringComparison.Ordinal) ?? -1;
        var basePath = pageIndex >= 0 ? FilePath.Substring(0, pageIndex) : FilePath;
        FilePath = basePath + "#page=" + CurrentPage.ToString();
    }

    /// <summary>
    /// Any stored unit other than "mm" counts as imperial.
    /// </summary>
    public MeasurementUnitsEnum  MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;

    /// <summary>
    /// Parameters are captured here, but nothing is read from them until InitializeProperties,
    /// which must be called after construction. Setting the step to options also sets the default
    /// help ids.
    /// </summary>
    public InsertImagePageViewModel(IAnalytics analytics, INavigationService navigation, II18n i18n, IPreferences preferences)
        : base(analytics, navigation)
    {
        _navigation = navigation;
        _i18n = i18n;
        _preferences = preferences;

        // Subscribe to background processing completion event
        _imageWizard.ReducedColoursImageChanged += HandleReducedColoursImageChange;

        InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.common_label_insert_image, "Insert Image");

        ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageOptions;
        ColorPickerSelected = false;
        _navigationparams = _navigation.GetParameters();
    }

    /// <summary>
    /// Runs only when the garbage collector finalizes this object.
    /// </summary>
    ~InsertImagePageViewModel()
    {
        // Unsubscribe from background processing completion event
        _imageWizard.ReducedColoursImageChanged -= HandleReducedColoursImageChange;
    }

    bool NavigatedFromHomePage { get; set; }
    /// <summary>
    /// Reads the navigation parameters in order: DPI default, file name, bytes and type, then
    /// PDF-specific values and parsing, the origin page, the element being edited, and finally the
    /// starting selection and step.
    /// </summary>
    public void InitializeProperties()
    {
        var navigationparams = _navigationparams;

        SetupRadioButtonDPISelected();
        string tmpFileName;
        navigationparams.TryGetValue("FileName", out tmpFileName);
        FileName = tmpFileName;

        byte[] tmpBytes;
        navigationparams.TryGetValue("FileBytes", out tmpBytes);
        FileBytes = tmpBytes;

        InsertImageFileType tmpType;
        navigationparams.TryGetValue("Type", out tmpType);
        Type = tmpType;


        if (Type == InsertImageFileType.PDF)
        {
            string tmpFilePath;
            navigationparams.TryGetValue("FilePath", out tmpFilePath);
            FilePath = tmpFilePath;

            bool tmpIsFromVault;
            navigationparams.TryGetValue("IsFromVault", out tmpIsFromVault);
            IsFromVault = tmpIsFromVault;

            InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_pdf_import_pdf_header, "Import PDF");

            ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
            InsertImageIsPDF = true;
            // Incremented so each load gives a new value and a property change.
            LoadPdfPage++;
            // Not awaited, so parsing continues after this method returns; isParsingFinished gates
            // the PDF OK command until it ends.
            openPDF(FilePath);
            ISPDFSelected = true;

            
        }
        bool tmpFromHomePage;
        navigationparams.TryGetValue("InsertingImageFromHomePage", out tmpFromHomePage);
        NavigatedFromHomePage = tmpFromHomePage;

        if (Type == InsertImageFileType.SVG || Type == InsertImageFileType.EMBEDDEDSVG)
        {
            InsertImageIsSvg = true;
        }
        if (Type == InsertImageFileType.RASTERIMAGE)
        {
            //This object is used when enabeling Remove Background while editing an inserted image (image that was on the document) it is of type RasterImageElement
            object rasterImageElementObject;
            navigationparams.TryGetValue("RasterImageElement", out rasterImageElementObject);
            ImageResult = (RasterImageElement)rasterImageElementObject;
        }
        if (Type == InsertImageFileType.EMBEDDEDSVG)
        {
            object SvgRasterElementObject;
            navigationparams.TryGetValue("EmbeddedSvgElement", out SvgRasterElementObject);
            SvgResult = (EmbeddedSvgElement)SvgRasterElementObject;
        }
        if (Type == InsertImageFileType.JPG || Type == InsertImageFileType.PNG)
        {
            InsertImageIsPNGJPG = true;
        }

        // PrintAndCut is used when the caller passes no selection.
        var tmpSelectedInsertImageEnum = SelectedInsertImageEnum.PrintAndCut;
        if (navigationparams.TryGetValue("SelectedInsertImageEnum", out var outputObject))
        {
            tmpSelectedInsertImageEnum = (SelectedInsertImageEnum)outputObject;
        }
        // Also sets the Next and Back button texts for the chosen selection and file type.
        RadioButtonSelected(tmpSelectedInsertImageEnum);
        if (tmpSelectedInsertImageEnum == SelectedInsertImageEnum.RemoveBackground)
        {
            // Calls FilterImage directly on this thread, bypassing the blocking and rerun checks
            // in Filter, before the remove-background step is shown.
            FilterImage();
            InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageRemoveBackground;
        }
        if (tmpSelectedInsertImageEnum == SelectedInsertImageEnum.CutToPaths)
        {
            InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
            // Cut-to-paths defaults are reset only for an embedded SVG element.
            if (Type == InsertImageFileType.EMBEDDEDSVG)
            {
                InitializeCutToPaths();
            }
        }
    }

    /// <summary>
    /// 1-based page shown in the PDF preview; the CurrentPage mode selects only this page.
    /// </summary>
    private int _currentPage = 1;

    public int CurrentPage
    {
        get => _currentPage;
        set => SetProperty(ref _currentPage, value);
    }

    public bool IsAllPagesSelected
    {
        get => _isAllPagesSelecetd;
        set => SetProperty(ref _isAllPagesSelecetd, value);
    }
    public bool IsSetPagesSelected
    {
        get => _isSetPagesSelected;
        set => SetProperty(ref _isSetPagesSelected, value);
    }
    public bool IsRangeSelected
    {
        get => _isRangeSelected;
        set => SetProperty(ref _isRangeSelected, value);
    }

    /// <summary>
    /// Set to false by the InsertImageIsPDF and InsertImageIsSvg setters when either is true.
    /// </summary>
    private bool _removableBackground = true;

    public bool RemovableBackground
    {
        get => _removableBackground;
        private set => SetProperty(ref _removableBackground, value);
    }
    // triggers action for single execution
    private int _resetPanAndZoomCounter = 0;
    public int ResetPanAndZoomCounter
    {
        get => _resetPanAndZoomCounter;
        private set => SetProperty(ref _resetPanAndZoomCounter, value);
    }
    private int _zoomInCounter = 0;
    public int ZoomInCounter
    {
        get => _zoomInCounter;
        private set => SetProperty(ref _zoomInCounter, value);
    }
    private int _zoomOutCounter = 0;
    public int ZoomOutCounter
    {
        get => _zoomOutCounter;
        private set => SetProperty(ref _zoomOutCounter, value);
    }

    public ICommand ZoomInImage => new Command(() => OnZoomInImage());
    public ICommand ZoomOutImage => new Command(() => OnZoomOutImage());
    public ICommand ZoomToFitImage => new Command(() => OnZoomToFitImage());

    /// <summary>
    /// Each tap gives a new counter value, so the property change fires even when the same button
    /// is tapped repeatedly; the value itself has no other use here.
    /// </summary>
    void OnZoomInImage()
    {
        ZoomInCounter++;
    }
    void OnZoomOutImage()
    {
        ZoomOutCounter++;
    }
    void OnZoomToFitImage()
    {
        ResetPanAndZoomCounter++;
    }

    /// <summary>
    /// Draws skImage at the origin into a bitmap of the same size and reads every pixel into a
    /// width-by-height array indexed [x, y].
    /// </summary>
    public void GetRBGColors(SkiaSharp.SKImage skImage)
    {
        var bitMap = new SkiaSharp.SKBitmap(skImage.Width, skImage.Height);
        using (var canvas = new SkiaSharp.SKCanvas(bitMap))
        {
            canvas.DrawImage(skImage, 0, 0);
        }

        SkiaSharp.SKColor[,] colors = new SkiaSharp.SKColor[bitMap.Width, bitMap.Height];

        for (int y = 0; y < bitMap.Height; y++)
        {
            for (int x = 0; x < bitMap.Width; x++)
            {
                var pixela = bitMap.GetPixel(x, y);
                colors[x, y] = pixela;
            }
        }
    }

    /// <summary>
    /// _blockFiltering stops the four setters below that call Filter from each starting a run
    /// during the reset; no run is started once it is cleared again.
    /// </summary>
    public void ClearValues()
    {
        _blockFiltering = true;
        PickedColor = Colors.White;
        RemoveInnerAreaToggle = true;
        ToleranceValue = 10;
        ColorPickerSelected = false;
        PixelGroupValue = 10;
        _blockFiltering = false;
    }

    static EmbroideryApp.Views.HelpView.ID DefaultHelpId => Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_header;

    private string _cancelButtonHelpId;
    public string CancelButtonHelpId
    {
        get => _cancelButtonHelpId;
        private set => SetProperty(ref _cancelButtonHelpId, value);
    }

    private string _okButtonHelpId;
    public string OkButtonHelpId
    {
        get => _okButtonHelpId;
        private set => SetProperty(ref _okButtonHelpId, value);
    }

    private EmbroideryApp.Views.HelpView.ID _insertImageWizardHeaderHelpId = DefaultHelpId;
    public EmbroideryApp.Views.HelpView.ID InsertImageWizardHeaderHelpId
    {
        get => _insertImageWizardHeaderHelpId;
        set => SetProperty(ref _insertImageWizardHeaderHelpId, value);
    }


    /// <summary>
    /// Print uses the fixed cancel and apply ids. Other selections build ids from the lower-cased
    /// enum name; for example, PrintAndCut gives
    /// "helpid_crafting_machine_canvas_insert_image_cancel_printandcut". The header id follows the
    /// current step.
    /// </summary>
    void InvalidateHelpTexts()
    {
        //replace help texts for cancel and ok button with specialized ones
        if (SelectedRadioButton == SelectedInsertImageEnum.Print)
        {
            CancelButtonHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_cancel.ToString();
            OkButtonHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_apply.ToString();
        }
        else
        {
            CancelButtonHelpId = "helpid_crafting_machine_canvas_insert_image_cancel_" + SelectedRadioButton.ToString().ToLower();
            OkButtonHelpId = "helpid_crafting_machine_canvas_insert_image_apply_" + SelectedRadioButton.ToString().ToLower();
        }
        switch (InsertImageWizardPageStep)
        {
            case InsertImageWizardPageStep.InsertImageCutToPaths:
                InsertImageWizardHeaderHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_cut_to_paths_header;
                break;
            case InsertImageWizardPageStep.InsertImagePrintAndCut:
                InsertImageWizardHeaderHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_print_and_cut_header;
                break;
            case InsertImageWizardPageStep.InsertImagePenToPaths:
                InsertImageWizardHeaderHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_pen_to_paths_header;
                break;
            case InsertImageWizardPageStep.InsertImageRemoveBackground:
                InsertImageWizardHeaderHelpId = Views.HelpView.ID.helpid_crafting_machine_canvas_insert_image_remove_background_header;
                break;
            default:
                InsertImageWizardHeaderHelpId = DefaultHelpId;
                break;
        }
    }

    void BindPointerWheelGestures()
    {
    }

    void UnbindPointerWheelGestures()
    {
    }

    public void SubscribeZoomShortCutKeys()
    {
    }

    public void UnSubscribeZoomShortCutKeys()
    {
        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst))
        {
        }
    }

    private void ShowErrorMessage()
    {
        ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_error_incorrect_page, "Set of page not defined correctly");
    }

    private void ShowNoElementErrorMessage()
    {
        ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found. Only SVG vector images are supported.");
    }

    private void ShowEncryptedErrorMessage()
    {
        ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_error_parse, "Unable to parse the PDF");
    }
    private void ClearErrorMessage()
    {
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Accepts a pair only when "from" is strictly below "to", neither is zero and neither exceeds
    /// TotalPageNumber. With 10 pages, 2 and 5 pass, 5 and 5 fail and 3 and 12 fail.
    /// </summary>
    private bool ValidateInputs(int fromPageNumber, int toPageNumber)
    {
        try
        {
            if (fromPageNumber >= toPageNumber)
            {
                return false;
            }
            if (fromPageNumber == 0 || toPageNumber == 0)
            {
                return false;
            }
            if (fromPageNumber > TotalPageNumber || toPageNumber > TotalPageNumber)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("ValidateInputs", ex);
            return false;
        }
    }

    /// <summary>
    /// Accepts a non-empty list whose pages are all non-zero and no higher than TotalPageNumber,
    /// and stores the outcome in IsValid. For example, with 4 pages [1, 2, 5] is rejected. An empty
    /// or null list returns false without touching IsValid.
    /// </summary>
    public bool ValidateRanges(List<int> pages)
    {
        try
        {
            if (pages != null && pages.Count > 0)
            {
                IsValid = pages.All(value => value != 0 && !(value > TotalPageNumber));
            }
            else
                return false;
            return IsValid;
        }
        catch (Exception ex)
        {
            ExceptionHandler.LogError("ValidateRanges", ex);
            return false;
        }
    }

    /// <summary>
    /// Converts CMYK fractions to #RRGGBB, truncating each channel. For example, c 0, m 1, y 1, k 0
    /// gives "#FF0000", and c 0.5 with k 0 gives red 127.5, truncated to 127, "7F".
    /// </summary>
    internal static string CmykToHex(float c, float m, float y, float k)
    {
        int red = (int)((1 - c) * (1 - k) * 255);
        int green = (int)((1 - m) * (1 - k) * 255);
        int blue = (int)((1 - y) * (1 - k) * 255);

        return $"#{red:X2}{green:X2}{blue:X2}";
    }

    /// <summary>
    /// The special id toggles help mode instead of opening a help page.
    /// </summary>
    async Task ShowHelpTopic(string helpId)
    {
        if (helpId == "not_a_helpid_toggle_help_mode")
        {
            OnToggleHelpMode();
        }
        else
        {
            await _navigation.NavigateAsync("HelpButtonDialog", new Dictionary<string, object> { { Modals.HelpButtonDialogViewModel.IdUrlKey, helpId } });
        }
    }

    #region Help Mode

    /// <summary>
    /// canExecute reads IsInHelpMode, so help ids bound to this command act only while help mode is
    /// on.
    /// </summary>
    public ICommand HelpCommand => new Command(
                                        execute: async (helpViewID) => await OnHelp(helpViewID),
                                        canExecute: (_) => IsInHelpMode);

    /// <summary>
    /// Accepts a HelpView.ID or a plain id string and leaves help mode after showing the topic; any
    /// other argument is ignored.
    /// </summary>
    async Task OnHelp(object? helpViewID)
    {
        if (helpViewID is Views.HelpView.ID actualHelpViewID)
        {
            var support_topic_id = actualHelpViewID.ToString();
            await ShowHelpTopic(support_topic_id);
            IsInHelpMode = false;
        }
        else if (helpViewID is string str)
        {
            await ShowHelpTopic(str);
            IsInHelpMode = false;
        }
    }

    #endregion

    #region InsertImagePage
    #region - InsertImageWizardHeader -
    private string _insertImageWizardHeader;
    public string InsertImageWizardHeader
    {
        get { return _insertImageWizardHeader; }
        set { SetProperty(ref _insertImageWizardHeader, value); }
    }

    #endregion - InsertImageWizardHeader -

    #region - InsertImageIsPDF -
    private bool _insertImageIsPDF;
    /// <summary>
    /// Also updates RemovableBackground, so a PDF never offers background removal.
    /// </summary>
    public bool InsertImageIsPDF
    {
        get { return _insertImageIsPDF; }
        private set
        {
            SetProperty(ref _insertImageIsPDF, value);
            RemovableBackground = !value;
        }
    }
    #endregion - InsertImageIsPDF -

    #region - FileName -
    private string _fileName;
    public string FileName
    {
        get { return _fileName; }
        private set { SetProperty(ref _fileName, value); }
    }
    #endregion - FileName -

    #region - FileBytes -
    private byte[] _bytes;
    public byte[] FileBytes
    {
        get { return _bytes; }
        private set { SetProperty(ref _bytes, value); }
    }
    #endregion - FileBytes -

    #region - ImageResult -
    /// <summary>
    /// The raster element being edited when Type is RASTERIMAGE, taken from the navigation
    /// parameters.
    /// </summary>
    private CraftingDocumentNS.RasterImageElement? _imageResult;
    public CraftingDocumentNS.RasterImageElement? ImageResult
    {
        get { return _imageResult!; }
        private set { SetProperty(ref _imageResult, value); }
    }
    #endregion - ImageResult -

    #region - SvgResult -
    private CraftingDocumentNS.EmbeddedSvgElement? _svgResult;
    public CraftingDocumentNS.EmbeddedSvgElement? SvgResult
    {
        get { return _svgResult!; }
        private set { SetProperty(ref _svgResult, value); }
    }
    #endregion - SvgResult -

    #region - FilePath -
    private string _filePath;
    public string FilePath
    {
        get { return _filePath; }
        private set { SetProperty(ref _filePath, value); }
    }
    #endregion - FilePath -

    #region - IsFromVault -
    private bool _isFromVault;
    public bool IsFromVault
    {
        get { return _isFromVault; }
        private set { SetProperty(ref _isFromVault, value); }
    }
    #endregion - IsFromVault -


    #region - Type -
    private InsertImageFileType _type;
    public InsertImageFileType Type
    {
        get { return _type; }
        private set { SetProperty(ref _type, value); }

    }
    #endregion - Type -


    #region - InsertImageIsSvg -
    private bool _insertImageIsSvg;
    public bool InsertImageIsSvg
    {
        get { return _insertImageIsSvg; }
        private set
        {
            SetProperty(ref _insertImageIsSvg, value);
            RemovableBackground = !value;
        }
    }
    #endregion - InsertImageIsSvg -

    #region - InsertImageIsPNGJPG -
    private bool _insertImageIsPNGJPG;
    public bool InsertImageIsPNGJPG
    {
        get { return _insertImageIsPNGJPG; }
        private set { SetProperty(ref _insertImageIsPNGJPG, value); }
    }
    #endregion - InsertImageIsPNGJPG -


    #region - ShowDPIRadio -
    private bool _showDPIRadio;
    public bool ShowDPIRadio
    {
        get { return _showDPIRadio; }
        set { SetProperty(ref _showDPIRadio, value); }
    }
    #endregion - ShowDPIRadio -

    #region - OkButtonIsEnabled -
    /// <summary>
    /// Starts enabled. OnApplyInsertImage switches it off during its work, and a failed PDF parse
    /// switches it off.
    /// </summary>
    private bool _okButtonIsEnabled = true;
    public bool OkButtonIsEnabled
    {
        get { return _okButtonIsEnabled; }
        private set { SetProperty(ref _okButtonIsEnabled, value); }
    }
    #endregion - OkButtonIsEnabled -


    #region - IsInHelpMode -
    /// <summary>
    /// The two help-button colours are computed from this flag, so their change notifications are
    /// raised as well.
    /// </summary>
    public bool IsInHelpMode
    {
        get => _IsInHelpMode;
        set
        {
            SetProperty(ref _IsInHelpMode, value);
            OnPropertyChanged(nameof(HelpButtonBackgroundColor));
            OnPropertyChanged(nameof(HelpButtonIconColor));
        }
    }
    #endregion - IsInHelpMode -

    /// <summary>
    /// Defaults to true; each change is written to preferences under "IsRoundCornerSelected", which
    /// this class never reads.
    /// </summary>
    private bool _isRoundCornerSelected = true;
    public bool IsRoundCornerSelected
    {
        get => _isRoundCornerSelected;
        set
        {
            SetProperty(ref _isRoundCornerSelected, value);
            _preferences.Set("IsRoundCornerSelected", value);
        }
    }

    /// <summary>
    /// Sent as AddBorderMarginInMm in the border settings of the result.
    /// </summary>
    private double _marginInMm = 2.5;
    public double MarginInMm
    {
        get => _marginInMm;
        set => SetProperty(ref _marginInMm, value);
    }

    private bool _excludeHolesSwitch;
    public bool ExcludeHolesSwitch
    {
        get => _excludeHolesSwitch;
        set => SetProperty(ref _excludeHolesSwitch, value);
    }

    private bool _removeInnerAreaToggle = true;
    public bool RemoveInnerAreaToggle
    {
        get { return _removeInnerAreaToggle; }
        // Like the other removal settings, every set starts a filter run.
        set { SetProperty(ref _removeInnerAreaToggle, value); Filter(); }
    }


    private bool _colorPickerSelected = false;
    /// <summary>
    /// Pan and zoom are turned off while the colour picker is active, so taps on the image are left
    /// to the picker.
    /// </summary>
    public bool ColorPickerSelected
    {
        get => _colorPickerSelected;
        set
        {
            SetProperty(ref _colorPickerSelected, value);
            ZoomAndPanEnabled = !value;
        }
    }

    /// <summary>
    /// Incremented once per PDF load so each load gives a new value.
    /// </summary>
    private int _loadPdfPage = 0;
    public int LoadPdfPage
    {
        get => _loadPdfPage;
        set => SetProperty(ref _loadPdfPage, value);
    }
    private bool _zoomAndPanEnabled = true;
    public bool ZoomAndPanEnabled
    {
        get => _zoomAndPanEnabled;
        set => SetProperty(ref _zoomAndPanEnabled, value);
    }


    public ICommand RoundOrSharpCommand => new Command(() => RoundOrSharpCornersSelected());

    public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

    public ICommand NextClicked => new Command(() => OnNextClickOnMainOptions());

    void OnNextClickOnMainOptions()
    {
    }

    void OnToggleHelpMode()
    {
        IsInHelpMode = !IsInHelpMode;
    }

    public List<string> BorderPathsToDraw = new List<string>();


    /// <summary>
    /// Builds the InsertImageResult and leaves the wizard. For PDFs it first requires a valid,
    /// non-empty page selection with at least one page that has path commands. On failure it shows
    /// the matching message and stays on the page.
    /// </summary>
    async Task OpenFileAndClose()
    {
        List<int> pages = new List<int>();

        IsClosingWizard = true;
        ClearErrorMessage();
        if (ISPDFSelected)
        {
            pages = GetSelectedPages();
            // && binds tighter than ||, so this reads (pages not null and empty) or IsValid false.
            if (pages != null && pages.Count <= 0 || IsValid == false)
            {
                ShowErrorMessage();
                IsValid = false;
                return;
            }
            else
            {
                var value = CheckAnyPageWithOneSvg(pages);
                if (!value)
                {
                    ShowNoElementErrorMessage();
                    return;
                }
            }

        }


        // The border is always grouped and uses white as the material colour; margin, holes and
        // corner style come from the wizard's settings.
        var craftingBorderSettings = new CraftingMachineCanvasPageViewModel.CraftingBorderSettings
        {
            AddBorderMarginInMm = MarginInMm,
            ExcludeHolesSwitch = ExcludeHolesSwitch,
            IsAddborderGroupedToggled = true,
            IsRoundCornerSelected = IsRoundCornerSelected,
            MaterialColor = Colors.White,
        };

        // SVGElements carries every converted page and PageNumbers the selected ones; for non-PDF
        // files the page list is empty.
        var insertImageResult = new InsertImageResult
        {
            FileName = FileName,
            Type = Type,
            FilePath = FilePath,
            FileResult = FileBytes,
            Image = TransformedImage,
            InsertImage = this.SelectedRadioButton,
            InsertPDFImage = this.SelectedPDFRadioButton,
            BorderSettings = craftingBorderSettings,
            SVGElements = getConvertedPages(),
            PageNumbers = pages,
        };

        // Returning to the canvas carries the stored documents; both static values are then
        // cleared so the next wizard starts fresh.
        if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
        {
            await _navigation.NavigateAsync("CraftingMachineCanvasPage", new Dictionary<string, object>
                    {
                        {"InsertImageResult", insertImageResult },
                        {"CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments },
                        {"InsertingImageFromHomePage", false },
                        {"SetNewProjectName", this.FileName }

                    });

            CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
            CraftingMachineCanvasPageViewModel.CraftingDocuments = null;
        }
        else
        {
            await _navigation.GoBackAsync(
               modalParameters: new Dictionary<string, object>
               {
                            { "InsertImageResult", insertImageResult },
                    { "InsertingImageFromHomePage", NavigatedFromHomePage },
                    { "SetNewProjectName", this.FileName },
               }
           );
        }

    }

    void Close()
    {
        _navigation.GoBackAsync();
    }

    public Microsoft.Maui.Graphics.Color HelpButtonBackgroundColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");

    public Microsoft.Maui.Graphics.Color HelpButtonIconColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

    /// <summary>
    /// The setter of IsRoundCornerSelected also stores the new choice in preferences.
    /// </summary>
    public void RoundOrSharpCornersSelected()
    {
        IsRoundCornerSelected = !IsRoundCornerSelected;
    }
    #endregion
}
