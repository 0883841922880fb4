using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Extensions;
using quasaBex.App.Shared.Services;
using System;
using quasaBex.App.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;
using System.Windows.Input;
using CraftingDocumentNS;
using CommunityToolkit.Mvvm.Input;
using static Microsoft.Maui.ApplicationModel.Permissions;
using SkiaSharp;
using Camera.MAUI;
using Microsoft.Extensions.Logging;
using Cyvarix.Crafting.Views.Modals;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Collections;
using Microsoft.Maui.Devices;

#if WINDOWS
using Windows.Graphics.Printing;
using Microsoft.UI.Xaml.Data;
using WinRT;
using static Cyvarix.Crafting.ViewModels.Modals.CraftingFontDialogViewModel;
#endif

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver,
    INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region Properties

    [Obsolete]
    public void OnCraftingImageGuideOpacityDebounced()
    {
        Console.WriteLine(
            $"Current Opacity  counter Image Guide === {_changeCraftingImageGuideOpacityCounter} ==> {ImageGuideOpacity}");
        if (_pauseAddUndoRedo > 0) { return; }
        _changeCraftingImageGuideOpacityCounter += 1;
        int count = _changeCraftingImageGuideOpacityCounter;

        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (count.Equals(_changeCraftingImageGuideOpacityCounter))
            {
                OnCraftingImageGuideOpacityChanged();
            }

            return false;
        });

        Console.WriteLine(
            $"Updated Opacity Image Guide === {_changeCraftingImageGuideOpacityCounter}  ==> {ImageGuideOpacity}");
    }

    private void OnCraftingCapturedMatImageGuideOpacityChanged()
    {
        if (HasMixedImageGuideOpacity)
        {
            HasMixedImageGuideOpacity = false;
            return;
        }

        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        (Action undo, int removeCount) = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.SetCapturedMatGuideOpacity(CapturedMatImageGuideOpacity))
        {
            // nothing changed
            undo();
            // undo

            return;
        }

        storePreUndo();

        SvgElementCounter += 1;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    [Obsolete]
    public void OnCraftingCapturedMatGuideOpacityDebounced()
    {
        Console.WriteLine(
            $"Current Opacity  counter captured Mat Image Guide === {_changeCraftingCapturedMatImageGuideOpacityCounter} ==> {ImageGuideOpacity}");
        if (_pauseAddUndoRedo > 0) { return; }
        _changeCraftingCapturedMatImageGuideOpacityCounter += 1;
        int count = _changeCraftingCapturedMatImageGuideOpacityCounter;

        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (count.Equals(_changeCraftingCapturedMatImageGuideOpacityCounter))
            {
                OnCraftingCapturedMatImageGuideOpacityChanged();
            }

            return false;
        });

        Console.WriteLine(
            $"Updated Opacity Image Guide === {_changeCraftingCapturedMatImageGuideOpacityCounter}  ==> {ImageGuideOpacity}");
    }

    private async Task<bool> ConvertSelectedEmbeddedSvgsToCuttingPaths()
    {
        ExtractPathsStatus status = CraftingDocument.ConvertSelectedEmbeddedSvgsToCuttingPaths();
        if (status == ExtractPathsStatus.failed_no_valid_paths_found)
        {
            await _pageDialogService.DisplayAlertOnMainThreadAsync(
                _i18n.GetString2(LanguageKeys.crafting_convert_to_cutting_paths, "Convert to Cutting Paths"),
                _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found,
                    "Unable to convert - no compatible paths found"),
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            return false;
        }

        return true;
    }

    private async Task<bool> ConvertSelectedEmbeddedSvgsToPrints()
    {
        ExtractPathsStatus status = CraftingDocument.ConvertSelectedEmbeddedSvgsToPrints();
        if (status == ExtractPathsStatus.failed_no_valid_paths_found)
        {
            await _pageDialogService.DisplayAlertOnMainThreadAsync(
                _i18n.GetString2(LanguageKeys.crafting_convert_to_prints, "Convert to Prints"),
                _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found,
                    "Unable to convert - no compatible paths found"),
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            return false;
        }

        return true;
    }

    private async Task<bool> ConvertSelectedEmbeddedSvgsToPens()
    {
        ExtractPathsStatus status = CraftingDocument.ConvertSelectedEmbeddedSvgsToPens();
        if (status == ExtractPathsStatus.failed_no_valid_paths_found)
        {
            await _pageDialogService.DisplayAlertOnMainThreadAsync(
                _i18n.GetString2(LanguageKeys.crafting_convert_to_pen_paths, "Convert to Pen Paths"),
                _i18n.GetString2(LanguageKeys.crafting_svgs_to_pen_paths_error_no_paths_found,
                    "Unable to convert - no compatible paths found"),
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            return false;
        }

        CraftingPathPenTypeItem item = CraftingPathPenItemSource.FirstOrDefault();
        string penTypeKey = item != null ? item.Key : "";
        float penWidth = item != null ? item.PenWidth : 1.0f;

        CraftingDocument.SetSelectedPathsPenType(penTypeKey, penWidth);

        return true;
    }

    private async Task OnConvertToCuttingPaths()
    {
        IRootElement root = CraftingDocument.RootElement;
        RasterImageElement rasterImageElement =
            CraftingDocument.SelectedObjects.FirstOrDefault() as RasterImageElement;


        // cookie cutter
        if (rasterImageElement != null)
        {
            await _navigation.NavigateAsync("InsertImageWizardPage",
                new()
                {
                    { "RasterImageElement", rasterImageElement },
                    { "Type", InsertImageFileType.RASTERIMAGE },
                    { "SelectedInsertImageEnum", SelectedInsertImageEnum.CutToPaths },
                });
        }
        // embedded svgs        
        else
        {
            await ConvertAndAddNode();
        }
    }

    private async Task OnConvertToPenPaths()
    {
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        (Action undo, int removeCount) = CraftingDocument.CloneElementsBeforeMutation();

        if (!await ConvertSelectedEmbeddedSvgsToPens())
        {
            undo();
            // undo

            return;
        }

        storePreUndo();

        SvgElementCounter += 1;
        SelectedSvgElementCounter += 1;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    private async Task OnRemoveBackground()
    {
        RasterImageElement rasterImageElement =
            CraftingDocument.SelectedObjects.FirstOrDefault() as RasterImageElement;


        if (rasterImageElement != null)
        {
            await _navigation.NavigateAsync("InsertImageWizardPage",
                new()
                {
                    { "RasterImageElement", rasterImageElement },
                    { "Type", InsertImageFileType.RASTERIMAGE },
                    { "SelectedInsertImageEnum", SelectedInsertImageEnum.RemoveBackground },
                });
        }
    }

    private void EditImage(InsertImageResult result)
    {
        if (result.Type == InsertImageFileType.RASTERIMAGE)
        {
            // PNG
            if (result.Image != null)
            {
                using MemoryStream ms = new MemoryStream(result.Image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                CraftingDocument.EditPngOrJpg(ms, result.FileName);
            }
        }
    }

    private void InsertImage(InsertImageResult result)
    {
        if (result.Type == InsertImageFileType.RASTERIMAGE)
        {
            // PNG
            if (result.Image != null)
            {
                using MemoryStream ms = new MemoryStream(result.Image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                CraftingDocument.InsertPngOrJpg(ms, result.FileName);
            }
        }

        else if (result.Type == InsertImageFileType.EMBEDDEDSVG)
        {
        }
        else
        {
            // SVG
            using MemoryStream ms = new MemoryStream(result.FileResult);


            if (result.Type == InsertImageFileType.SVG)
            {
                int dpi = _preferences.GetDPIforSVGOrDefault();
                CraftingDocument.InsertSVG(ms, result.FileName, dpi);
            }
            else if (result.Type == InsertImageFileType.PNG || result.Type == InsertImageFileType.JPG)
            {
                if (result.Image != null)
                {
                    using MemoryStream pngStream =
                        new MemoryStream(result.Image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                    CraftingDocument.InsertPngOrJpg(pngStream, result.FileName);
                }
                else
                {
                    CraftingDocument.InsertPngOrJpg(ms, result.FileName);
                }
            }
        }
    }

    private string SelectedLetteringText { get; set; }

    #region UI Properties

    public bool HasLetteringText
    {
        get => _hasLetteringText;
        set => SetProperty(ref _hasLetteringText, value);
    }

    public string LetteringText
    {
        get => _letteringText;
        set => SetProperty(ref _letteringText, value);
    }

    public bool HasMixedFonts
    {
        get => _hasMixedFonts;
        set => SetProperty(ref _hasMixedFonts, value);
    }

    public string LetteringFont
    {
        get => _letteringFont;
        set => SetProperty(ref _letteringFont, value);
    }

    public bool HasMixedFontStyle
    {
        get => _hasMixedFontStyle;
        set => SetProperty(ref _hasMixedFontStyle, value);
    }

    public CraftingFontStyle SelectedFontStyle
    {
        get => _selectedFontStyle;
        set => SetProperty(ref _selectedFontStyle, value);
    }

    public bool HasMixedLetteringSize
    {
        get => _hasMixedLetteringSize;
        set => SetProperty(ref _hasMixedLetteringSize, value);
    }

    public int LetteringSizePoints
    {
        get => _letteringSizePoints;
        set => SetProperty(ref _letteringSizePoints, value);
    }

    public bool HasMixedLetteringGap
    {
        get => _hasMixedLetteringGap;
        set => SetProperty(ref _hasMixedLetteringGap, value);
    }

    public int LetteringGap
    {
        get => _letteringGap;
        set => SetProperty(ref _letteringGap, value);
    }

    public double LetteringHeightScalePercentage
    {
        get => _letteringHeightScalePercentage;
        set => SetProperty(ref _letteringHeightScalePercentage, value);
    }

    public bool HasMixedLetteringLineHeight
    {
        get => _hasMixedLetteringLineHeight;
        set => SetProperty(ref _hasMixedLetteringLineHeight, value);
    }

    public double LetteringLineHeight
    {
        get => _letteringLineHeight;
        set => SetProperty(ref _letteringLineHeight, value);
    }

    public bool LetteringReverse
    {
        get => _letteringReverse;
        set => SetProperty(ref _letteringReverse, value);
    }

    public bool HasMixedLetteringAlignment
    {
        get => _hasMixedLetteringAlignment;
        set => SetProperty(ref _hasMixedLetteringAlignment, value);
    }

    public bool IsLetteringLeftAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
            {
                return false;
            }

            return SelectedLetteringProperties.Alignment == LetteringAlignment.left;
        }
    }

    public bool IsLetteringCenterAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
            {
                return false;
            }

            return SelectedLetteringProperties.Alignment == LetteringAlignment.center;
        }
    }

    public bool IsLetteringRightAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
            {
                return false;
            }


            return SelectedLetteringProperties.Alignment == LetteringAlignment.right;
        }
    }

    public ICollection<CraftingFontStyle> LetteringFontStyles
    {
        get => _letteringFontStyles;
        set => SetProperty(ref _letteringFontStyles, value);
    }

    #endregion

    #region Lettering command handlers

    public IAsyncRelayCommand FontButtonCmd
    {
        get { return new AsyncRelayCommand(() => OnFontButton()); }
    }

    private async Task OnFontButton()
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (false, 1));
        }

        var item = _fontProvider.GetFonts().Where(x => x.Name is not null && x.Name.Equals(LetteringFont));

        Dictionary<string, object> viewParameters = new()
        {
            { CraftingFontDialog.FontItemKey, item.Count() > 0 ? item.ElementAt(0) : null }
        };

        var currentPlatform = DeviceInfo.Platform;

