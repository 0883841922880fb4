/*
 * Runs a multi-step wizard that prepares a raster image, SVG or PDF for insertion into a crafting
 * document. InitializeProperties reads the navigation parameters captured by the constructor, sets
 * the file type and the starting option, and for a PDF starts openPDF in the background; openPDF
 * turns each page's vector paths into an SVG string and records whether the page had any path
 * commands. The option radio buttons and the InsertImageWizardPageStep property drive button
 * captions, headers and help ids, and the apply and cancel commands either move between steps
 * (options, print-and-cut, cut-to-paths, remove background) or finish. Background removal and
 * colour reduction share image state: Image holds the source, TransformedImage holds the latest
 * filtered result, and the image wizard object produces reduced-colour previews. OpenFileAndClose
 * packs the choices into an InsertImageResult and navigates either to the canvas page or back.
 */
using Cyvarix.Crafting.Views.Modals;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;
using CraftingDocumentNS;
using Button = Microsoft.Maui.Controls.Button;
using CommunityToolkit.Maui.Converters;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.Utility;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using System.Diagnostics;
using static Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel;
using Path = Microsoft.Maui.Controls.Shapes.Path;
using Rectangle = Microsoft.Maui.Graphics.Rect;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using SkiaSharp;
using Microsoft.Maui.Controls.Shapes;
using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.ViewModels
{
    public class InsertImagePageViewModel : ViewModelBase
    {
        private int NumberOfPages;
        private bool TextAvailability;
        /// <summary>
        /// Cleared when openPDF starts and set once parsing ends, whether it finished, found
        /// encryption or failed; OnApplyInsertPDF does nothing while it is false.
        /// </summary>
        private bool isParsingFinished;
        /// <summary>
        /// Taken from the opened PDF; when it is true, openPDF stops before reading any page.
        /// </summary>
        private bool IsEncrypted;
        /// <summary>
        /// Set only by openPDF's catch; while it is true, EnableDisableControls keeps the parse
        /// error message on screen.
        /// </summary>
        public bool ErrorDuringParsing;

        /// <summary>
        /// Default for the small-area filter; InitializeCutToPaths resets it to the same 10.
        /// </summary>
        public double _filterSmallAreasValue = 10.0d;
        /// <summary>
        /// Colour count used for the reduced-colour preview.
        /// </summary>
        public int _numberOfColors = 10;

        public double FilterSmallAreasValue
        {
            get => _filterSmallAreasValue;
            set => SetProperty(ref _filterSmallAreasValue, value);
        }

        /// <summary>
        /// The preview refresh runs on every set, even when SetProperty reports no change, because
        /// the call does not depend on its result.
        /// </summary>
        public int NumberOfColors
        {
            get => _numberOfColors;
            set
            {
                SetProperty(ref _numberOfColors, value);
                UpdatePreviewForReducedColours();
            }
        }
        /// <summary>
        /// Starts at 100, and InitializeCutToPaths sets it to 100 again; nothing else in this class
        /// changes it.
        /// </summary>
        public int MaximumColors { get; set; } = 100;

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
        /// Resets the cut-to-paths controls to their defaults: 100 maximum colours, small-area
        /// filter 10, overlap removal on and stroke width 3. InitializeProperties calls it only
        /// when an embedded SVG opens directly at the cut-to-paths step.
        /// </summary>
        public void InitializeCutToPaths()
        {
            MaximumColors = 100;
            FilterSmallAreasValue = 10;
            RemoveOverlap = true;
            CurrentStrokeWidth = 3;

        }

        /// <summary>
        /// Prefers TransformedImage over Image, so colour reduction works on the background-removed
        /// picture when one exists. The image and colour count go to the image wizard, which is
        /// asked for the reduced image with a 500 ms schedule. A redraw happens here only when that
        /// call succeeds; otherwise the redraw is left to HandleReducedColoursImageChange, which
        /// runs on the wizard's ReducedColoursImageChanged event.
        /// </summary>
        private void UpdatePreviewForReducedColours()
        {
            var image = TransformedImage ?? Image;
            // With no image loaded there is nothing to reduce, so the wizard is left untouched.
            if (image == null)
            {
                return;
            }

            var colours = _numberOfColors;
            _imageWizard.Image = image;
            _imageWizard.ReducedColours = colours;

            if (_imageWizard.TryGetImageForReducedColours(out _, scheduleUpdateInMilliseconds: 500))
            {
                PreviewImageRedraw?.Invoke();
            }
        }

        /// <summary>
        /// The event can arrive on any thread, so the work is posted to the main thread. There the
        /// image is fetched with no scheduling delay (null), and the preview is redrawn only if an
        /// image is available.
        /// </summary>
        private void HandleReducedColoursImageChange(object? sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _ = _imageWizard.ReducedColours; // force update image, in case ReducedColours was changed in other thread
                if (_imageWizard.TryGetImageForReducedColours(out _, null))
                {
                    PreviewImageRedraw?.Invoke();
                }
            });
        }

        /// <summary>
        /// Print is the one option for which InvalidateHelpTexts uses fixed help ids.
        /// </summary>
        private SelectedInsertImageEnum _selectedRadioButton = SelectedInsertImageEnum.Print;

        public SelectedInsertImageEnum SelectedRadioButton
        {
            get => _selectedRadioButton;

            set
            {
                // Help ids depend on the option, so they are rebuilt only when the value really
                // changes.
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
        /// True selects PreferencesDpiExtensions.DefaultDPIforSVG and false selects 96 (see
        /// DPIforSVGFromBool); the chosen value is written to preferences on every toggle.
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

        public string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        /// <summary>
        /// Held as typed text and parsed with int.TryParse in GetSelectedPages;
        /// EnableDisableControls clears it or prefills it whenever the PDF option changes.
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
        /// Comma-separated page list such as "1,3-5"; GetSelectedPages removes the spaces before
        /// GetPageRange parses it.
        /// </summary>
        private string _range;
        public string Range
        {
            get => _range;
            set => SetProperty(ref _range, value);
        }

        /// <summary>
        /// Set from the PDF's page count in openPDF; it bounds every page validation and defines
        /// the "All" selection.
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
                // Only a real step change updates the header and help ids.
                if (SetProperty(ref _insertImageWizardPageStep, value))
                {
                    OnInsertImageWizardPageStepChange();
                }
            }
        }

        public ICommand CancelInsertImage => new Command(() => OnCancelInsertImage());
        public ICommand ApplyInsertImage => new AsyncRelayCommand(() => OnApplyInsertImage());
        public ICommand ApplyInsertPDF => new AsyncRelayCommand(() => OnApplyInsertPDF());
        public ICommand RadioButtonCommand => new Command<SelectedInsertImageEnum>(RadioButtonSelected);
        public ICommand RadioPDFButtonCommand => new Command<SelectedInsertPDFEnum>(RadioPDFButtonSelected);

        public ICommand RadioButtonDPICommand => new Command(() => OnRadioButtonDPISelected());
        /// This is controlling the behavior of the
        /// RadioButtonDPICommand
        ///
        /// When true, the DPI is reset to DefaultDPi on every re-creation of insertImagePage. That means, it does NOT
        /// remember the user's last DPI selection
        ///
        /// When false, the selection persists and will be used next time when a vector file is imported.
        private bool ResetDPIToDefaultEveryTime => true;
        /// <summary>
        /// Element being edited, handed in through navigation for RASTERIMAGE files; _svgResult
        /// plays the same role for EMBEDDEDSVG.
        /// </summary>
        private CraftingDocumentNS.RasterImageElement _imageResult;
        private CraftingDocumentNS.EmbeddedSvgElement _svgResult;

        /// <summary>
        /// Example: true gives PreferencesDpiExtensions.DefaultDPIforSVG, and false gives 96.
        /// </summary>
        private static int DPIforSVGFromBool(bool isSelectedDefaultDpi) => isSelectedDefaultDpi ? PreferencesDpiExtensions.DefaultDPIforSVG : 96;

        /// <summary>
        /// Because ResetDPIToDefaultEveryTime returns true, the first branch is the one that runs:
        /// the default option is selected and the default DPI is stored, so the stored preference
        /// matches the radio state before the page is shown.
        /// </summary>
        private void SetupRadioButtonDPISelected()
        {
            if (ResetDPIToDefaultEveryTime)
            {
                IsSelectedDefaultDpi = true;
                _preferences.SetDPIforSVG(DPIforSVGFromBool(IsSelectedDefaultDpi));
            }
            else
            {
                var dpiAsInt = _preferences.GetDPIforSVGOrDefault();
                IsSelectedDefaultDpi = dpiAsInt == PreferencesDpiExtensions.DefaultDPIforSVG;
            }
        }

        /// <summary>
        /// Flips between the two DPI choices and stores the matching DPI at once, so the preference
        /// always reflects the radio state.
        /// </summary>
        private void OnRadioButtonDPISelected()
        {
            IsSelectedDefaultDpi = !IsSelectedDefaultDpi;
            _preferences.SetDPIforSVG(DPIforSVGFromBool(IsSelectedDefaultDpi));
        }

        public ICommand RemoveBackgroundCommand => new Command(() => OnCutPathsRemoveBackgroundCommand());
        /// <summary>
        /// Both captions depend on the selected option and on Type, so they are recomputed after
        /// every selection.
        /// </summary>
        public void RadioButtonSelected(SelectedInsertImageEnum item)
        {
            SelectedRadioButton = item;
            SetTextOfNextButton();
            SetTextOfBackButton();
        }

        /// <summary>
        /// Order matters: EnableDisableControls resets the page fields for the new option and may
        /// clear the error, and only then does CheckErrors report pages without vector content.
        /// </summary>
        public void RadioPDFButtonSelected(SelectedInsertPDFEnum item)
        {
            SelectedPDFRadioButton = item;
            EnableDisableControls();
            SetTextOfNextButton();
            CheckErrors();
        }
        /// <summary>
        /// Clears the message and marks the input valid. For All and Range it then reports pages
        /// that have no vector content through GetPageDetailsNoSVG; for the other options only the
        /// cleared message remains.
        /// </summary>
        void CheckErrors()
        {
            try
            {
                var pages = new List<int>();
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
                        pages.Add(CurrentPage);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("GetSelectedPages", ex);
            }
        }

        /// <summary>
        /// Set just before the wizard navigates away, on both the finish and the cancel paths;
        /// IsCancelWizard is set only on the cancel paths.
        /// </summary>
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
        /// Goes back one step where an earlier step exists, and otherwise leaves the wizard. From
        /// remove-background, the filter settings are reset and TransformedImage is restored to the
        /// source, so the previous print-and-cut or cut-to-paths step sees the unfiltered picture.
        /// From cut-to-paths on an existing raster or embedded-SVG element, the wizard closes. From
        /// print-and-cut it returns to options. Anything else leaves the wizard, either to the
        /// canvas page or back.
        /// </summary>
        void OnCancelInsertImage()
        {
            if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageRemoveBackground)
            {
                // ClearValues blocks filtering while it resets, so the resets do not start
                // background filter runs.
                ClearValues();
                switch (SelectedRadioButton)
                {
                    case SelectedInsertImageEnum.PrintAndCut:
                        _imageWizard.Image = Image;
                        TransformedImage = Image;
                        RedrawImage?.Invoke(Image);
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                        return;
                    case SelectedInsertImageEnum.CutToPaths:
                        _imageWizard.Image = Image;
                        TransformedImage = Image;
                        RedrawImage?.Invoke(Image);
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
                        return;
                }
            }
            // An existing raster or embedded-SVG element opens straight at this step, so there is
            // no earlier step to return to; SetTextOfBackButton labels the button Cancel for the
            // same case.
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
            }
            else if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
            {
                IsClosingWizard = true;
                IsCancelWizard = true;
                var navigationParams = new Dictionary<string, object>
                        {
                            { "CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments },
                            { "InsertingImageFromHomePage", false }
                        };
                _navigation.NavigateAsync(nameof(CraftingMachineCanvasPage), navigationParams);

                // Clearing the static flag stops a later wizard, opened from elsewhere, from
                // routing back to the canvas.
                CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
            }
            else
            {
                IsClosingWizard = true;
                IsCancelWizard = true;
                _navigation.GoBackAsync(new Dictionary<string, object> { { "InsertingImageFromHomePage", NavigatedFromHomePage } }).FireAndForgetSafeAsync();
            }
        }

        async Task OnApplyInsertPDF()
        {
            // The method stops when OK is disabled or while a PDF is still being parsed.
            if (!OkButtonIsEnabled || !IsParsingFinished())
            {
                return;
            }
            // The result leaves with Type SVG and InsertImage PDFAndCut. The converted page SVGs
            // travel in SVGElements, and the chosen pages are resolved in OpenFileAndClose because
            // ISPDFSelected is set.
            _imageWizard.Image = TransformedImage;
            Image = TransformedImage;
            Type = InsertImageFileType.SVG;
            SelectedRadioButton = SelectedInsertImageEnum.PDFAndCut;
            await OpenFileAndClose();
        }
        /// <summary>
        /// OkButtonIsEnabled also guards against re-entry: it is cleared on entry and restored at
        /// the end, so a second tap during an await returns early.
        /// </summary>
        async Task OnApplyInsertImage()
        {
            if (!OkButtonIsEnabled)
            {
                return;
            }
            OkButtonIsEnabled = false;
            // When remove-background is applied, the filtered picture becomes the new source
            // Image, so later steps and a later cancel start from it.
            if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageRemoveBackground)
            {
                ClearValues();
                switch (SelectedRadioButton)
                {
                    case SelectedInsertImageEnum.PrintAndCut:
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                        break;
                    case SelectedInsertImageEnum.CutToPaths:
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
                        // Rebuilds the colour preview from the newly adopted background-removed
                        // image.
                        UpdatePreviewForReducedColours();
                        break;
                    default:
                        _imageWizard.Image = TransformedImage;
                        Image = TransformedImage;
                        await OpenFileAndClose();
                        break;
                }
            }
            else if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImageOptions)
            {
                if (SelectedRadioButton == SelectedInsertImageEnum.PrintAndCut)
                {
                    InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImagePrintAndCut;
                }
                else
                {
                    await OpenFileAndClose();
                }
            }
            else
            {
                // The print-and-cut and cut-to-paths steps finish here.
                await OpenFileAndClose();
            }
            OkButtonIsEnabled = true;
        }
        /// <summary>
        /// The header is set after the step change on purpose: OnInsertImageWizardPageStepChange
        /// sets the generic "Insert Image" header for every step except print-and-cut, and that
        /// would overwrite it. Filter starts a background removal with the current picker settings.
        /// </summary>
        void OnCutPathsRemoveBackgroundCommand()
        {
            InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageRemoveBackground;
            Filter();
            InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_image_remove_background, "remove background");
        }
        /// <summary>
        /// For a PDF the caption set in InitializeProperties stays. PrintAndCut always shows Next.
        /// CutToPaths shows Next only for PNG or JPG; for example an SVG with CutToPaths shows OK.
        /// Every other option shows OK.
        /// </summary>
        private void SetTextOfNextButton()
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
                        {
                            ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
                        }
                        else
                        {
                            ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
                        }
                        break;
                    default:
                        ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
                        break;
                }
            }

        }
        /// <summary>
        /// Cancel appears only for CutToPaths on an existing raster or embedded-SVG element, which
        /// matches OnCancelInsertImage closing the wizard directly in that case; every other case
        /// says Back.
        /// </summary>
        private void SetTextOfBackButton()
        {
            if (SelectedRadioButton == SelectedInsertImageEnum.CutToPaths)
            {
                if (Type == InsertImageFileType.EMBEDDEDSVG || Type == InsertImageFileType.RASTERIMAGE)
                {
                    CloseOrBackText = _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
                }
                else
                {
                    CloseOrBackText = _i18n.GetString2(LanguageKeys.common_label_back, "Back");
                }
            }
            else
            {
                CloseOrBackText = _i18n.GetString2(LanguageKeys.common_label_back, "Back");
            }

        }
        public bool IsParsingFinished()
        {
            return isParsingFinished;
        }
        bool IsFileEncrypted()
        {
            return IsEncrypted;
        }

        /// <summary>
        /// Grows by one each time an encrypted PDF is detected, so each detection raises a change
        /// notification even if the value had been raised before.
        /// </summary>
        int _isEncrypted;

        public int EncryptedStatus
        {
            get => _isEncrypted;
            set => SetProperty(ref _isEncrypted, value);
        }

        /// <summary>
        /// Set true only when a PDF is opened in InitializeProperties; OpenFileAndClose then
        /// requires a valid page selection.
        /// </summary>
        bool _isPDFSelected;

        public bool ISPDFSelected
        {
            get => _isPDFSelected;
            set => SetProperty(ref _isPDFSelected, value);
        }

        /// <summary>
        /// Set by GetPageDetailsNoSVG when some pages lack vector content; EnableDisableControls
        /// keeps the warning visible while it is true.
        /// </summary>
        bool _isInvalidSvg;

        public bool IsInvalidSvg
        {
            get => _isInvalidSvg;
            set => SetProperty(ref _isInvalidSvg, value);
        }

        /// <summary>
        /// One builder per PDF page, in page order; a page with no paths keeps an empty builder.
        /// SvgStatusInPage is the parallel list of flags, true when at least one path command was
        /// written for that page, and StringInPages holds each page's text.
        /// </summary>
        List<StringBuilder> pageSvg = new List<StringBuilder>();
        List<bool> SvgStatusInPage = new List<bool>();
        List<string> StringInPages = new List<string>();
        public void SubscribeZoomShortCutKeys()
        {
        }

        public void UnSubscribeZoomShortCutKeys()
        {
            bool isMac = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst);
        }

        /// <summary>
        /// Returns the field itself, so the InsertImageResult built in OpenFileAndClose holds the
        /// very same list.
        /// </summary>
        public List<StringBuilder> getConvertedPages()
        {
            return pageSvg;
        }

        public bool checkAnyPageWithNoSvg(List<int> pages)
        {
            try
            {
                bool lowerBound = !pages.Any(x => x > NumberOfPages);
                bool SvgPresent = pages.Any(x => !SvgStatusInPage.ElementAt(x - 1));

                return lowerBound || SvgPresent;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("checkAnyPageWithNoSvg", ex);
                return false;
            }
        }
        /// <summary>
        /// Page numbers are 1-based, so page x reads SvgStatusInPage[x - 1]. Example: pages {2, 3}
        /// with flags [true, false, false] gives false. A page 0 or one past the list makes
        /// ElementAt throw; the exception is logged and the method answers false.
        /// </summary>
        public bool CheckAnyPageWithOneSvg(List<int> pages)
        {
            try
            {
                return pages.Any(x => SvgStatusInPage.ElementAt(x - 1));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("CheckAnyPageWithNoSvg", ex);
                return false;
            }
        }

        /// <summary>
        /// All flags false, which includes an empty list, shows the single "no compatible images"
        /// text. If some flags are false, their 1-based page numbers are listed. Example: flags
        /// [true, false, true, false] give indices 1 and 3, then pages 2 and 4, and the text "Pages
        /// 2, 4 contain unsupported objects...". A single such page uses the single-page text. When
        /// every flag is true, the message is left as it was.
        /// </summary>
        void GetPageDetailsNoSVG()
        {
            IsInvalidSvg = false;
            if (SvgStatusInPage.All(x => x == false))
            {
                ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found.Only SVG vector images are supported.") ?? "";
                return;
            }
            if (SvgStatusInPage.Any(x => x == false))
            {
                List<int> indices = SvgStatusInPage.Select((value, index) => new { value, index }).Where(x => x.value == false).Select(x => x.index).ToList();
                indices = indices?.Select(x => x + 1).ToList();
                string strIndexes = indices?.Count > 1 ? string.Join(", ", indices) : indices?.FirstOrDefault().ToString();
                if (indices != null && indices.Count > 0)
                {
                    IsInvalidSvg = true;
                    if (indices.Count == 1)
                    {
                        ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found. Only SVG vector images are supported.") ?? "";
                    }
                    else
                    {
                        ErrorMessage = ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_import_multiple_page, "Pages") + " " + strIndexes + " " + _i18n.GetString2(LanguageKeys.crafting_pdf_import__invalid_multiple_svg, " contain unsupported objects that will not be imported. Only SVG vector images are supported.");
                    }
                }
            }
        }
        public List<string> getStringsInPage()
        {
            return StringInPages;
        }

        /// <summary>
        /// Called by InitializeProperties without await, so the parse continues after the page is
        /// set up; isParsingFinished and ErrorDuringParsing tell the rest of the class how it
        /// ended.
        /// </summary>
        public async Task openPDF(string filePath)
        {
            ErrorDuringParsing = false;
            isParsingFinished = false;
            pageSvg = new List<StringBuilder>();
            try
            {
                await Task.Run(() =>
                {
                    // The task's thread runs under en-US culture while the PDF is converted, so
                    // numbers interpolated into the SVG (width, height, stroke-width) use a dot as
                    // the decimal separator; the saved cultures are put back at the end.
                    CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    CultureInfo currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                    string filepath = filePath;
                    var parserOption = new UglyToad.PdfPig.ParsingOptions();
                    string password = "";
                    parserOption.Password = password;
                    // With missing fonts skipped, PdfPig still opens the file, so the vector
                    // content of such PDFs can be read.
                    parserOption.SkipMissingFonts = true;
                    using (PdfDocument document = PdfDocument.Open(filepath, parserOption))
                    {
                        // The page count is recorded before the encryption check, so it is known
                        // even for an encrypted file.
                        TotalPageNumber = document.NumberOfPages;
                        IsEncrypted = document.IsEncrypted;
                        SvgStatusInPage = new List<bool>();
                        // An encrypted file is counted as finished without error and no page is
                        // read; SvgStatusInPage stays empty, and the EncryptedStatus bump notifies
                        // listeners.
                        if (IsEncrypted)
                        {
                            ErrorDuringParsing = false;
                            isParsingFinished = true;
                            EncryptedStatus = EncryptedStatus + 1;
                            return;
                        }

                        // For each page the text is recorded, and if the page has any paths an svg
                        // root is written sized to the page width and height in PDF units.
                        foreach (UglyToad.PdfPig.Content.Page page in document.GetPages())
                        {
                            StringBuilder svgWriter = new StringBuilder();
                            bool isSvgPresent = false;
                            StringInPages.Add(page.Text);

                            if (page.Paths.Count > 0)
                            {
                                svgWriter.AppendLine($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{page.Width}\" height=\"{page.Height}\">");
                                foreach (var pdfPath in page.Paths)
                                {
                                    // Each path is built in its own builder and appended to the
                                    // page only when it is complete, so a path whose conversion
                                    // throws is dropped while the rest of the page continues.
                                    try
                                    {
                                        StringBuilder subPathWriter = new StringBuilder();
                                        // Fill and stroke colours come from the PDF colour's RGB
                                        // values, written as hex without alpha; a path that is not
                                        // filled or not stroked gets "none".
                                        var fillColor = pdfPath.IsFilled ? $"fill:{Color.FromRgb(pdfPath.FillColor.ToRGBValues().r, pdfPath.FillColor.ToRGBValues().g, pdfPath.FillColor.ToRGBValues().b).ToArgbHex(false)}" : "fill:none";
                                        var stroke = pdfPath.IsStroked ? $"stroke:{Color.FromRgb(pdfPath.StrokeColor.ToRGBValues().r, pdfPath.StrokeColor.ToRGBValues().g, pdfPath.StrokeColor.ToRGBValues().b).ToArgbHex(false)}" : "stroke:none";
                                        // Turns the filling rule's enum name into an SVG fill-rule
                                        // keyword: "NonZeroWinding" becomes "nonzerowinding" and
                                        // then "nonzero", and "EvenOdd" becomes "evenodd".
                                        var fillingRule = "fill-rule:" + Regex.Replace(pdfPath.FillingRule.ToString().ToLower(), "winding", string.Empty, RegexOptions.IgnoreCase);
                                        var strokeWidth = $"stroke-width:{pdfPath.LineWidth}";
                                        // The line cap is the enum name in lower case; for
                                        // example, a value named Round becomes "round".
                                        var strokeLineCap = "stroke-linecap:" + pdfPath.LineCapStyle.ToString().ToLower();

                                        // Opens a path element whose d attribute stays open until
                                        // every command of every subpath has been written.
                                        subPathWriter.AppendLine($"<path style=\"{fillColor};{stroke};{strokeLineCap};{fillingRule};{strokeWidth}\" d=\"");

                                        StringBuilder pathWriter = new StringBuilder();

                                        foreach (PdfSubpath subPath in pdfPath)
                                        {
                                            foreach (PdfSubpath.IPathCommand method in subPath.Commands)
                                            {
                                                // A page counts as having SVG only if it has at
                                                // least one command, so a page whose paths have no
                                                // commands gets an svg root but a false flag.
                                                isSvgPresent = true;
                                                // WriteSvg receives the page height, which it uses
                                                // to flip the y axis from PDF's bottom-up
                                                // coordinates to SVG's top-down ones.
                                                method.WriteSvg(pathWriter, page.Height);
                                            }
                                        }
                                        subPathWriter.AppendLine($"{pathWriter.ToString()}");

                                        subPathWriter.AppendLine("\" />");
                                        svgWriter.Append(subPathWriter.ToString());
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                svgWriter.AppendLine($" </svg>");
                            }
                            SvgStatusInPage.Add(isSvgPresent);
                            pageSvg.Add(svgWriter);
                        }
                        // Skipped for a PDF with no pages, in which case no page message is
                        // produced.
                        if (SvgStatusInPage != null && SvgStatusInPage.Count > 0)
                        {

                            GetPageDetailsNoSVG();
                        }
                        isParsingFinished = true;
                    }
                    System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = currentUICulture;
                });
            }
            catch (Exception ex)
            {
                // Any failure to open or read the file shows the parse error, disables OK and
                // marks parsing finished, so nothing waits on a parse that will never complete.
                ShowEncryptedErrorMessage();
                ErrorDuringParsing = true;
                OkButtonIsEnabled = false;
                isParsingFinished = true;
                ExceptionHandler.LogError("openPDF", ex);
            }
        }

        /// <summary>
        /// Returns 1-based page numbers for the PDF option. All returns 1..TotalPageNumber and
        /// shows the no-element error if none of those pages has vector content, but the list is
        /// still returned. From needs both fields to parse; if either does not, the list is empty
        /// and IsValid stays true, and OpenFileAndClose then rejects the empty list. Every other
        /// option returns just CurrentPage. Any exception gives an empty list.
        /// </summary>
        private List<int> GetSelectedPages()
        {
            try
            {
                var pages = new List<int>();
                ClearErrorMessage();
                IsValid = true;
                switch (SelectedPDFRadioButton)
                {
                    case SelectedInsertPDFEnum.All:
                        pages = Enumerable.Range(1, TotalPageNumber).Select(i => i).ToList();

                        if (!CheckAnyPageWithOneSvg(pages))
                        {
                            ShowNoElementErrorMessage();
                        }
                        break;

                    case SelectedInsertPDFEnum.From:
                        {
                            if (int.TryParse(FromPageNumber, out int fromPage) && int.TryParse(ToPageNumber, out int toPage))
                            {
                                IsValid = ValidateInputs(fromPage, toPage) == true ? true : false;
                                if (IsValid)
                                {
                                    // Inclusive range: from 2 to 4 gives a count of 4 - 2 + 1 = 3,
                                    // so the pages are [2, 3, 4].
                                    pages = Enumerable.Range(fromPage, toPage - fromPage + 1).ToList();
                                }
                                else
                                {
                                    ShowErrorMessage();
                                }
                            }
                        }
                        break;
                    case SelectedInsertPDFEnum.Range:
                        // A null Range throws here; the exception is caught below and gives an
                        // empty list.
                        Range = Range.Replace(" ", "");
                        pages = GetPageRange();
                        if (IsValid)
                        {
                            // IsValid takes the validation result; when it is true, break skips
                            // the error message that follows.
                            if ((IsValid = ValidateRanges(pages)))
                            {
                                break;
                            }
                        }
                        ShowErrorMessage();
                        break;
                    default:
                        pages.Add(CurrentPage);
                        break;
                }
                return pages;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("GetSelectedPages", ex);
                return new List<int>();
            }
        }
        /// <summary>
        /// Splits on commas and expands each "a-b" piece inclusively: "1,3-5" gives [1, 3, 4, 5].
        /// Duplicates are kept, so "2,1-3" gives [2, 1, 2, 3], and a reversed piece such as "5-3"
        /// adds nothing. An empty piece, from "" or a trailing comma in "1,", sets IsValid false
        /// and shows the error, and parsing continues. A non-number makes int.Parse throw, and the
        /// method returns an empty list.
        /// </summary>
        public List<int> GetPageRange()
        {
            try
            {
                var pages = new List<int>();
                foreach (var range in Range.Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(range))
                    {
                        if (range.Contains("-"))
                        {
                            var parts = range.Split('-');
                            int start = int.Parse(parts[0]);
                            int end = int.Parse(parts[1]);
                            for (int i = start; i <= end; i++)
                            {
                                pages.Add(i);
                            }
                        }
                        else
                        {
                            pages.Add(int.Parse(range));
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

        /// <summary>
        /// 1-based page shown in the viewer, used for the current-page option and for
        /// OnPageNavigated.
        /// </summary>
        private int _currentPage = 1;

        public int CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }

        private bool _isAllPagesSelecetd;

        public bool IsAllPagesSelected
        {
            get => _isAllPagesSelecetd;
            set => SetProperty(ref _isAllPagesSelecetd, value);
        }
        private bool _isSetPagesSelected;

        public bool IsSetPagesSelected
        {
            get => _isSetPagesSelected;
            set => SetProperty(ref _isSetPagesSelected, value);
        }
        private bool _isRangeSelected;

        public bool IsRangeSelected
        {
            get => _isRangeSelected;
            set => SetProperty(ref _isRangeSelected, value);
        }
        /// <summary>
        /// The error is cleared unless a parse failure or a partial-SVG warning must stay visible.
        /// Then the input panels for the chosen option are shown and the others are cleared. From
        /// prefills the whole document; for a 12-page PDF the fields read "1" and "12".
        /// </summary>
        public void EnableDisableControls()
        {
            try
            {
                if (!(ErrorDuringParsing || IsInvalidSvg))
                {
                    ClearErrorMessage();
                }
                switch (SelectedPDFRadioButton)
                {
                    case SelectedInsertPDFEnum.All:
                        IsAllPagesSelected = true;
                        Range = "";
                        IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        FromPageNumber = "";
                        ToPageNumber = "";
                        break;
                    case SelectedInsertPDFEnum.CurrentPage:
                        Range = "";
                        IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        FromPageNumber = "";
                        ToPageNumber = "";
                        break;
                    case SelectedInsertPDFEnum.From:
                        IsSetPagesSelected = true;
                        Range = "";
                        IsRangeSelected = false;
                        FromPageNumber = "1";
                        ToPageNumber = TotalPageNumber.ToString();
                        break;
                    case SelectedInsertPDFEnum.To:
                        IsSetPagesSelected = true;
                        IsRangeSelected = false;
                        Range = "";
                        break;
                    case SelectedInsertPDFEnum.Range:
                        IsRangeSelected = true;
                        IsSetPagesSelected = false;
                        FromPageNumber = "";
                        ToPageNumber = "";
                        break;
                    default:
                        IsRangeSelected = false;
                        IsSetPagesSelected = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("EnableDisableControls", ex);
            }
        }

        #region Image
        /// <summary>
        /// The colour that background removal treats as background, white by default; every change
        /// starts a filter run.
        /// </summary>
        public Color _pickedColor = Colors.White;

        public Color PickedColor
        {
            get => _pickedColor;
            set
            {
                SetProperty(ref _pickedColor, value);
                Filter();
            }
        }
        /// <summary>
        /// Does nothing while ClearValues blocks filtering. If a run is already active, only a flag
        /// is set, so a burst of slider changes results in at most one more run after the current
        /// one. Otherwise the filter runs on the thread pool.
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
        /// Always filters the source Image, not the previous result, so each run starts from the
        /// original with the current settings. The result arrives through the callback and is
        /// stored and drawn on the main thread. The finally block clears the busy flag and starts
        /// the pending run, if any, so the last settings are always applied.
        /// </summary>
        private Task FilterImage()
        {
            if (Image == null || PickedColor == null)
            {
                return Task.CompletedTask;
            }
            isFilteringInProgress = true;
            try
            {
                SKColor color = PickedColor.ToSKColor();

                // Passes the picked colour's red, green and blue bytes together with the pixel
                // group, the inner-area toggle and the tolerance.
                CraftingDocumentNS.ImageAlgorithms.RemoveBackgroundFilter.Process(this.Image, (color.Red, color.Green, color.Blue), PixelGroupValue, RemoveInnerAreaToggle, ToleranceValue, (skImage) =>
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
        /// Both callbacks have internal setters and stay null until assigned, which is why every
        /// call site uses ?.Invoke.
        /// </summary>
        public Action<SKImage> RedrawImage { get; internal set; }

        public Action PreviewImageRedraw { get; internal set; }
        /// <summary>
        /// The tolerance and the pixel group (below) both default to 10, and ClearValues resets
        /// them to 10; a change to either starts a filter run.
        /// </summary>
        float _toleranceValue = 10;

        public float ToleranceValue
        {
            get => _toleranceValue;
            set
            {
                SetProperty(ref _toleranceValue, value);
                Filter();
            }
        }

        float _pixelGroupValue = 10;

        public float PixelGroupValue
        {
            get => _pixelGroupValue;
            set
            {
                SetProperty(ref _pixelGroupValue, value);
                Filter();
            }
        }

        /// <summary>
        /// Source for filtering and colour reduction; it is replaced by the filtered result when
        /// remove-background is applied and restored into TransformedImage when that step is
        /// cancelled.
        /// </summary>
        public SKImage Image { get; set; }
        public SKImage TransformedImage { get; set; }
        /// <summary>
        /// The constructor subscribes to this instance's ReducedColoursImageChanged event and the
        /// finalizer unsubscribes; the ImageWizard property exposes the same instance.
        /// </summary>
        readonly CraftingDocumentNS.IImageWizard _imageWizard = new ImageWizard();

        bool _isValid;

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand ColorPickerCommand => new Command(() => OnColorPickerCommand());
        public ICommand PageChanged => new Command(() => OnPageNavigated());

        void OnInsertImageWizardPageStepChange()
        {
            if (InsertImageWizardPageStep == InsertImageWizardPageStep.InsertImagePrintAndCut)
            {
                InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_image_wizard_create_cut_border, "Create Cut Border");
            }
            else
            {
                InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.common_label_insert_image, "Insert Image");
            }

            InvalidateHelpTexts();
        }
        private Dictionary<string, object>? _navigationparams;
        /// <summary>
        /// The navigation parameters are captured here but read only in InitializeProperties, which
        /// the page must call before the wizard is usable.
        /// </summary>
        public InsertImagePageViewModel(IAnalytics analytics, INavigationService navigation, II18n i18n, Microsoft.Maui.Storage.IPreferences preferences) : base(analytics, navigation)
        {
            this._navigation = navigation;
            this._i18n = i18n;
            this._preferences = preferences;

            _imageWizard.ReducedColoursImageChanged += HandleReducedColoursImageChange;

            InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.common_label_insert_image, "Insert Image");
            ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
            InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageOptions;
            ColorPickerSelected = false;
            _navigationparams = _navigation.GetParameters();
        }

        ~InsertImagePageViewModel()
        {
            _imageWizard.ReducedColoursImageChanged -= HandleReducedColoursImageChange;
        }

        /// <summary>
        /// Showing the picker also turns zoom and pan off through the ColorPickerSelected setter,
        /// and hiding it turns them back on.
        /// </summary>
        public void OnColorPickerCommand()
        {
            GetRBGColors(Image);
            ColorPickerSelected = !ColorPickerSelected;
        }
        /// <summary>
        /// Passed back as "InsertingImageFromHomePage" when the wizard is cancelled or finished
        /// without the canvas page.
        /// </summary>
        private bool NavigatedFromHomePage { get; set; }


        /// <summary>
        /// Adds a page fragment to the path; for example "doc.pdf" with CurrentPage 3 becomes
        /// "doc.pdf#page=3".
        /// </summary>
        public void OnPageNavigated()
        {
            FilePath = FilePath + "#page=" + CurrentPage.ToString();
        }

        private const string CraftingUnitsKey = "unit_Crafting";

        /// <summary>
        /// Reads the "unit_Crafting" preference with "mm" as the default; only the exact value "mm"
        /// means metric, and any other stored value means imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits
        {
            get
            {
                string? craftingUnitsValue = _preferences.Get<string>(CraftingUnitsKey, "mm", null);
                return craftingUnitsValue == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
            }
        }

        private bool _IsInHelpMode;

        private bool _blockFiltering;

        public CraftingDocumentNS.IImageWizard ImageWizard => _imageWizard;
        public string FileName
        {
            get => _fileName;
            private set => SetProperty(ref _fileName, value);
        }
        public string FilePath
        {
            get => _filePath;
            private set => SetProperty(ref _filePath, value);
        }

        string _fileName;
        byte[] _bytes;
        public CraftingDocumentNS.RasterImageElement ImageResult
        {
            get => _imageResult;
            private set => SetProperty(ref _imageResult, value);
        }
        public CraftingDocumentNS.EmbeddedSvgElement SvgResult
        {
            get => _svgResult;
            private set => SetProperty(ref _svgResult, value);
        }
        string _filePath;

        /// <summary>
        /// Read from the navigation parameters only for PDF files.
        /// </summary>
        public bool IsFromVault
        {
            get => _isFromVault;
            private set => SetProperty(ref _isFromVault, value);
        }

        bool _isFromVault;

        private string _insertImageWizardHeader;
        HelpView.ID _insertImageWizardHeaderHelpId = DefaultHelpId;
        public string InsertImageWizardHeader
        {
            get => _insertImageWizardHeader;
            set => SetProperty(ref _insertImageWizardHeader, value);
        }

        private bool _insertImageIsPDF;

        /// <summary>
        /// Setting this also sets RemovableBackground to the opposite value, so a PDF (like an SVG,
        /// below) turns background removal off.
        /// </summary>
        public bool InsertImageIsPDF
        {
            get => _insertImageIsPDF;
            private set
            {
                SetProperty(ref _insertImageIsPDF, value);
                RemovableBackground = !value;
            }
        }

        public byte[] FileBytes
        {
            get => _bytes;
            private set => SetProperty(ref _bytes, value);
        }

        InsertImageFileType _type;

        /// <summary>
        /// Comes from the navigation parameters; OnApplyInsertPDF changes it to SVG before the
        /// result is built.
        /// </summary>
        public InsertImageFileType Type
        {
            get => _type;
            private set => SetProperty(ref _type, value);
        }

        private bool _insertImageIsSvg;

        public bool InsertImageIsSvg
        {
            get => _insertImageIsSvg;
            private set
            {
                SetProperty(ref _insertImageIsSvg, value);
                RemovableBackground = !value;
            }
        }

        private bool _insertImageIsPNGJPG;

        public bool InsertImageIsPNGJPG
        {
            get => _insertImageIsPNGJPG;
            private set => SetProperty(ref _insertImageIsPNGJPG, value);
        }


        private bool _showDPIRadio;

        public bool ShowDPIRadio
        {
            get => _showDPIRadio;
            set => SetProperty(ref _showDPIRadio, value);
        }


        /// <summary>
        /// Also guards OnApplyInsertImage against re-entry, and openPDF turns it off when parsing
        /// fails.
        /// </summary>
        private bool _okButtonIsEnabled = true;


        public bool OkButtonIsEnabled
        {
            get => _okButtonIsEnabled;
            private set => SetProperty(ref _okButtonIsEnabled, value);
        }

        private bool _removableBackground = true;

        public bool RemovableBackground
        {
            get => _removableBackground;
            private set => SetProperty(ref _removableBackground, value);
        }

        /// <summary>
        /// true when we are in help mode (which means that help buttons show context help
        /// when pressed etc.)
        /// </summary>
        public bool IsInHelpMode
        {
            // The two help-button colours are computed from this flag, so their change
            // notifications are raised by hand.
            get => _IsInHelpMode;
            set
            {
                SetProperty(ref _IsInHelpMode, value);
                OnPropertyChanged(nameof(HelpButtonBackgroundColor));
                OnPropertyChanged(nameof(HelpButtonIconColor));
            }
        }
        /// <summary>
        /// Order matters: the DPI preference is set up first, and the file details come next. For a
        /// PDF, openPDF is started without await, so its parse overlaps the rest of this method and
        /// later actions wait on isParsingFinished. The option passed in, or PrintAndCut by
        /// default, then sets the captions and, for RemoveBackground or CutToPaths, the first step
        /// shown.
        /// </summary>
        public void InitializeProperties()
        {
            var navigationParams = _navigationparams;
            SetupRadioButtonDPISelected();
            navigationParams.TryGetValue("FileName", out string fileName);
            FileName = fileName;
            navigationParams.TryGetValue("FileBytes", out byte[] lstbytes);
            FileBytes = lstbytes;

            navigationParams.TryGetValue("Type", out InsertImageFileType fileType);
            Type = fileType;
            if (Type == InsertImageFileType.PDF)
            {
                navigationParams.TryGetValue("FilePath", out string filePath);
                FilePath = filePath;

                navigationParams.TryGetValue("IsFromVault", out bool fromVault);
                IsFromVault = fromVault;
                InsertImageWizardHeader = _i18n.GetString2(LanguageKeys.crafting_pdf_import_pdf_header, "Import PDF");
                ApplyOrNextInsertImageText = _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");
                InsertImageIsPDF = true;
                // Incremented rather than set, so every PDF open raises a change notification for
                // LoadPdfPage.
                LoadPdfPage = LoadPdfPage + 1;
                openPDF(FilePath);
                ISPDFSelected = true;
            }
            navigationParams.TryGetValue("InsertingImageFromHomePage", out bool navigateFromHomePage);
            NavigatedFromHomePage = navigateFromHomePage;

            if (Type == InsertImageFileType.SVG || Type == InsertImageFileType.EMBEDDEDSVG)
            {
                InsertImageIsSvg = true;
            }
            if (Type == InsertImageFileType.RASTERIMAGE)
            {
                navigationParams.TryGetValue("RasterImageElement", out object rasterImageElement);
                ImageResult = (CraftingDocumentNS.RasterImageElement)rasterImageElement;
            }
            if (Type == InsertImageFileType.EMBEDDEDSVG)
            {
                navigationParams.TryGetValue("EmbeddedSvgElement", out object embeddedSvgElement);
                SvgResult = (CraftingDocumentNS.EmbeddedSvgElement)embeddedSvgElement;
            }
            if (Type == InsertImageFileType.JPG || Type == InsertImageFileType.PNG)
            {
                InsertImageIsPNGJPG = true;
            }

            // init RadioButtons and corresponding buttons further down the wizard
            var selected = SelectedInsertImageEnum.PrintAndCut;
            // The value is cast directly, so a parameter passed under this key must be a
            // SelectedInsertImageEnum.
            if (navigationParams.TryGetValue("SelectedInsertImageEnum", out object enumValue))
            {
                selected = (SelectedInsertImageEnum)enumValue;
            }
            RadioButtonSelected(selected);

            if (selected == SelectedInsertImageEnum.RemoveBackground)
            {
                // Called directly instead of through Filter, so the first removal runs on the
                // calling thread before the step is shown.
                FilterImage();
                InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageRemoveBackground;
            }

            if (selected == SelectedInsertImageEnum.CutToPaths)
            {
                InsertImageWizardPageStep = InsertImageWizardPageStep.InsertImageCutToPaths;
                if (Type == InsertImageFileType.EMBEDDEDSVG)
                {
                    InitializeCutToPaths();
                }
            }
        }
        /// <summary>
        /// Resets the remove-background controls to their defaults. Each of these setters calls
        /// Filter, which returns before doing any work while _blockFiltering is set, so the resets
        /// start no filter runs.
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

        /// <summary>
        /// For a PDF, the page selection is checked first: an empty or invalid selection shows the
        /// page-set error, and a selection with no vector page shows the no-element error; either
        /// way the wizard stays open. Otherwise the border settings and the result are built, and
        /// navigation goes to the canvas page or back.
        /// </summary>
        private async Task OpenFileAndClose()
        {
            var pages = new List<int>();
            IsClosingWizard = true;
            ClearErrorMessage();
            if (ISPDFSelected)
            {
                pages = GetSelectedPages();
                if ((pages != null && pages.Count <= 0) || !IsValid)
                {
                    ShowErrorMessage();
                    IsValid = false;
                    return;
                }
                else if (!CheckAnyPageWithOneSvg(pages))
                {
                    ShowNoElementErrorMessage();
                    return;
                }
            }

            // Margin, holes and corner style come from the print-and-cut controls; the grouping
            // toggle is always true and the material colour is always white.
            var borderSettings = new CraftingBorderSettings
            {
                AddBorderMarginInMm = this.MarginInMm,
                ExcludeHolesSwitch = this.ExcludeHolesSwitch,
                IsAddborderGroupedToggled = true,
                IsRoundCornerSelected = this.IsRoundCornerSelected,
                MaterialColor = Colors.White
            };

            // The result carries both the raw file bytes and TransformedImage. SVGElements is the
            // live page list from openPDF, which stays empty for any file that is not a PDF.
            var results = new InsertImageResult
            {
                FileName = FileName,
                Type = Type,
                FilePath = FilePath,
                FileResult = FileBytes,
                Image = TransformedImage,
                InsertImage = SelectedRadioButton,
                InsertPDFImage = SelectedPDFRadioButton,
                BorderSettings = borderSettings,
                SVGElements = getConvertedPages(),
                PageNumbers = pages
            };
            // An image cut to paths hands over its traced outline as svg data, which the canvas
            // converts to cut paths, as it does a pdf page.
            if (SelectedRadioButton == SelectedInsertImageEnum.CutToPaths && Type != InsertImageFileType.SVG && Type != InsertImageFileType.EMBEDDEDSVG)
            {
                results.Type = InsertImageFileType.SVG;
                results.FileResult = TraceOutlineAsSvg(TransformedImage);
            }
            // The canvas branch passes the stored document back and then clears both static
            // fields, so the next wizard starts without them.
            if (CraftingMachineCanvasPageViewModel.IsFromCanvasPage)
            {
                var navigationParams = new Dictionary<string, object>
                        {
                            { "InsertImageResult", results },
                            { "CraftingDocument", CraftingMachineCanvasPageViewModel.CraftingDocuments },
                            { "InsertingImageFromHomePage", false },
                            { "SetNewProjectName", FileName }
                        };
                await _navigation.NavigateAsync(nameof(CraftingMachineCanvasPage), navigationParams);
                CraftingMachineCanvasPageViewModel.IsFromCanvasPage = false;
                CraftingMachineCanvasPageViewModel.CraftingDocuments = null;
            }
            else
            {
                var navigationParams = new Dictionary<string, object>
                        {
                            { "InsertImageResult", results },
                            { "InsertingImageFromHomePage", NavigatedFromHomePage },
                            { "SetNewProjectName", FileName }
                        };
                await _navigation.GoBackAsync(navigationParams);
            }
        }
        void Close()
        {
            _navigation.GoBackAsync();
        }

        /// <summary>
        /// The outlines of the image's opaque pixels from the border tracer, as svg paths in image pixels.
        /// </summary>
        static byte[] TraceOutlineAsSvg(SKImage image)
        {
            // The border bitmap is built with margin 0 and both flags off. Each traced edge is
            // then parsed, transformed by the bitmap's matrix and written out again, and the svg
            // root takes the image's pixel width and height.
            var bitmap = new CraftingDocumentNS.ImageAlgorithms.CraftingBorderAlgorithm().CreateBitmapForBorderImage(image, 0, false, false).Value;
            var toImage = bitmap.matrix.ToSKMatrix();
            var paths = new CraftingDocumentNS.ImageAlgorithms.BorderTracerAlgorithm().Convert01BitmapToPathEdges(bitmap.bytes, bitmap.finalWidth, bitmap.finalHeight, int.MaxValue)
                .Select(edge =>
                {
                    // The using declaration releases the native SKPath right after its data is
                    // serialised.
                    using var path = SKPath.ParseSvgPathData(edge.d);
                    path.Transform(toImage);
                    return $"<path d=\"{path.ToSvgPathData()}\"/>";
                });
            // The UTF-8 bytes replace the raw file in FileResult for an image cut to paths.
            return Encoding.UTF8.GetBytes($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{image.Width}\" height=\"{image.Height}\">{string.Concat(paths)}</svg>");
        }

        public Color HelpButtonBackgroundColor => _IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor => _IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

        /// <summary>
        /// The command can run only in help mode, so help buttons do nothing outside it.
        /// </summary>
        public ICommand HelpCommand => new Command<object>(async (helpViewID) => await OnHelp(helpViewID), _ => IsInHelpMode);
        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());
        public ICommand RoundOrSharpCommand => new Command(() => RoundOrSharpCornersSelected());
        private bool _isRoundCornerSelected = true;

        /// <summary>
        /// Every set, including a toggle by RoundOrSharpCommand, is also written to preferences
        /// under the key "IsRoundCornerSelected".
        /// </summary>
        public bool IsRoundCornerSelected
        {
            get => _isRoundCornerSelected;
            set
            {
                SetProperty(ref _isRoundCornerSelected, value);
                _preferences.Set(nameof(IsRoundCornerSelected), value);
            }
        }

        public ICommand NextClicked => new Command(() => OnNextClickOnMainOptions());

        /// <summary>
        /// Border margin in millimetres, 2.5 by default, passed as AddBorderMarginInMm.
        /// </summary>
        private double _marginInMm = 2.5;

        public double MarginInMm
        {
            get
            {
                return _marginInMm;
            }
            set
            {
                SetProperty(ref _marginInMm, value);
            }
        }

        private bool _excludeHolesSwitch;

        public bool ExcludeHolesSwitch
        {
            get => _excludeHolesSwitch;
            set => SetProperty(ref _excludeHolesSwitch, value);
        }

        bool _removeInnerAreaToggle = true;
        public bool RemoveInnerAreaToggle
        {
            get => _removeInnerAreaToggle;
            // Like the other remove-background controls, a change starts a filter run.
            set { SetProperty(ref _removeInnerAreaToggle, value); Filter(); }
        }

        private bool _colorPickerSelected;

        public bool ColorPickerSelected
        {
            get => _colorPickerSelected;
            set
            {
                SetProperty(ref _colorPickerSelected, value);
                ZoomAndPanEnabled = !value;
            }
        }

        private int _loadPdfPage;

        /// <summary>
        /// Works as a signal: InitializeProperties adds one for each PDF opened.
        /// </summary>
        public int LoadPdfPage
        {
            get => _loadPdfPage;
            set => SetProperty(ref _loadPdfPage, value);
        }

        bool _zoomAndPanEnabled = true;

        public bool ZoomAndPanEnabled
        {
            get => _zoomAndPanEnabled;
            set => SetProperty(ref _zoomAndPanEnabled, value);
        }

        public List<string> BorderPathsToDraw = new List<string>();

        /// <summary>
        /// The zoom counters, like this one, carry meaning only through their change notifications;
        /// each command adds one, so every tap raises a notification.
        /// </summary>
        private int _resetPanAndZoomCounter;

        public int ResetPanAndZoomCounter
        {
            get => _resetPanAndZoomCounter;
            private set => SetProperty(ref _resetPanAndZoomCounter, value);
        }

        private int _zoomInCounter;

        public int ZoomInCounter
        {
            get => _zoomInCounter;
            private set => SetProperty(ref _zoomInCounter, value);
        }

        private int _zoomOutCounter;

        public int ZoomOutCounter
        {
            get => _zoomOutCounter;
            private set => SetProperty(ref _zoomOutCounter, value);
        }

        public ICommand ZoomInImage => new Command(() => OnZoomInImage());
        public ICommand ZoomOutImage => new Command(() => OnZoomOutImage());
        public ICommand ZoomToFitImage => new Command(() => OnZoomToFitImage());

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
        void OnNextClickOnMainOptions()
        {
        }
        void OnToggleHelpMode() => IsInHelpMode = !IsInHelpMode;

        public void GetRBGColors(SKImage skImage)
        {
            SKBitmap bitmap = new SKBitmap(skImage.Width, skImage.Height, false);
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.DrawImage(skImage, 0, 0);
            }

            SKColor[,] colors = new SKColor[bitmap.Width, bitmap.Height];

            for (int i = 0; i < bitmap.Height; i++)
            {
                for (int j = 0; j < bitmap.Width; j++)
                {
                    // Get the color of the pixel
                    SKColor pixelcolor = bitmap.GetPixel(j, i);

                    // Store the array of pixels to imageBitmap
                    colors[j, i] = pixelcolor;
                }
            }
        }
        public ICommand HolesOnOffCommand => new Command(() => ExcludeHolesSwitch = !ExcludeHolesSwitch);
        /// <summary>
        /// Accepts either a HelpView.ID or a plain string id; both go to HandleHelp, and help mode
        /// ends afterwards. An argument of any other type is ignored.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (helpViewID is HelpView.ID h)
            {
                var id = h.ToString();
                await HandleHelp(id);
                IsInHelpMode = false;
            }
            else if (helpViewID is string id3)
            {
                await HandleHelp(id3);
                IsInHelpMode = false;
            }
        }

        public void RoundOrSharpCornersSelected() => IsRoundCornerSelected = !IsRoundCornerSelected;

        readonly INavigationService _navigation;
        readonly II18n _i18n;
        readonly IPreferences _preferences;

        private static HelpView.ID DefaultHelpId => HelpView.ID.helpid_crafting_machine_canvas_insert_image_header;

        private string _cancelButtonHelpId;
        private string _okButtonHelpId;

        public string CancelButtonHelpId
        {
            get => _cancelButtonHelpId;
            private set => SetProperty(ref _cancelButtonHelpId, value);
        }

        public string OkButtonHelpId
        {
            get => _okButtonHelpId;
            private set => SetProperty(ref _okButtonHelpId, value);
        }

        public HelpView.ID InsertImageWizardHeaderHelpId
        {
            get => _insertImageWizardHeaderHelpId;
            set => SetProperty(ref _insertImageWizardHeaderHelpId, value);
        }

        /// <summary>
        /// Print uses fixed help ids. Every other option builds its ids from the lower-cased enum
        /// name; for example, PrintAndCut gives
        /// "helpid_crafting_machine_canvas_insert_image_cancel_printandcut". The header id follows
        /// the step, and any step not listed, such as options, uses DefaultHelpId.
        /// </summary>
        private void InvalidateHelpTexts()
        {
            if (SelectedRadioButton == SelectedInsertImageEnum.Print)
            {
                CancelButtonHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_cancel.ToString();
                OkButtonHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_apply.ToString();
            }
            else
            {
                CancelButtonHelpId = "helpid_crafting_machine_canvas_insert_image_cancel_" + SelectedRadioButton.ToString().ToLower();
                OkButtonHelpId = "helpid_crafting_machine_canvas_insert_image_apply_" + SelectedRadioButton.ToString().ToLower();
            }

            switch (InsertImageWizardPageStep)
            {
                case InsertImageWizardPageStep.InsertImageCutToPaths:
                    InsertImageWizardHeaderHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_cut_to_paths_header;
                    break;
                case InsertImageWizardPageStep.InsertImagePrintAndCut:
                    InsertImageWizardHeaderHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_print_and_cut_header;
                    break;
                case InsertImageWizardPageStep.InsertImagePenToPaths:
                    InsertImageWizardHeaderHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_pen_to_paths_header;
                    break;
                case InsertImageWizardPageStep.InsertImageRemoveBackground:
                    InsertImageWizardHeaderHelpId = HelpView.ID.helpid_crafting_machine_canvas_insert_image_remove_background_header;
                    break;
                default:
                    InsertImageWizardHeaderHelpId = DefaultHelpId;
                    break;
            }
        }
        private void BindPointerWheelGestures()
        {
        }

        private void UnbindPointerWheelGestures()
        {
        }

        void ShowErrorMessage()
        {
            ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_error_incorrect_page, "Set of page not defined correctly");
        }

        void ShowNoElementErrorMessage()
        {
            ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_import_invalid_single_svg, "No compatible images found. Only SVG vector images are supported.");
        }

        /// <summary>
        /// Shows the generic "unable to parse" text; openPDF's catch uses it for any failure.
        /// </summary>
        void ShowEncryptedErrorMessage()
        {
            ErrorMessage = _i18n.GetString2(LanguageKeys.crafting_pdf_error_parse, "Unable to parse the PDF");
        }

        void ClearErrorMessage()
        {
            _ = ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Requires from ≤ to, neither value 0, and both within TotalPageNumber. With 10 pages, (3,
        /// 7) passes, while (7, 3), (0, 5) and (5, 11) fail.
        /// </summary>
        bool ValidateInputs(int fromPageNumber, int toPageNumber)
        {
            try
            {
                if (fromPageNumber > toPageNumber)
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
        /// Requires a non-empty list in which every page is nonzero and at most TotalPageNumber; on
        /// that path IsValid is also updated. A null or empty list returns false and leaves IsValid
        /// unchanged. With 5 pages, [1, 3, 4] passes and [2, 6] fails.
        /// </summary>
        public bool ValidateRanges(List<int> pages)
        {
            try
            {
                return pages != null && pages.Count > 0 ? IsValid = pages.All(page => page != 0 && page <= TotalPageNumber) : false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError("ValidateRanges", ex);
                return false;
            }
        }
        /// <summary>
        /// The special id toggles help mode instead of opening a dialog; every other id opens the
        /// help dialog with the id passed under HelpButtonDialogViewModel.IdUrlKey.
        /// </summary>
        private async Task HandleHelp(string sid3)
        {
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
            }
            else
            {
                var navigationParams = new Dictionary<string, object> { { HelpButtonDialogViewModel.IdUrlKey, sid3 } };
                await _navigation.NavigateAsync(nameof(HelpButtonDialog), navigationParams);
            }
        }
        /// <summary>
        /// Converts CMYK fractions to RGB: each channel is (1 - ink) × (1 - k) × 255, truncated.
        /// Example: c=0, m=0.5, y=1, k=0.2 gives red 204, green 102 and blue 0, that is "#CC6600".
        /// </summary>
        internal static string GetPickedColor(float c, float m, float y, float k)
        {
            int red = (int)((1 - c) * (1 - k) * 255);
            int green = (int)((1 - m) * (1 - k) * 255);
            int blue = (int)((1 - y) * (1 - k) * 255);

            // Returns the color in hexadecimal format
            return $"#{red:X2}{green:X2}{blue:X2}";
        }
        #endregion
    }
}
