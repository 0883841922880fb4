/*
 * Keeps the canvas size, the measurement units, the multiply (repeat) panels and the fill-mat mode
 * in step with the crafting document. It also aligns selected elements and opens the border and
 * machine screens. Picking a preset size writes its millimetre dimensions into the canvas width
 * and height. Editing the width or height picks the matching preset again, and the _isUpdating
 * flag stops the two from triggering each other. A 500 ms counter-based timer then applies the new
 * size to the document as one undoable step. InitializeFinish must run after the document is set
 * up, because it installs the closure that the document calls to restore multiply-panel state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using System.IO.Compression;
using System;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using MetadataExtractor;
using System.IO;
using System.Xml.Serialization;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Controls.Crafting;
using SharpHook;
using System.Windows.Input;
using The49.Maui.BottomSheet;
using Mopups.Pages;
using Microsoft.Maui.Graphics;
using Point = Microsoft.Maui.Graphics.Point;
using Color = Microsoft.Maui.Graphics.Color;
using Cyvarix.Crafting.Embroidery;
using FormsCommand = Microsoft.Maui.Controls.Command;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Exception = System.Exception;
using DateTime = System.DateTime;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MPowerKit.ProgressRing;
using Plugin.Maui.AppRating;
using Path = System.IO.Path;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel,
    ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver,
    INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Every read of this property builds a new Command. Its parameter is the alignment kind, which
    /// is passed to OnAlignSelected.
    /// </summary>
    public ICommand AlignSelectedCommand
    {
        get
        {
            return new Command<AlignSelectedEnum>(alignmentType => { OnAlignSelected(alignmentType); });
        }
    }

    public ICommand NavigateAddBorder
    {
        get { return new Command(() => { OnAddBorderClicked(); }); }
    }

    /// <summary>
    /// The bool parameter gates the popup: false does nothing and true opens the same popup as
    /// NavigateAddBorder.
    /// </summary>
    public ICommand NavigateAddBorderInPathAndImage
    {
        get { return new Command<bool>((bool value) => { OnAddBorder(value); }); }
    }

    /// <summary>
    /// Turns fill-mat mode on. NumOfCopy is its counterpart and turns it off. Both go through
    /// FillMatCommandFunAsync, so a repeated press in the same mode is ignored.
    /// </summary>
    public ICommand FillMatCommand
    {
        get { return new Command(() => FillMatCommandFunAsync(true)); }
    }

    /// <summary>
    /// Backed only by the preference store under CraftingUnitsKey, with no field. A missing or
    /// empty value reads as "mm". The setter stores any string as given, so a value other than "mm"
    /// or "inch" makes both UseMm and UseInch false.
    /// </summary>
    public string MeasurementUnitsCrafting
    {
        get
        {
            var units = _preferences.Get(CraftingUnitsKey, String.Empty);
            if (!string.IsNullOrEmpty(units))
            {
                return units;
            }
            return "mm";
        }
        set => _preferences.Set(CraftingUnitsKey, value);
    }

    public IRelayCommand UseMeasurementUnitsCommand
    {
        get 
        {
            return new CommunityToolkit.Mvvm.Input.RelayCommand<string>(units => OnUseMeasurementUnits(units));
        }
    }
    /// <summary>
    /// UseInch, UseMm and this string are all computed from the stored preference. Each one
    /// therefore has to be raised by hand after the write, or bound views would keep showing the
    /// old unit.
    /// </summary>
    private void OnUseMeasurementUnits(string units)
    {
        MeasurementUnitsCrafting = units;
        OnPropertyChanged(nameof(UseInch));
        OnPropertyChanged(nameof(UseMm));
        OnPropertyChanged(nameof(MeasurementUnitsCrafting));
        BumpMeasurementUnits();
    }

    /// <summary>
    /// The comparison is exact and case-sensitive, so "Inch" would count as neither inch nor mm.
    /// </summary>
    public bool UseInch
    {
        get
        {
            if (MeasurementUnitsCrafting == "inch")
            {
                return true;
            }
            return false;
        }
    }

    public bool UseMm
    {
        get
        {
            if (MeasurementUnitsCrafting == "mm")
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns early when the requested mode is already active, so no recount and no SaveState
    /// happen on a repeated press. The flag is assigned before the branch, so the branch and
    /// SaveState both see the new mode.
    /// </summary>
    private void FillMatCommandFunAsync(bool status)
    {
        if (FillMatSelected == status)
            return;

        FillMatSelected = status;
        if (FillMatSelected)
        {
            CalCulateNumberofItemsInMat();
        }
        else
        {
            FillMatWithNumberOfitems();
        }

        SaveState();
    }

    /// <summary>
    /// The only navigation parameter is PrepareProjectViewModel.ForFillMatSelection, and its value
    /// is an empty string.
    /// </summary>
    private async Task ShowMatSelectionPopup()
    {
        await _navigation.NavigateAsync("PrepareProjectPopup",new Dictionary<string, object> { { PrepareProjectViewModel.ForFillMatSelection, "" } });
    }

    public ICommand NumOfCopy
    {
        get { return new Command(() => FillMatCommandFunAsync(false)); }
    }

    /// <summary>
    /// The returned Task is not awaited, so the command finishes before the popup navigation does.
    /// </summary>
    public ICommand MatChanged
    {
        get { return new Command(() => ShowMatSelectionPopup()); }
    }

    public bool ShowRedDotUpdateButton
    {
        get => _showRedDotUpdateButton;
        set => SetProperty(ref _showRedDotUpdateButton, value);
    }

    /// <summary>
    /// The order is: take an undo delegate, clone the elements, apply the alignment, then invoke
    /// the delegate. The counters are bumped last, and bumping SelectedSvgElementCounter makes
    /// OnPropertyChanged recompute HasSelection and the selected bounds. A distribute request with
    /// fewer than three selected objects returns before the delegate runs. Nothing is then recorded
    /// or refreshed; for example, two selected shapes and VerticalDistribute leave the canvas
    /// unchanged.
    /// </summary>
    private void OnAlignSelected(AlignSelectedEnum alignmentType)
    {
        var selectedElements = _craftingDocument.SelectedObjects;
        var undoAction = _craftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        
        switch (alignmentType)
        {
            case AlignSelectedEnum.HorizontalLeft:
                _craftingDocument.AlignLeft();
                break;
            case AlignSelectedEnum.HorizontalCenter:
                _craftingDocument.AlignCenter();
                break;
            case AlignSelectedEnum.HorizontalRight:
                _craftingDocument.AlignRight();
                break;
            case AlignSelectedEnum.HorizontalDistribute:
                {
                    // Spacing needs at least one object between the two outer ones, so a selection
                    // of two has nothing to distribute.
                    if (selectedElements.Count() < 3)
                    {
                        return;
                    }
                    _craftingDocument.DistributeHorizontally();  
                    break;
                }
            case AlignSelectedEnum.VerticalTop:
                _craftingDocument.AlignTop();
                break;
            case AlignSelectedEnum.VerticalCenter:
                _craftingDocument.AlignMiddle();
                break;
            case AlignSelectedEnum.VerticalBottom:
                _craftingDocument.AlignBottom();
                break;
            case AlignSelectedEnum.VerticalDistribute:
                {
                    if (selectedElements.Count() < 3)
                    {
                        return;
                    }
                    _craftingDocument.DistributeVertically();   
                    break;
                }
        }

        undoAction();
        SvgElementCounter += 1;
        SelectedSvgElementCounter += 1;
        Update_PopulateFilmstrip_SaveCCM();
    }

    public void SetFilmStripSource()
    {
        FilmStrip = new ObservableCollection<FilmStripCraftingItem>();
    }

    /// <summary>
    /// Preset dimensions are in millimetres at 25.4 mm per inch, so 12 inches is 304.8 mm and 24
    /// inches is 609.6 mm. The Custom entry uses -1 for both sizes, so the exact-match preset
    /// lookups never return it for a real canvas; it is reached only through the ?? fallback.
    /// Display text comes from the localisation service, with the given English text as the
    /// default.
    /// </summary>
    private void SetPresetCanvasSizes()
    {
        CustomPresetCanvasSize = new MaterialSizeItem("custom", -1, -1, _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));
        PresetCanvasSizes = new MaterialSizeItem[] {
            CustomPresetCanvasSize,
            new MaterialSizeItem("12-inch-by-24-inch", 304.8f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12” x 24”")),
            new MaterialSizeItem("24-inch-by-12-inch", 609.6f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24” x 12”")),
            new MaterialSizeItem("12-inch-by-12-inch", 304.8f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
            new MaterialSizeItem("24-inch-by-24-inch", 609.6f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24” x 24”")),
            new MaterialSizeItem("18-inch-by-21-inch", 457.2f, 533.4f , _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),
            // Letter
            new MaterialSizeItem("letter-portrait", 279.4f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
            new MaterialSizeItem("letter-landscape", 215.9f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
            // Legal
            new MaterialSizeItem("legal-portrait", 355.6f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
            new MaterialSizeItem("legal-landscape", 215.9f, 355.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
            // Tabloid
            new MaterialSizeItem("tabloid-portrait", 431.8f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
            new MaterialSizeItem("tabloid-landscape", 279.4f, 431.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
            // A3
            new MaterialSizeItem("a3-portrait", 420, 297, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
            new MaterialSizeItem("a3-landscape", 297, 420, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
            // A4
            new MaterialSizeItem("a4-portrait", 297, 210, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
            new MaterialSizeItem("a4-landscape", 210, 297, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
            // A5
            new MaterialSizeItem("a5-portrait", 210, 148, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
            new MaterialSizeItem("a5-landscape", 148, 210, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape")),
        };
    }

    /// <summary>
    /// Marks each film-strip entry as selected when its element appears among the selected objects
    /// and groups, and clears the mark otherwise. Entries that are not FilmStripCraftingItem are
    /// left untouched.
    /// </summary>
    public void FilmStripItemsHighlightAfterSelectionChange()
    {
        var selectedItems = CraftingDocument.SelectedObjectsAndGroups;
        foreach (var item in FilmStrip)
        {
            if (item is FilmStripCraftingItem craftingItem) {
                craftingItem.IsSelected = selectedItems.Contains(craftingItem.CraftingElement);
            }
        }
    }

    /// <summary>
    /// The document is sized before SvgCanvasWidth and SvgCanvasHeight are set. InitializeFinish
    /// then matches a preset against those values, so it must come last. An exception anywhere in
    /// the block skips InitializeFinish.
    /// </summary>
    private void InitializeNewProject(float widthInMm, float heightInMm)
    {
        try
        {
            CraftingDocument.SetupEmptyDocument(widthInMm, heightInMm);
            SvgCanvasWidth = widthInMm;
            SvgCanvasHeight = heightInMm;

            InitializeFinish();
        }
        catch (Exception ex)
        {
        }
    }

    public async Task InitializeAsync()
    {
        await Initialize();
    }

    /// <summary>
    /// Installs the multiply restore closure on the document and resets its multiply properties to
    /// the default value. It also cleans up multiply state, picks the preset that matches the
    /// current canvas, and reports the preset text to analytics. Finally it syncs both
    /// multiple-selection buttons with IsMultipleSelection and refreshes the film strip and saved
    /// CCM.
    /// </summary>
    private void InitializeFinish()
    {
        try
        {
            CraftingDocument.MultiplyAction = CreateMultiplyAction();
            CraftingDocument.MultiplyProperties = default(MultiplyProperties);
            CleanupMultiply();

            // The match needs exact float equality on both dimensions. For example, 304.8 × 304.8
            // finds the 12" x 12" preset, but 304.79 falls back to Custom.
            var preset = PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == SvgCanvasHeight && x.WidthInMm == SvgCanvasWidth);// Find preset, otherwise set to "Custom":
            SelectedPresetCanvasSize = preset ?? CustomPresetCanvasSize;
            Analytics.TrackEvent("crafting_canvas_size", new Dictionary<string, object> { { "item_id", SelectedPresetCanvasSize.Text } });

            // The toolbar item collections may not exist yet, so the null-conditional lookups
            // leave the buttons unchanged instead of throwing.
            var selectionToggleItem = TopLeftBarItemSource?
                .FirstOrDefault(x => x.ItemClassID == "SelectionToggle");
            if (selectionToggleItem != null)
                selectionToggleItem.IsActive = IsMultipleSelection;

            var multipleSelectItem = SelectionToolgroupItemSource?
                .FirstOrDefault(x => x.ItemClassID == MenuBtn_MultipleSelect);
            if (multipleSelectItem != null)
                multipleSelectItem.IsActive = IsMultipleSelection;

            Update_PopulateFilmstrip_SaveCCM();

        }
        catch (Exception ex)
        {

        }
    }


    /// <summary>
    /// Returns false when the flag has never been stored.
    /// </summary>
    public bool DoesHelpInfoPopShownAlready()
    {
        return _preferences.Get("HelpInfoPopupShown", false);
    }

    /// <summary>
    /// A rapid second tap is ignored. The popup receives the current document and ClosePopupActions
    /// as its close callback.
    /// </summary>
    private async void OnAddBorderClicked()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        var navigationParameters = new Dictionary<string, object>
        {
            { "CraftingDocument", CraftingDocument }
        };
        
        await _popupNavigation.PushAsync(new CraftingAddBorderPopup(navigationParameters, ClosePopupActions), true);
    }

    private void OnAddBorder(bool value)
    {
        if (value == false)
        {
            return;
        }
        OnAddBorderClicked();
    }

    /// <summary>
    /// The popup is always popped first. Only an Add_Border result that carries parameters is
    /// replayed through OnNavigatedTo, as if the page had been navigated to with them. Any other
    /// result just closes the popup.
    /// </summary>
    public async void ClosePopupActions((AppEnums.PopupOptions ActionType, Dictionary<string, object>? ActionParams) actionParams)
    {
        await _popupNavigation.PopAsync(true);
        
        if (actionParams.ActionType == AppEnums.PopupOptions.Add_Border)
        {
            if (actionParams.ActionParams is not null)
            {
                var navigationParameters = actionParams.ActionParams;
                await OnNavigatedTo(navigationParameters);
            }  
        }
    }

    /// <summary>
    /// The base call runs first so bindings are notified. When _isUpdating is set, the method
    /// returns right after it, which skips all branches and also both attachTopMenu sends. This
    /// breaks the loop between the preset and the dimensions: choosing "A4 - Portrait" sets the
    /// height and width while the guard is on. Their own notifications then return at once instead
    /// of selecting a preset again.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        try
        {
            base.OnPropertyChanged(args);
            if (_isUpdating)
                return;

            // Choosing Custom leaves the current width and height unchanged.
            if (args.PropertyName == nameof(SelectedPresetCanvasSize) && SelectedPresetCanvasSize != CustomPresetCanvasSize)
            {
                _isUpdating = true;
                SvgCanvasHeight = SelectedPresetCanvasSize.HeightInMm;
                SvgCanvasWidth = SelectedPresetCanvasSize.WidthInMm;
                _isUpdating = false;
                UpdateCraftingDocumentSizeDebounced();
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
            }
            else if (args.PropertyName == nameof(SvgCanvasHeight) || args.PropertyName == nameof(SvgCanvasWidth))
            {
                _isUpdating = true;
                var preset = PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == SvgCanvasHeight && x.WidthInMm == SvgCanvasWidth);// Find preset, otherwise set to "Custom":
                SelectedPresetCanvasSize = preset ?? CustomPresetCanvasSize;
                _isUpdating = false;
                UpdateCraftingDocumentSizeDebounced();
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;
            }
            else if (args.PropertyName == nameof(CraftingTouchMode))
            {
                BumpActiveButtonsForTouchMode();
            }
            else if (args.PropertyName == nameof(SelectedSvgElementCounter))
            {
                // HasSelection is raised by hand after the assignment so its bindings and the
                // enabled buttons update together.
                var hasSelection = CraftingDocument.SelectedObjects.Count() > 0;
                HasSelection = hasSelection;
                OnPropertyChanged(nameof(HasSelection));
                BumpEnabledButtons();

                // With no selection the bounds are null, so the fields fall back to the canvas
                // size; otherwise they show the selection's total width and height rounded with
                // RoundUp1dp.
                var transform = CraftingDocument.SelectedObjects.CalculateTotalTransformedBounds();
                SelectedElementWidth = transform == null ? SvgCanvasWidth : Embroidery.MathsHelpers.RoundUp1dp(transform.Value.Width);
                SelectedElementHeight = transform == null ? SvgCanvasHeight : Embroidery.MathsHelpers.RoundUp1dp(transform.Value.Height);
            }

            // Each notification cancels the previous pending token and starts a new 300 ms delay.
            // Only the last change in a burst therefore sends "attachTopMenu", and it does so on
            // the main thread.
            _debounceCancellationTokenSource?.Cancel();
            _debounceCancellationTokenSource = new CancellationTokenSource();
            Task.Delay(300).ContinueWith(_ =>
            {
                if (!_debounceCancellationTokenSource.Token.IsCancellationRequested)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        WeakReferenceMessenger.Default.Send("attachTopMenu");
                    });
                }
            }, _debounceCancellationTokenSource.Token);

        }
        catch (Exception ex)
        {
        }

        // This send sits outside the try block. On Mac Catalyst it runs immediately on every call
        // that did not return early, in addition to the debounced send.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            WeakReferenceMessenger.Default.Send("attachTopMenu");
    }

    /// <summary>
    /// Each call increments the counter and captures it together with the current width and height.
    /// The one-shot timer (its callback returns false) applies the size only if no later call has
    /// happened. For example, three edits within 500 ms capture 1, 2 and 3, and only the third
    /// applies and zooms to the canvas. While _pauseAddUndoRedo is above zero, calls return before
    /// queuing, so those size changes never reach the document.
    /// </summary>
    [Obsolete]
    private void UpdateCraftingDocumentSizeDebounced()
    {
        if (_pauseAddUndoRedo > 0)
            return;

        _changeCraftingDocumentSizeCounter++;
        var changeCraftingDocumentSizeCounter = _changeCraftingDocumentSizeCounter;
        var w = SvgCanvasWidth;
        var h = SvgCanvasHeight;
        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (changeCraftingDocumentSizeCounter.Equals(_changeCraftingDocumentSizeCounter))
            {
                UpdateCraftingDocumentSize(w, h);
                ZoomToCanvas();
            }
            return false;
        });
    }

    /// <summary>
    /// The args layout is current width, requested width, current height, requested height. All
    /// four are rounded to one decimal, so float noise is not treated as a change: 304.8 against
    /// 304.83 compares equal and nothing happens. The requested width and height must each lie
    /// between 1 and 4000 mm. Otherwise the method returns without changing the document.
    /// </summary>
    private void UpdateCraftingDocumentSize(float svgCanvasWidth, float svgCanvasHeight )
    {
        float[] args = new float [] { CraftingDocument.WidthInMm, svgCanvasWidth, CraftingDocument.HeightInMm, svgCanvasHeight };

        for (int i = 0; i < args.Length; i++)
            args[i] = (float)Math.Round(args[i], 1);

        const float lowerLimit = 1;
        const float upperLimit = 4000;

        foreach (int index in new int[] { 1, 3 })
        {
            if (!(lowerLimit <= args[index] && args[index] <= upperLimit))
                return;
        }

        if (args[0] != args[1] || args[2] != args[3])
        {
            // The undo delegate is created and invoked immediately, before the resize, and only
            // when a dimension really differs.
            CraftingDocument.MakeAddPreUndoFunction()();
            CraftingDocument.ChangeDocumentSize(args[1], args[3]);
        }
        return;
    }   

    /// <summary>
    /// The closure reads the document's MultiplyProperties each time it runs. When multiply is
    /// disabled, it leaves multiply mode. Otherwise it copies the stored values for the recorded
    /// action kind back into this view model and selects the matching panel by ItemClassID. Each
    /// copy runs with undoEnabled false and sets it back to true afterwards, so anything that
    /// checks the flag sees it off while the values are restored.
    /// </summary>
    private Action CreateMultiplyAction()
    {
        return () =>
        {
            if (CraftingDocument.MultiplyProperties.MultiplyEnabled)
            {
                switch (CraftingDocument.MultiplyProperties.MultiplyUndoAction)
                {
                    case MultiplyActionEnum.Panel:
                    {
                        undoEnabled = false;
                        HorizontalRepeats = CraftingDocument.MultiplyProperties.HorizontalRepeats;
                        HorizontalSize = CraftingDocument.MultiplyProperties.HorizontalSize;
                        HorizontalMirrorOn = CraftingDocument.MultiplyProperties.HorizontalMirrorOn;
                        GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                        undoEnabled = true;

                        var panel = MultiplyPanelItemSource.
                            FirstOrDefault(i => i.ItemClassID == "MultiplyHorizontal");

                        SelectMultiplyPanel(panel);
                        break;
                    }

                    case MultiplyActionEnum.Layout:
                    {
                        undoEnabled = false;
                        VerticalRepeats = CraftingDocument.MultiplyProperties.VerticalRepeats;
                        VerticalSize = CraftingDocument.MultiplyProperties.VerticalSize;
                        VerticalMirrorOn = CraftingDocument.MultiplyProperties.VerticalMirrorOn;
                        GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                        undoEnabled = true;

                        var panel = MultiplyPanelItemSource.
                            FirstOrDefault(i => i.ItemClassID == "MultiplyVertical");

                        SelectMultiplyPanel(panel);
                        break;
                    }

                    case MultiplyActionEnum.Tiles:
                    {
                        undoEnabled = false;
                        HorizontalRepeats = CraftingDocument.MultiplyProperties.HorizontalRepeats;
                        VerticalRepeats = CraftingDocument.MultiplyProperties.VerticalRepeats;
                        HorizontalSize = CraftingDocument.MultiplyProperties.HorizontalSize;
                        VerticalSize = CraftingDocument.MultiplyProperties.VerticalSize;
                        HorizontalMirrorOn = CraftingDocument.MultiplyProperties.HorizontalMirrorOn;
                        VerticalMirrorOn = CraftingDocument.MultiplyProperties.VerticalMirrorOn;
                        GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                        undoEnabled = true;

                        var panel = MultiplyPanelItemSource.
                            FirstOrDefault(i => i.ItemClassID == "MultiplyTiles");

                        SelectMultiplyPanel(panel);
                        break;
                    }

                    case MultiplyActionEnum.FillMat:
                    {
                        undoEnabled = false;
                        FillMatSelected = CraftingDocument.MultiplyProperties.FillMatOn;
                        FillMatHorizontalRepeats = CraftingDocument.MultiplyProperties.FillMatHorizontalRepeats;
                        FillMatVerticalRepeats = CraftingDocument.MultiplyProperties.FillMatVerticalRepeats;
                        UpdateSelectedMat(CraftingDocument.MultiplyProperties.SelectedMatItem);
                        FillMatOffset = CraftingDocument.MultiplyProperties.FillMatOffset;
                        // Balance items count only in copies mode. Repeats are copies beyond the
                        // original, hence the +1 on each axis. For example, 2 horizontal and 1
                        // vertical repeats with 2 balance items give (2+1)×(1+1)+2 = 8.
                        BalanceItems = FillMatSelected? 0 : CraftingDocument.MultiplyProperties.BalanceElements;
                        NumberOfItems = (FillMatHorizontalRepeats + 1) * (FillMatVerticalRepeats + 1) + BalanceItems;
                        undoEnabled = true;

                        var panel = MultiplyPanelItemSource.
                            FirstOrDefault(i => i.ItemClassID == "MultiplyFillMat");
                        
                        SelectMultiplyPanel(panel);
                        break;
                    }

                    case MultiplyActionEnum.OKToDisable:
                    {
                        // The properties are read, changed and written back, so the stored
                        // MultiplyEnabled flag becomes false even if MultiplyProperties is a value
                        // type. OK and Cancel take the same path here.
                        undoEnabled = true;
                        var multiplyProperties = CraftingDocument.MultiplyProperties;
                        multiplyProperties.MultiplyEnabled = false;
                        CraftingDocument.MultiplyProperties = multiplyProperties;
                        DisableMultiplyMode();
                        break;
                    }
                    case MultiplyActionEnum.CancelToDisable:
                    {
                        undoEnabled = true;
                        var multiplyProperties = CraftingDocument.MultiplyProperties;
                        multiplyProperties.MultiplyEnabled = false;
                        CraftingDocument.MultiplyProperties = multiplyProperties;
                        DisableMultiplyMode();
                        break;
                    }
                    // Unlike OK and Cancel, this leaves the stored MultiplyEnabled flag as it is
                    // and only resets the view-model state.
                    case MultiplyActionEnum.Disable:
                    {
                        DisableMultiplyMode();
                        break;
                    }
                }
            }
            else
            {
                DisableMultiplyMode();
            }
        };
    }

    /// <summary>
    /// Leaving fill-mat mode after elements were moved and still qualify moves each selected
    /// element that is not a group back to the top left. The panel is then hidden and cleared and
    /// the state set to None. The mat is reset to 12" x 24" landscape (304.8 × 609.6 mm).
    /// FillMatSelected and BalanceItems are assigned directly, so no recount or SaveState runs.
    /// </summary>
    public void DisableMultiplyMode()
    {
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
        {
            if (moved && isEligibleForFillMat())
            {
                foreach (var element in CraftingDocument.SelectedObjectsAndGroups)
                {
                    if (!element.IsParentGroupType())
                    {
                        MoveElementToTopLeft(element, false);
                    }
                }
            }
        }

        if (SelectedMultiplyPanelItem != null)
        {
            SelectedMultiplyPanelItem.ItemVisible = false;
            SelectedMultiplyPanelItem.IsActive = false;
        }

        SelectedMultiplyPanelItem = null;
        MultiplySelectionState = MultiplySelectionEnum.None;

        SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 
                304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " + 
                _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat"));

        FillMatSelected = true;
        BalanceItems = 0;
        SvgElementCounter += 1;
    }

    /// <summary>
    /// Start is enabled only when at least one element in Elements is a leaf with cutting usage and
    /// IsGridElementOutside is false. CanSendtoMachine is raised by hand after StartButtonEnabled
    /// is set.
    /// </summary>
    private void UpdateCuttableElements()
    {
        var hasCuttableElements = false;

        var cuttableElements = CraftingDocument?
            .Elements.Where(x => x is ICraftingElementLeaf)
            .Select(x => x as ICraftingElementLeaf)
            .Where(x => x.Usage == CraftingUsage.cutting);

        if (cuttableElements.Any())
        {
            hasCuttableElements = true;
        }

        StartButtonEnabled = hasCuttableElements && !IsGridElementOutside;
        OnPropertyChanged(nameof(CanSendtoMachine));
    }

    private async Task OnShowPLT()
    {
    }

    /// <summary>
    /// Shows the document's CCM text, produced by SaveCCM(false), in an alert.
    /// </summary>
    private async Task OnShowSVG()
    {
        var ccm = CraftingDocument.SaveCCM(false);
        await _pageDialogService.DisplayAlertAsync(@"CCM", ccm, "OK");
    }

    /// <summary>
    /// A rapid second tap is ignored before navigating to the machine list; OnConnectionSetupButton
    /// below uses the same guard for the new-connection screen.
    /// </summary>
    private async void OnCuttingMachineButton()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }
        await _navigation.NavigateAsync("ManageMachines");
    }

    private async Task OnConnectionSetupButton()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }
        await _navigation.NavigateAsync("NewConnection");
    }
}