#if WINDOWS
        if (currentPlatform.Equals(DevicePlatform.WinUI) ||
            currentPlatform.Equals(DevicePlatform.Android))
        {
            var result = await Cyvarix.Crafting.ViewModels.Modals.CraftingFontWinDialogViewModel.GenerateVM()
                .GeneratePopup(viewParameters);

            if (result != null)
            {
                if (result.TryGetValue(CraftingFontDialog.FontItemKey, out var obj) && obj is CraftingFont font)
                {
                    LetteringFont = font.Name;
                    var fontstyle = font.FontStyles2[0];

                    UpdateLetteringFont(font);
                }
            }
        }
        else
#endif
        {
            var result = await Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions
                .GetService<CommunityToolkit.Maui.Core.IPopupService>(Microsoft.Maui.Controls.Application.Current
                    .Handler
                    .MauiContext!.Services).ShowPopupAsync<Cyvarix.Crafting.ViewModels.Modals.CraftingFontDialogViewModel>(
                    onPresenting: vm => vm.OnDialogOpened(viewParameters)) as
                    IDictionary<string, object>;

            if (result != null)
            {
                if (result.TryGetValue(CraftingFontDialog.FontItemKey, out var obj) && obj is CraftingFont font)
                {
                    LetteringFont = font.Name;
                    var fontstyle = font.FontStyles2[0];

                    UpdateLetteringFont(font);
                }
            }
        }


        await Task.CompletedTask;
    }

    public ICommand FontStyleChanged
    {
        get
        {
            void OnFontStyleChanged()
            {
                string activeFontStyle = SelectedLetteringProperties?.FontStyleKey;
                if (!HasMixedFontStyle)
                {
                    // font style the same?
                    if (SelectedFontStyle?.StyleInfo?.ActiveFontStyle?.Equals(activeFontStyle) == true)
                    {
                        return;
                    }
                }

                string newFontStyle = SelectedFontStyle?.StyleInfo?.ActiveFontStyle;
                if (newFontStyle == null)
                {
                    return;
                }

                HasMixedFontStyle = false;
                SelectedLetteringProperties.FontStyleKey = newFontStyle;
                UpdateCraftingDocumentLetters();
            }

            return new Command(OnFontStyleChanged);
        }
    }

    public ICommand LetteringAlignmentCommand
    {
        get
        {
            return new Command<LetteringAlignment>(x => OnLetteringAlignment(x));
        }
    }

    public ICommand ConvertLetteringToPaths
    {
        get
        {
            void OnConvertLetteringToPaths()
            {
                UpdateCraftingDocumentLetters(() =>
                {
                    CraftingDocument.ConvertLetteringToPaths();
                    // explicitly inform the ui that something has changed
                    SvgElementCounter += 1;

                    SelectedSvgElementCounter += 1;
                    GetCraftingPathSettings();
                });
            }

            return new Command(OnConvertLetteringToPaths);
        }
    }


    public void BumpLetterAlignment()
    {
        OnPropertyChanged(nameof(IsLetteringLeftAligned));
        OnPropertyChanged(nameof(IsLetteringCenterAligned));
        OnPropertyChanged(nameof(IsLetteringRightAligned));
    }


    #region Lettering Utility Methods

    private void SetLetteringPresets()
    {
        var matchingFonts = _fontProvider.GetFonts().Where(x => x.font_family_key?.Equals(SelectedLetteringProperties.FontFamilyKey) ==
                                                      true);
        if (matchingFonts.Count() > 0)
        {
            LetteringFontStyles = matchingFonts.First().FontStyles2.Select(x => new CraftingFontStyle() { StyleInfo = x })
                .ToArray();
        }
        else
        {
            LetteringFontStyles = Enumerable.Empty<CraftingFontStyle>().ToArray();
        }

        LetteringFont = FontFamilyKeyToFamily(SelectedLetteringProperties.FontFamilyKey);
        SelectedFontStyle = LetteringFontStyles.FirstOrDefault((x) =>
            x != null && x.StyleInfo?.ActiveFontStyle?.Equals(SelectedLetteringProperties.FontStyleKey) == true);

        if (SelectedFontStyle == null)
        {
            SelectedFontStyle = LetteringFontStyles.FirstOrDefault();
        }

        LetteringSizePoints = ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm);

        LetteringGap = SelectedLetteringProperties.Gap;
        LetteringLineHeight = SelectedLetteringProperties.LineHeight;
    }

    public int ConvertMMtoPoints(decimal mm)
    {
        decimal mmPerPoint = 0.3527777777777777777777777778m;
        return (int)Math.Round((mm / mmPerPoint));
    }

    public decimal ConvertPointsToMM(int points)
    {
        decimal mmPerPoint = 0.3527777777777777777777777778m;

        return Math.Round(points * mmPerPoint, 1);
    }

    #endregion

    private CraftingDocumentNS.LetteringProperties MakeDefaultLetteringProperties()
    {
        ICollection<Crafting.Services.CraftingFont> list = _fontProvider.GetFonts();
        Crafting.Services.CraftingFont font = list.First();
        Crafting.Services.CraftingFont starter = list.Where(x => x.Name.Contains(DefaultLetteringFontName))
            .FirstOrDefault();
        if (starter != null)
        {
            font = starter;
        }

        ICraftingFontStyleInfo style = font.FontStyles2.ElementAt(0);
        return new CraftingDocumentNS.LetteringProperties()
        {
            FontFamilyKey = font.font_family_key,
            FontStyleKey = style.ActiveFontStyle,
            SizeInMm = 21m,
            Gap = 0,
            LineHeight = 1.2f,
            Alignment = LetteringAlignment.left
        };
    }

    internal void GetCraftingLetteringSettings()
    {
        CraftingDocumentNS.SelectedLetteringProperties properties = CraftingDocument.GetSelectedLetteringProperties();

        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            properties.Text = properties.Text?.Replace("\r", Environment.NewLine);
        }

        SelectedLetteringText = properties.Text;
        HasLetteringText = (properties.Text != null);
        LetteringText = SelectedLetteringText;

        if (properties.FontFamilyKey != null)
        {
            SelectedLetteringProperties.FontFamilyKey = properties.FontFamilyKey;
        }

        if (properties.FontStyleKey != null)
        {
            SelectedLetteringProperties.FontStyleKey = properties.FontStyleKey;
        }

        if (properties.SizeInMm.HasValue)
        {
            SelectedLetteringProperties.SizeInMm = properties.SizeInMm.Value;
        }

        if (properties.Gap.HasValue)
        {
            SelectedLetteringProperties.Gap = properties.Gap.Value;
        }

        if (properties.LineHeight.HasValue)
        {
            SelectedLetteringProperties.LineHeight = properties.LineHeight.Value;
        }

        if (properties.Alignment.HasValue)
        {
            SelectedLetteringProperties.Alignment = properties.Alignment.Value;
        }

        HasMixedFonts = properties.FontFamilyKey == null;
        HasMixedFontStyle = properties.FontStyleKey == null;
        HasMixedLetteringSize = !properties.SizeInMm.HasValue;
        HasMixedLetteringGap = !properties.Gap.HasValue;
        HasMixedLetteringLineHeight = !properties.LineHeight.HasValue;
        HasMixedLetteringAlignment = !properties.Alignment.HasValue;

        LetteringFont = FontFamilyKeyToFamily(SelectedLetteringProperties.FontFamilyKey);

        if (HasMixedFontStyle || !SetupLetteringFontStyles())
        {
            LetteringFontStyles = Enumerable.Empty<CraftingFontStyle>().ToArray();
        }

        SelectedFontStyle = LetteringFontStyles.FirstOrDefault((x) =>
            x != null && x.StyleInfo?.ActiveFontStyle?.Equals(SelectedLetteringProperties.FontStyleKey) == true);


        LetteringSizePoints = ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm);

        LetteringGap = SelectedLetteringProperties.Gap;
        LetteringLineHeight = SelectedLetteringProperties.LineHeight;
        BumpLetterAlignment();
    }

    private bool SetupLetteringFontStyles()
    {
        var craftingFontItems = _fontProvider.GetFonts()
            .Where(x => x.font_family_key?.Equals(SelectedLetteringProperties.FontFamilyKey) == true).Select(x =>
                x.FontStyles2)
            .FirstOrDefault();
        if (craftingFontItems == null)
        {
            return false;
        }

        LetteringFontStyles = craftingFontItems.Select((x) => new CraftingFontStyle { StyleInfo = x }).ToArray();

        return true;
    }

    public void UpdateLetteringText()
    {
        if (LetteringText == SelectedLetteringText)
        {
            return;
        }

        UpdateLetteringDebounced();
    }

    public void UpdateLetteringFont(Cyvarix.Crafting.Services.CraftingFont newFont)
    {
        if (!HasMixedFonts && LetteringFont == SelectedLetteringProperties.FontFamilyKey)
        {
            return;
        }

        HasMixedFonts = false;

        var fontstyle = newFont.FontStyles2[0];

        SelectedLetteringProperties.FontFamilyKey = newFont.font_family_key;
        SelectedLetteringProperties.FontStyleKey = fontstyle.ActiveFontStyle;
        SetupLetteringFontStyles();
        OnPropertyChanged(nameof(LetteringFontStyles));

        UpdateCraftingDocumentLetters();
    }

    #endregion

    #region Lettering Size support

    public void UpdateLetteringSize()
    {
        if (!HasMixedLetteringSize && LetteringSizePoints == ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm))
        {
            return;
        }

        HasMixedLetteringSize = false;
        SelectedLetteringProperties.SizeInMm = ConvertPointsToMM(LetteringSizePoints);
        UpdateLetteringDebounced();
    }

    #endregion

    #endregion
}
