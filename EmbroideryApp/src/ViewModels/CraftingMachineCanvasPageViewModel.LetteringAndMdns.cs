/*
 * Keeps the lettering panel's bindable state in step with the lettering elements selected in the
 * crafting document, and finds cutting machines on the local network over mDNS.
 * GetCraftingLetteringSettings reads the properties the selection shares into
 * SelectedLetteringProperties and raises a mixed flag for each one that differs. The Update and On
 * handlers compare the panel's value with that model, clear the matching flag, write the value
 * back and apply it through UpdateCraftingDocumentLetters: text, size, gap, line height and
 * alignment go through a 500 ms debounce, while font and style apply at once. Each document change
 * records an undo point first, restores a clone if it fails, and pushes the undo only if it
 * succeeds. The discovery methods resolve the service name with an IZeroconf, probe each address
 * with ReachableDevices, and build CraftingMachinesItem records from the answers.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using EmbroideryApp.Cutter;
using EmbroideryApp.Cutter.ViewingContext;
using EmbroideryApp.Cutter.Mutating;
using EmbroideryApp.Cutter.Mutating.Actions;
using EmbroideryApp.Graphical;
using EmbroideryApp.Services;
using EmbroideryApp.Storage;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;
using EmbroideryApp.Views.CraftingViews.CraftingLayers;
using EmbroideryApp.Views.Modals;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Storage;
using quasaBex.Crafting.Document;
using SkiaSharp;
using Svg.Model;
using Svg.Transforms;
#pragma warning disable EPS07

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase,
    ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel,
    IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    // Lettering properties
    public bool HasLetteringText
    {
        // True when the selection yielded any text; GetCraftingLetteringSettings sets it from
        // whether the shared text is null.
        get => _hasLetteringText;
        set => SetProperty(ref _hasLetteringText, value);
    }

    /// <summary>
    /// Text bound to the editor; UpdateLetteringText compares it with SelectedLetteringText, the
    /// text last read from the document, and UpdateCraftingDocumentLetters passes it on unchanged.
    /// </summary>
    public string? LetteringText
    {
        get => _letteringText;
        set => SetProperty(ref _letteringText, value);
    }

    // False unless the selected letter elenemts have more than one font
    public bool HasMixedFonts
    {
        get => _hasMixedFonts;
        set => SetProperty(ref _hasMixedFonts, value);
    }

    /// <summary>
    /// Holds the family's display name, not its key; FontFamilyKeyToFamily fills it, and
    /// OnFontButton uses it to preselect the dialog's font by name.
    /// </summary>
    public string? LetteringFont
    {
        get => _letteringFont;
        set => SetProperty(ref _letteringFont, value);
    }

    public bool HasMixedFontStyle
    {
        get => _hasMixedFontStyle;
        set => SetProperty(ref _hasMixedFontStyle, value);
    }

    public CraftingFontStyle? SelectedFontStyle
    {
        get => _selectedFontStyle;
        set => SetProperty(ref _selectedFontStyle, value);
    }

    public bool HasMixedLetteringSize
    {
        get => _hasMixedLetteringSize;
        set => SetProperty(ref _hasMixedLetteringSize, value);
    }

    /// <summary>
    /// Size in whole points, while the model keeps millimetres in SizeInMm; ConvertMMtoPoints and
    /// ConvertPointsToMM translate between the two.
    /// </summary>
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

    /// <summary>
    /// True only when the alignment is not mixed and equals Left. These three getters have no
    /// setter, so BumpLetterAlignment must raise their notifications whenever the flag or the
    /// alignment changes, or the buttons keep showing the old state.
    /// </summary>
    public bool IsLetteringLeftAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
                return false;
            if (SelectedLetteringProperties.Alignment != LetteringAlignment.Left)
                return false;
            return true;
        }
    }

    public bool IsLetteringCenterAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
                return false;
            if (SelectedLetteringProperties.Alignment != LetteringAlignment.Center)
                return false;
            return true;
        }
    }

    public bool IsLetteringRightAligned
    {
        get
        {
            if (HasMixedLetteringAlignment)
                return false;
            if (SelectedLetteringProperties.Alignment != LetteringAlignment.Right)
                return false;
            return true;
        }
    }

    /// <summary>
    /// One entry per style in the current family's FontStyles2, each wrapped in a
    /// CraftingFontStyle; an empty array when the family is not found or the styles are mixed.
    /// </summary>
    public ICollection<CraftingFontStyle>? LetteringFontStyles
    {
        get => _letteringFontStyles;
        set => SetProperty(ref _letteringFontStyles, value);
    }

    /// <summary>
    /// Each read of this and the other command properties builds a new command instance.
    /// </summary>
    public IAsyncRelayCommand FontButtonCmd => new AsyncRelayCommand(() => OnFontButton());

    private async Task OnFontButton()
    {
        var pop = _fontProvider.GetFonts();
        // On Mac Catalyst, sends the "EnableTopMenu" message with (false, 1) before the dialog
        // opens.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (false, 1));
        // Picks the font whose display name equals LetteringFont, so the dialog opens on it; with
        // no match the dialog gets null under FontItemKey.
        var item = pop
            .Where(x => x.Name?.Equals(LetteringFont) ?? false)
            .Cast<CraftingFont?>()
            .FirstOrDefault();
        var initialVariables = new Dictionary<string, object>
            { { CraftingFontDialog.FontItemKey, item } };

        // Windows and Android use the dialog view model's own popup; the other platforms go
        // through the toolkit's IPopupService. Both paths read the chosen font from the result
        // under the key nameof(FontItemKey) and hand it to UpdateLetteringFont.
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI)
            || DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            var result = await CraftingFontWinDialogViewModel.GenerateVM().GeneratePopup(initialVariables);
            if (result is not null
                && result.TryGetValue(nameof(CraftingFontDialog.FontItemKey), out var item3)
                && item3 is CraftingFont item4)
            {
                LetteringFont = item4.Name;
                var _ = item4.FontStyles2[0];
                UpdateLetteringFont(item4);
            }
        }
        else
        {
            // Resolves the popup service from the running application's MAUI services; the
            // null-forgiving operators assume the app is running and the service is registered.
            var popupService = Application.Current!.Handler!.MauiContext!.Services.GetService<IPopupService>()!;
            var result2 = await popupService.ShowPopupAsync<CraftingFontDialogViewModel>(vm =>
                vm.OnDialogOpened(initialVariables)) as IDictionary<string, object?>;
            if (result2 is not null
                && result2.TryGetValue(nameof(CraftingFontDialog.FontItemKey), out var item5)
                && item5 is CraftingFont item6)
            {
                LetteringFont = item6.Name;
                var _ = item6.FontStyles2[0];
                UpdateLetteringFont(item6);
            }
        }

        await Task.CompletedTask;
    }

    public System.Windows.Input.ICommand FontStyleChanged => new Command(OnFontStyleChanged);

    public System.Windows.Input.ICommand LetteringAlignmentCommand =>
        new Command<LetteringAlignment>(x => OnLetteringAlignment(x));

    public System.Windows.Input.ICommand ConvertLetteringToPaths => new Command(OnConvertLetteringToPaths);

    /// <summary>
    /// Raises change notifications for the three computed alignment getters so the bound buttons
    /// re-read them.
    /// </summary>
    public void BumpLetterAlignment()
    {
        OnPropertyChanged(nameof(IsLetteringLeftAligned));
        OnPropertyChanged(nameof(IsLetteringCenterAligned));
        OnPropertyChanged(nameof(IsLetteringRightAligned));
    }

    /// <summary>
    /// Fills the panel from SelectedLetteringProperties alone, without looking at mixed flags: the
    /// family's styles, its display name, the stored or first style, and the size, gap and line
    /// height.
    /// </summary>
    private void SetLetteringPresets()
    {
        var selected = _fontProvider.GetFonts().Where(
            x => x.font_family_key?.Equals(SelectedLetteringProperties.FontFamilyKey) ?? false);
        // This matches by font_family_key, like the other lookups. When no style matches, the
        // first style is used as a fallback.
        if (selected.Count() > 0)
            LetteringFontStyles = selected.First().FontStyles2.Select(x => new CraftingFontStyle { StyleInfo = x })
                .ToArray();
        else
            LetteringFontStyles = Enumerable.Empty<CraftingFontStyle>().ToArray();
        LetteringFont = FontFamilyKeyToFamily(SelectedLetteringProperties.FontFamilyKey);
        SelectedFontStyle = LetteringFontStyles
            .FirstOrDefault(x => (x.StyleInfo?.ActiveFontStyle?.Equals(SelectedLetteringProperties.FontStyleKey) ?? false));
        if (SelectedFontStyle is null)
            SelectedFontStyle = LetteringFontStyles.FirstOrDefault();
        LetteringSizePoints = ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm);
        LetteringGap = SelectedLetteringProperties.Gap;
        LetteringLineHeight = SelectedLetteringProperties.LineHeight;
    }

    public int ConvertMMtoPoints(decimal mm)
    {
        // The constant is 25.4 / 72, the millimetres in one point, so dividing by it gives points:
        // 21 mm / 0.35278 = 59.53, rounded to 60. Math.Round on a decimal rounds halves to even by
        // default.
        decimal _ptPerMm = 0.3527777777777777777777777778m; // 25.4 / 72.0
        return (int)Math.Round(mm / _ptPerMm);
    }

    public decimal ConvertPointsToMM(int points)
    {
        // Multiplies by millimetres per point and keeps one decimal: 60 points × 0.35278 = 21.17,
        // giving 21.2 mm, so a round trip from 21 mm comes back as 21.2.
        decimal _ptPerMm = 0.3527777777777777777777777778m; // 25.4 / 72.0
        return Math.Round(points * _ptPerMm, 1);
    }

    /// <summary>
    /// Loads the selection's shared lettering properties into the panel. A null or missing value
    /// means the selected elements disagree on that property; the model keeps its earlier value for
    /// it, and the matching HasMixed flag is set.
    /// </summary>
    internal void GetCraftingLetteringSettings()
    {
        var props = CraftingDocument!.GetSelectedLetteringProperties();
        // On Android, carriage returns in the stored text are turned into the platform newline
        // before the text reaches the editor.
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            props.Text = props.Text?.Replace("\r", Environment.NewLine);
        SelectedLetteringText = props.Text;
        HasLetteringText = props.Text is not null;
        LetteringText = SelectedLetteringText;
        if (props.FontFamilyKey is not null)
            SelectedLetteringProperties.FontFamilyKey = props.FontFamilyKey;
        if (props.FontStyleKey is not null)
            SelectedLetteringProperties.FontStyleKey = props.FontStyleKey;
        if (props.SizeInMm.HasValue)
            SelectedLetteringProperties.SizeInMm = props.SizeInMm.Value;
        if (props.Gap.HasValue)
            SelectedLetteringProperties.Gap = props.Gap.Value;
        if (props.LineHeight.HasValue)
            SelectedLetteringProperties.LineHeight = props.LineHeight.Value;
        if (props.Alignment.HasValue)
            SelectedLetteringProperties.Alignment = props.Alignment.Value;

        HasMixedFonts = props.FontFamilyKey is null;
        HasMixedFontStyle = props.FontStyleKey is null;
        HasMixedLetteringSize = !props.SizeInMm.HasValue;
        HasMixedLetteringGap = !props.Gap.HasValue;
        HasMixedLetteringLineHeight = !props.LineHeight.HasValue;
        HasMixedLetteringAlignment = !props.Alignment.HasValue;

        LetteringFont = FontFamilyKeyToFamily(SelectedLetteringProperties.FontFamilyKey);
        // When styles are mixed, the || skips SetupLetteringFontStyles and the list is emptied; it
        // is also emptied when no font has the family key.
        if (HasMixedFontStyle || !SetupLetteringFontStyles())
            LetteringFontStyles = Enumerable.Empty<CraftingFontStyle>().ToArray();
        // With an empty style list this gives null, so no style shows as selected.
        SelectedFontStyle = LetteringFontStyles!.FirstOrDefault(
            x => x.StyleInfo.ActiveFontStyle.Equals(SelectedLetteringProperties.FontStyleKey));
        LetteringSizePoints = ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm);
        LetteringGap = SelectedLetteringProperties.Gap;
        LetteringLineHeight = SelectedLetteringProperties.LineHeight;
        BumpLetterAlignment();
    }

    /// <summary>
    /// Finds the first font whose family key matches and replaces LetteringFontStyles with its
    /// styles, returning true; with no match it returns false and leaves the list as it was.
    /// </summary>
    bool SetupLetteringFontStyles()
    {
        var fontStyle = _fontProvider.GetFonts()
            .Where(x => x.font_family_key?.Equals(SelectedLetteringProperties.FontFamilyKey) ?? false)
            .Select(x => x.FontStyles2).FirstOrDefault();
        if (fontStyle is null)
            return false;
        LetteringFontStyles = fontStyle.Select(x => new CraftingFontStyle { StyleInfo = x }).ToArray();
        return true;
    }

    /// <summary>
    /// Builds the properties for new lettering: the first font whose name contains
    /// DefaultLetteringFontName, or else the first font listed, with its first style, 21 mm (60
    /// points), no gap, line height 1.2 and left alignment.
    /// </summary>
    private LetteringProperties MakeDefaultLetteringProperties()
    {
        var fonts = _fontProvider.GetFonts();
        // First() and ElementAt(0) below throw when the provider has no fonts or the chosen font
        // has no styles.
        var selected = fonts.First();
        var defaultFont = fonts.Where(x => x.Name.Contains(DefaultLetteringFontName)).FirstOrDefault();
        if (defaultFont is not null)
            selected = defaultFont;
        var defaultStyle = selected.FontStyles2.ElementAt(0);
        var selectedLetteringProperties = new LetteringProperties
        {
            FontFamilyKey = selected.font_family_key,
            FontStyleKey = defaultStyle.ActiveFontStyle,
            SizeInMm = 21m,
            Gap = 0,
            LineHeight = 1.2f,
            Alignment = LetteringAlignment.Left,
        };
        return selectedLetteringProperties;
    }

    /// <summary>
    /// Schedules a debounced update only when the editor text differs from the text last read from
    /// the document.
    /// </summary>
    public void UpdateLetteringText()
    {
        if (LetteringText == SelectedLetteringText)
            return;
        UpdateLetteringDebounced();
    }

    /// <summary>
    /// Applies the font picked in the dialog at once, without the debounce: it clears the
    /// mixed-font flag, takes the new family key and that font's first style, rebuilds the style
    /// list and writes to the document.
    /// </summary>
    public void UpdateLetteringFont(CraftingFont newFont)
    {
        if (!HasMixedFonts && LetteringFont == SelectedLetteringProperties.FontFamilyKey)
            return;

        HasMixedFonts = false;
        var newProps = newFont.FontStyles2[0];
        SelectedLetteringProperties.FontFamilyKey = newFont.font_family_key;
        SelectedLetteringProperties.FontStyleKey = newProps.ActiveFontStyle;
        // Update font lists dependent on font
        SetupLetteringFontStyles();
        OnPropertyChanged(nameof(LetteringFontStyles));
        UpdateCraftingDocumentLetters();
    }

    /// <summary>
    /// Runs when the style picker changes. With mixed styles, choosing any style applies it to all
    /// selected letters; otherwise an unchanged style or a null choice does nothing.
    /// </summary>
    private void OnFontStyleChanged()
    {
        var curStyle = SelectedLetteringProperties?.FontStyleKey;
        // If current style is one of the values and mixed flag is off, then no change
        if (!HasMixedFontStyle && SelectedFontStyle?.StyleInfo?.ActiveFontStyle?.Equals(curStyle) == true)
            return;
        var style = SelectedFontStyle?.StyleInfo?.ActiveFontStyle;
        if (style is null)
            return;
        HasMixedFontStyle = false;
        SelectedLetteringProperties.FontStyleKey = style;
        UpdateCraftingDocumentLetters();
    }

    public void UpdateLetteringSize()
    {
        if (!HasMixedLetteringSize)
        {
            // Compares in points, so a change below one point is ignored: SizeInMm 21 gives 60,
            // and a slider still at 60 returns here. When the size is mixed, the check is skipped
            // so any value applies to every element.
            var diffSizePoints = Math.Abs(LetteringSizePoints - ConvertMMtoPoints(SelectedLetteringProperties.SizeInMm));
            if (diffSizePoints < 1.0m)
                return;
        }

        HasMixedLetteringSize = false;
        SelectedLetteringProperties.SizeInMm = ConvertPointsToMM(LetteringSizePoints);
        UpdateLetteringDebounced();
    }

    /// <summary>
    /// Same pattern as size and line height: with the flag clear, an equal value does nothing; with
    /// the flag set, even an equal value is written, clearing the mixed state.
    /// </summary>
    public void UpdateLetteringGap()
    {
        if (!HasMixedLetteringGap)
        {
            if (LetteringGap == SelectedLetteringProperties.Gap)
                return;
        }

        HasMixedLetteringGap = false;
        SelectedLetteringProperties.Gap = LetteringGap;
        UpdateLetteringDebounced();
    }

    public void UpdateLetteringLineHeight()
    {
        if (!HasMixedLetteringLineHeight)
        {
            if (LetteringLineHeight == SelectedLetteringProperties.LineHeight)
                return;
        }

        HasMixedLetteringLineHeight = false;
        SelectedLetteringProperties.LineHeight = LetteringLineHeight;
        UpdateLetteringDebounced();
    }

    public void OnLetteringAlignment(LetteringAlignment alignment)
    {
        if (!HasMixedLetteringAlignment)
        {
            if (alignment == SelectedLetteringProperties.Alignment)
                return;
        }

        // The flag is cleared before BumpLetterAlignment so the getters report the new alignment.
        HasMixedLetteringAlignment = false;
        SelectedLetteringProperties.Alignment = alignment;
        BumpLetterAlignment();
        UpdateLetteringDebounced();
    }

    /// <summary>
    /// Coalesces rapid edits into one document update about 500 ms after the last edit.
    /// </summary>
    [Obsolete]
    void UpdateLetteringDebounced()
    {
        // While _pauseAddUndoRedo is above zero, edits are not scheduled at all, and no later
        // update makes up for them.
        if (_pauseAddUndoRedo > 0) return;
        // Each call bumps the counter and the timer keeps its own snapshot; only the timer whose
        // snapshot still equals the counter runs, so three edits within 500 ms give one update.
        _changeLettersCounter++;
        var snapshot = _changeLettersCounter;
        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (snapshot.Equals(_changeLettersCounter))
                try
                {
                    // _isInUpdateLettering is raised for the duration of the update and lowered in
                    // finally, even when the update throws.
                    _isInUpdateLettering++;
                    UpdateCraftingDocumentLetters();
                }
                finally
                {
                    _isInUpdateLettering--;
                }

            // Returning false stops Device.StartTimer from repeating the callback.
            return false;
        });
    }

    /// <summary>
    /// Passes each property as null when its mixed flag is set, so only values the user has made
    /// common are sent with the text to UpdateLettering.
    /// </summary>
    void UpdateCraftingDocumentLetters()
    {
        string? fontKey = null;
        if (!HasMixedFonts)
            fontKey = SelectedLetteringProperties.FontFamilyKey;
        string? styleKey = null;
        if (!HasMixedFontStyle)
            styleKey = SelectedLetteringProperties.FontStyleKey;
        decimal? sizeMm = null;
        if (!HasMixedLetteringSize)
            sizeMm = SelectedLetteringProperties.SizeInMm;
        int? gap = null;
        if (!HasMixedLetteringGap)
            gap = SelectedLetteringProperties.Gap;
        double? height = null;
        if (!HasMixedLetteringLineHeight)
            height = SelectedLetteringProperties.LineHeight;
        LetteringAlignment? align = null;
        if (!_hasMixedLetteringAlignment)
            align = SelectedLetteringProperties.Alignment;

        // Prepare undo
        Action addPreUndo = CraftingDocument!.MakeAddPreUndoFunction();
        // The undo function is made and the elements cloned before the change; on failure the
        // clone's restore action (Item1) puts the elements back and no undo entry is pushed.
        var backup = CraftingDocument!.CloneElementsBeforeMutation();
        var success = CraftingDocument!.UpdateLettering(LetteringText, fontKey, styleKey, sizeMm, gap, height, align);
        if (!success)
        {
            backup.Item1(); // Restore on failure
            return;
        }

        // Only after success is the undo entry pushed, the element counters bumped and the
        // filmstrip refreshed and saved without waiting.
        addPreUndo(); // push undo
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(wait: false);
    }

    string FontFamilyKeyToFamily(string? fontFamilyKey)
    {
        var font = _fontProvider.GetFonts()
            .Where(x => x.font_family_key?.Equals(fontFamilyKey) ?? false)
            .Select(x => x.Name).FirstOrDefault();
        // "???" is shown when no font has the key, including when the key is null.
        return font ?? "???";
    }

    /// <summary>
    /// Turns the selected lettering into path elements under the same undo, restore-on-failure and
    /// refresh sequence as UpdateCraftingDocumentLetters.
    /// </summary>
    private void OnConvertLetteringToPaths()
    {
        // Prepare undo
        Action addPreUndo = CraftingDocument!.MakeAddPreUndoFunction();
        var backup = CraftingDocument!.CloneElementsBeforeMutation();
        var success = CraftingDocument!.ConvertLetteringToPaths();
        if (!success)
        {
            backup.Item1(); // Restore on failure
            return;
        }

        addPreUndo(); // push undo
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(wait: false);
    }

    /// <summary>
    /// Lists machines that advertise the service over mDNS. An empty list means nothing resolved; a
    /// host that does not answer the probe is dropped, except on iOS 17 or later, where it is kept
    /// with only the details its mDNS name gives.
    /// </summary>
    public static async Task<ICollection<CraftingMachinesItem>?> FindCutters_mDNS(IZeroconf zeroconf)
    {
        var serviceName = _mDNSServiceName;
        var items = new List<CraftingMachinesItem>();

        // resolve to IP address
        IReadOnlyList<(string ip, string name)> ipsAndNames = new List<(string ip, string name)>();
        var ipsFound = new List<(string ip, string name)>();

        // Resolves the service, passing 10 as the second argument; each device found gives an (ip,
        // name) pair.
        var ret = await zeroconf.ResolveAsync(serviceName, 10);
        if (ret.zeroconfDevices != null && ret.zeroconfDevices.Count > 0)
            foreach (var adapter in ret.zeroconfDevices)
                ipsFound.Add((adapter.ipAddress, adapter.displayName));

        ipsAndNames = ipsFound;

        if (ipsAndNames.Count == 0)
            return items;

        // mDNS does not provide anything but machine ip, name and OS
        // no size, mac, apName, Lan,...

        // get some information from machine
        foreach (var (ip, displayName) in ipsAndNames)
            try
            {
                // Any exception for one host, from the probe or from slicing the MAC below, is
                // swallowed by the empty catch, so that host is left out and the loop goes on.
                var res = await ReachableDevices.CheckHostIsCyreRaMachine(ip, wantSize: true);
                bool isiOs = DeviceInfo.Platform.Equals(DevicePlatform.iOS);
                bool isMacCat = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst);
                // When the probe fails on iOS 17 or later, the item keeps the mDNS name but has
                // empty IP and MAC and an unknown size.
                if (isiOs && !isMacCat && IsIOSVersionAtLeast(17)
                    && !res.HasValue)
                {
                    // add an item with mDNS name as primary name and ip and mac empty
                    // based on the displayName, for SSID and mac computer
                    // fill possible, we try to have restricted information on iOS
                    string[] splits = displayName.Split('_');
                    string macAddress = ""; // mac empty
                    string apNameHeading = "";
                    // The access point name comes from the first two underscore-separated parts of
                    // the display name when there are at least three: "a_b_c" gives "a_b"; fewer
                    // parts leave it empty.
                    if (splits.Length >= 3)
                        apNameHeading = splits[0] + "_" + splits[1];
                    var item4 =
                        new CraftingMachinesItem
                        {
                            mDNSName = displayName,
                            LastKnownIPAddress = "",
                            MacAddress = macAddress,
                            AccessPointName = apNameHeading,
                            ConnectionType = CraftingMachineConnectionType.wifi,
                            MachineSize = CraftingMachineSize.unknown
                        };
                    items.Add(item4);
                    continue;
                }

                // On other platforms, a host that does not answer as a CyreRa machine is skipped.
                if (!res.HasValue)
                    continue;

                // have to update the item lan ip address, ssid, and size, prefer main name
                var (mac, size) = res.Value;
                // The access point name is "momento_" plus the last five MAC characters without
                // colons: "AA:BB:CC:DD:EE:FF" gives "EE:FF", then "momento_EEFF". A MAC shorter
                // than five characters throws in Substring and the host is skipped.
                var item =
                    new CraftingMachinesItem
                    {
                        mDNSName = displayName,
                        LastKnownIPAddress = ip,
                        MacAddress = mac,
                        AccessPointName = "momento_" + mac.Substring(mac.Length - 5).Replace(":", ""),
                        ConnectionType = CraftingMachineConnectionType.wifi,
                        MachineSize = size,
                    };
                items.Add(item);
            }
            catch
            {
            }

        return items;
    }

    /// <summary>
    /// Finds the current address of a known machine by probing every resolved device and returning
    /// the first whose reported MAC equals machine.MacAddress by ordinal string comparison; null
    /// when resolution fails or none matches.
    /// </summary>
    private async Task<CraftingMachinesItem?> ResolveMachine_mDNS(CraftingMachinesItem machine)
    {
        var serviceName = _mDNSServiceName;

        var ret = await _zeroconf.ResolveAsync(serviceName);
        if (ret.status == ZeroconfStatus.failed)
            return null;
        // Probes run one after another, so each unreachable device adds its own wait before the
        // next is tried.
        foreach (var (ip, displayName) in ret.zeroconfDevices)
        {
            var res = await ReachableDevices.CheckHostIsCyreRaMachine(ip, wantSize: true);
            // The returned item does not carry over the AccessPointName of the machine passed in.
            if (res.HasValue && res.Value.mac == machine.MacAddress)
                return new CraftingMachinesItem
                {
                    mDNSName = displayName,
                    LastKnownIPAddress = ip,
                    MacAddress = machine.MacAddress,
                    ConnectionType = CraftingMachineConnectionType.wifi,
                    MachineSize = res.Value.size
                };
        }

        return null;
    }

    /// <summary>
    /// DNS-SD service type: the cutter service over TCP in the local domain.
    /// </summary>
    public static string _mDNSServiceName => "_momento-cutter._tcp.local.";

    /// <summary>
    /// Returns false off iOS; on iOS it compares only the major OS version, so 17.0 and 17.5 both
    /// pass for 17.
    /// </summary>
    public static bool IsIOSVersionAtLeast(int majorVersion)
    {
        if (DeviceInfo.Platform != DevicePlatform.iOS)
            return false;

        return DeviceInfo.Version.Major >= majorVersion;
    }
}
