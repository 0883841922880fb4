/*
 * Drives the multiply panel: picking a multiply mode (horizontal, vertical, tiles or fill the
 * canvas), editing repeats, sizes and fill settings, and applying or cancelling the result on
 * CraftingDocument. Panel values persist in _preferences. While undoEnabled is set, the repeat,
 * size and group setters also copy them into CraftingDocument.MultiplyProperties within an undo
 * snapshot. A panel selection runs OnMultiplyPanelSelectedCommand, which updates the document's
 * multiply state and then the UI through SelectMultiplyPanel. Fill mode then runs
 * CalCulateNumberofItemsInMat, which moves the selection to the top left, sizes the grid from the
 * mat and calls FillMatWithNumberOfitems. Apply and cancel both end with multiply mode disabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using EmbroideryApp.Dialogs;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Dialogs;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Document.Adornments;
using quasaBex.Crafting.Document.Commands.MachinePathCommands;
using quasaBex.Models;
using quasaBex.SewingAssistant;
using SkiaSharp;
using System.Text.RegularExpressions;
using System.Windows.Input;
using static EmbroideryApp.Dialogs.WatermarkDialog;
using static EmbroideryApp.Models.CraftingComboBoxOptions;
using static EmbroideryApp.ViewModels.CraftingCanvasPageViewModel;
using Color = SkiaSharp.SKColor;
using ICraftingDocument = CraftingDocumentNS.ICraftingDocument;
using ICraftingDocumentElement = CraftingDocumentNS.ICraftingDocumentElement;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, quasaBex.App.Shared.Services.INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom, IMultiplyPanelPageViewModel
{
    public static Dictionary<string, object> testDict = new Dictionary<string, object>();
    public static bool IsFromCanvasPage = false;

    /// <summary>
    /// Persisted in _preferences with a default of false. With undoEnabled off, only the preference
    /// and the change notification happen and the document is not touched.
    /// </summary>
    public bool GroupOn
    {
        get => _preferences.Get(nameof(GroupOn), false);
        set
        {
            if (undoEnabled)
            {
                if (GroupOn != value)
                {
                    // The pre-undo action is created before CloneElementsBeforeMutation and
                    // invoked after it. This three-step order is repeated wherever this file
                    // records an undo step, and here it completes before MultiplyProperties is
                    // written.
                    Action undo = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    undo();
                }
                // MultiplyProperties is read, changed and assigned back as a whole, so the update
                // goes through the document's setter. This write happens even when the value is
                // unchanged.
                var multiplyProperties = CraftingDocument.MultiplyProperties;
                multiplyProperties.GroupOn = value;
                CraftingDocument.MultiplyProperties = multiplyProperties;
            }
            _preferences.Set(nameof(GroupOn), value);
            OnPropertyChanged(nameof(GroupOn));
        }
    }
    /// <summary>
    /// Repeat count persisted with a default of 1. The undo snapshot is skipped when the stored
    /// count is not positive. For example, going from 0 to 3 writes MultiplyProperties without
    /// recording a step. VerticalRepeats, HorizontalSize and VerticalSize follow the same rule.
    /// </summary>
    public int HorizontalRepeats
    {
        get => _preferences.Get(nameof(HorizontalRepeats), 1);
        set
        {
            if (undoEnabled)
            {
                if (HorizontalRepeats != value && HorizontalRepeats > 0)
                {
                    Action undo = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    undo();
                }
                var multiplyProperties = CraftingDocument.MultiplyProperties;
                multiplyProperties.HorizontalRepeats = value;
                CraftingDocument.MultiplyProperties = multiplyProperties;
            }
            _preferences.Set(nameof(HorizontalRepeats), value);
            OnPropertyChanged(nameof(HorizontalRepeats));
        }
    }
    public int VerticalRepeats
    {
        get => _preferences.Get(nameof(VerticalRepeats), 1);
        set
        {
            if (undoEnabled)
            {
                if (VerticalRepeats != value && VerticalRepeats > 0)
                {
                    Action undo = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    undo();
                }
                var multiplyProperties = CraftingDocument.MultiplyProperties;
                multiplyProperties.VerticalRepeats = value;
                CraftingDocument.MultiplyProperties = multiplyProperties;
            }
            _preferences.Set(nameof(VerticalRepeats), value);
            OnPropertyChanged(nameof(VerticalRepeats));
        }
    }
    /// <summary>
    /// Default 25.4f is one inch in the same unit as the mat sizes in UpdateSelectedMat, where
    /// 304.8 and 609.6 are the 12 and 24 inch mats.
    /// </summary>
    public float HorizontalSize
    {
        get => _preferences.Get(nameof(HorizontalSize), 25.4f);
        set
        {
            if (undoEnabled)
            {
                if (HorizontalSize != value && HorizontalSize > 0)
                {
                    Action undo = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    undo();
                }
                var multiplyProperties = CraftingDocument.MultiplyProperties;
                multiplyProperties.HorizontalSize = value;
                CraftingDocument.MultiplyProperties = multiplyProperties;
            }
            _preferences.Set(nameof(HorizontalSize), value);
            OnPropertyChanged(nameof(HorizontalSize));
        }
    }
    public float VerticalSize
    {
        get => _preferences.Get(nameof(VerticalSize), 25.4f);
        set
        {
            if (undoEnabled)
            {
                if (VerticalSize != value && VerticalSize > 0)
                {
                    Action undo = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    undo();
                }
                var multiplyProperties = CraftingDocument.MultiplyProperties;
                multiplyProperties.VerticalSize = value;
                CraftingDocument.MultiplyProperties = multiplyProperties;
            }
            _preferences.Set(nameof(VerticalSize), value);
            OnPropertyChanged(nameof(VerticalSize));
        }
    }

    /// <summary>
    /// Items left over after whole rows in fill mode. FillMatWithNumberOfitems sets it, and it is
    /// reset to 0 when a panel item is selected or the mat is filled completely.
    /// </summary>
    public int BalanceItems
    {
        get => _preferences.Get(nameof(BalanceItems), 0);
        set
        {
            _preferences.Set(nameof(BalanceItems), value);
            OnPropertyChanged(nameof(BalanceItems));
        }
    }

    /// <summary>
    /// When true (the default), fill mode fills the mat with every item that fits. When false,
    /// NumberOfItems chooses the count and FillMatWithNumberOfitems lays it out.
    /// </summary>
    public bool FillMatSelected
    {
        get => _preferences.Get(nameof(FillMatSelected), true);
        set
        {
            _preferences.Set(nameof(FillMatSelected), value);
            OnPropertyChanged(nameof(FillMatSelected));
        }
    }
    /// <summary>
    /// Requested item count for fill mode. CalCulateNumberofItemsInMat sets it to the maximum when
    /// FillMatSelected is on, or when the count exceeds that maximum.
    /// </summary>
    public int NumberOfItems
    {
        get => _preferences.Get(nameof(NumberOfItems), 0);
        set
        {
            _preferences.Set(nameof(NumberOfItems), value);
            OnPropertyChanged(nameof(NumberOfItems));
        }
    }
    /// <summary>
    /// Items that fit on the mat: the column count times the row count, as computed by
    /// CalCulateNumberofItemsInMat.
    /// </summary>
    public int MaxNumberOfItems
    {
        get => _preferences.Get(nameof(MaxNumberOfItems), 1);
        set
        {
            _preferences.Set(nameof(MaxNumberOfItems), value);
            OnPropertyChanged(nameof(MaxNumberOfItems));
        }

    }

    /// <summary>
    /// Gap added to the element's width and height when counting how many copies fit. Default 1.0f.
    /// </summary>
    public float FillMatOffset
    {
        get => _preferences.Get(nameof(FillMatOffset), 1.0f);
        set
        {
            _preferences.Set(nameof(FillMatOffset), value);
            OnPropertyChanged(nameof(FillMatOffset));
        }
    }

    /// <summary>
    /// Columns and rows that fit on the mat. FillMatWithNumberOfitems uses the column count as the
    /// length of a full row.
    /// </summary>
    public int MaxNumberHorizontalItems
    {
        get => _preferences.Get(nameof(MaxNumberHorizontalItems), 1);
        set
        {
            _preferences.Set(nameof(MaxNumberHorizontalItems), value);
            OnPropertyChanged(nameof(MaxNumberHorizontalItems));
        }
    }
    public int MaxNumberVerticalItems
    {
        get => _preferences.Get(nameof(MaxNumberVerticalItems), 1);
        set
        {
            _preferences.Set(nameof(MaxNumberVerticalItems), value);
            OnPropertyChanged(nameof(MaxNumberVerticalItems));
        }
    }

    /// <summary>
    /// Copies beyond the first in a row, so it is one less than the number of columns laid out.
    /// </summary>
    public int FillMatHorizontalRepeats
    {
        get => _preferences.Get(nameof(FillMatHorizontalRepeats), 1);
        set
        {
            _preferences.Set(nameof(FillMatHorizontalRepeats), value);
            OnPropertyChanged(nameof(FillMatHorizontalRepeats));
        }
    }
    /// <summary>
    /// Repeats needed in addition to zero
    /// </summary>
    public int FillMatVerticalRepeats
    {
        get => _preferences.Get(nameof(FillMatVerticalRepeats), 1);
        set
        {
            _preferences.Set(nameof(FillMatVerticalRepeats), value);
            OnPropertyChanged(nameof(FillMatVerticalRepeats));
        }
    }

    /// <summary>
    /// Shows the generic "Repeats" label only while horizontal mode is active. Every other state,
    /// None included, gets "Horizontal Repeats".
    /// </summary>
    public string HorizontalRepeatsTitle
    {
        get => MultiplySelectionState != MultiplySelectionEnum.Horizontal ? II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_horizontal_repeats, "Horizontal Repeats") : II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_repeats, "Repeats");
    }

    /// <summary>
    /// Same rule as HorizontalRepeatsTitle, keyed on vertical mode.
    /// </summary>
    public string VerticalRepeatsTitle
    {
        get => MultiplySelectionState != MultiplySelectionEnum.Vertical ? II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_vertical_repeats, "Vertical Repeats") : II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_repeats, "Repeats");
    }

    public ToolbarItems SelectedMultiplyPanelItem
    {
        get => _selectedMultiplyPanelItem;
        private set => SetProperty(ref _selectedMultiplyPanelItem, value);
    }

    /// <summary>
    /// Private setter. Besides raising its own change, it sets MultiplyTitle and the header help id
    /// for the new mode. It then notifies every computed property that depends on the mode: the
    /// visibility flags and both repeat titles. None keeps the previous title and help id.
    /// </summary>
    public MultiplySelectionEnum MultiplySelectionState
    {
        get => _multiplySelectionState;
        private set
        {
            SetProperty(ref _multiplySelectionState, value);

            switch (value)
            {
                case MultiplySelectionEnum.Horizontal:
                    MultiplyTitle = II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_multiply_horizontal, "Multiply Horizontal");
                    MultiplyPanelSelectedHeaderHelpID = HelpView.ID.helpid_crafting_machine_multiply_panel_header_multiply_horizontal;
                    break;
                case MultiplySelectionEnum.Vertical:
                    MultiplyTitle = II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_multiply_vertical, "Multiply Vertical");
                    MultiplyPanelSelectedHeaderHelpID = HelpView.ID.helpid_crafting_machine_multiply_panel_header_multiply_vertical;
                    break;
                case MultiplySelectionEnum.Tiles:
                    MultiplyTitle = II18nExtensions.GetString2(_i18n, LanguageKeys.emb_multiply_panel_label_multiply_tiles, "Multiply Tiles");
                    MultiplyPanelSelectedHeaderHelpID = HelpView.ID.helpid_crafting_machine_multiply_panel_header_multiply_tiles;
                    break;
                // Fill mode reuses the tiles help id and switches both mirror options off.
                // ApplyMultiply therefore sends the mirror flags as false in this mode unless they
                // are set again afterwards.
                case MultiplySelectionEnum.FillMat:
                    MultiplyTitle = II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_fill_mat_fill_the_canvas, "Fill the Canvas");
                    MultiplyPanelSelectedHeaderHelpID = HelpView.ID.helpid_crafting_machine_multiply_panel_header_multiply_tiles;
                    if (VerticalMirrorOn)
                    {
                        VerticalMirrorOn = false;
                    }
                    if (HorizontalMirrorOn)
                    {
                        HorizontalMirrorOn = false;
                    }

                    break;
            }

            OnPropertyChanged(nameof(HorizontalViewVisible));
            OnPropertyChanged(nameof(VerticalViewVisible));
            OnPropertyChanged(nameof(HorizontalRepeatsTitle));
            OnPropertyChanged(nameof(VerticalRepeatsTitle));
            OnPropertyChanged(nameof(HorizontalLinesVisible));
            OnPropertyChanged(nameof(VerticalLinesVisible));
            OnPropertyChanged(nameof(FillMatViewVisible));
        }
    }
    /// <summary>
    /// Each read returns a new Command wrapping the handler. The three command properties hold no
    /// state of their own.
    /// </summary>
    public ICommand MultiplyPanelSelectedCommand
    {
        get
        {

            return new Command<ToolbarItems>(OnMultiplyPanelSelectedCommand);
        }
    }
    public ICommand CancelMultiplyCommand
    {
        get => new Command(OnMultiplyCanceledCommand);
    }
    public ICommand ApplyMultiplyCommand
    {
        get => new Command<ToolbarItems>(OnMultiplyAppliedCommand);
    }

    void SelectMultiplyPanel(CraftingDocumentNS.MultiplyActionEnum multiplyModeSelected)
    {
    }

    /// <summary>
    /// Updates panel UI state only and never touches the document. The apply-availability check and
    /// the fill eligibility check run before the same-item check, so they can show an error even
    /// for the item that is already selected.
    /// </summary>
    void SelectMultiplyPanel(ToolbarItems item)
    {
        // When ShowApplyButton is false, only the error is shown; the current selection and mode
        // stay as they are.
        if (!ShowApplyButton)
        {
            MultiplyErrorString = II18nExtensions.GetString2(_i18n, string.Format(LanguageKeys.emb_multiply_panel_error), "Multiply Vertical");
            ShowMultiplyError = true;
            return;
        }

        if (item.ItemClassID == "MultiplyFillMat")
        {
            // An ineligible fill request hides and deactivates both the previous and the requested
            // item, then drops back to no mode, so the panel ends with nothing selected.
            if (!isEligibleForFillMat())
            {
                MultiplyErrorString = II18nExtensions.GetString2(_i18n, string.Format(LanguageKeys.crafting_fill_mat_error), "Fill mat error");
                if (SelectedMultiplyPanelItem != null)
                {
                    SelectedMultiplyPanelItem.ItemVisible = false;
                    SelectedMultiplyPanelItem.IsActive = false;
                }
                ShowMultiplyError = true;
                item.ItemVisible = false;
                item.IsActive = false;
                SelectedMultiplyPanelItem = null;
                MultiplySelectionState = MultiplySelectionEnum.None;
                return;
            }
        }
        if (item == SelectedMultiplyPanelItem)
        {
            return;
        }

        // The previous item is hidden and deactivated before the new one is shown, which keeps at
        // most one item active.
        if (SelectedMultiplyPanelItem is not null)
        {
            SelectedMultiplyPanelItem.ItemVisible = false;
            SelectedMultiplyPanelItem.IsActive = false;
        }

        if (item is null)
        {
            return;
        }
        ShowMultiplyError = false;
        item.ItemVisible = true;
        item.IsActive = true;
        SelectedMultiplyPanelItem = item;
        // The leftover count from an earlier fill layout is cleared whenever a different panel
        // item is chosen.
        BalanceItems = 0;

        // ItemClassID strings must match those mapped in OnMultiplyPanelSelectedCommand. An
        // unknown id gives MultiplySelectionEnum.None while still leaving the item shown and
        // active.
        switch (item.ItemClassID)
        {
            case "MultiplyHorizontal":
                MultiplySelectionState = MultiplySelectionEnum.Horizontal;
                break;
            case "MultiplyVertical":
                MultiplySelectionState = MultiplySelectionEnum.Vertical;
                break;
            case "MultiplyTiles":
                MultiplySelectionState = MultiplySelectionEnum.Tiles;
                break;
            case "MultiplyFillMat":
                MultiplySelectionState = MultiplySelectionEnum.FillMat;
                break;
            default:
                MultiplySelectionState = MultiplySelectionEnum.None;
                break;
        }
    }

    /// <summary>
    /// Entry point for panel selection. It first changes the document's multiply state inside one
    /// undo step, then updates the UI through SelectMultiplyPanel. Selecting the already selected
    /// item again does nothing.
    /// </summary>
    void OnMultiplyPanelSelectedCommand(ToolbarItems item)
    {
        if (item == SelectedMultiplyPanelItem)
        {
            return;
        }

        // Each known id maps to its select action. For example, "MultiplyTiles" gives SelectTiles,
        // while any other string gives None.
        var multiplyAction = item.ItemClassID switch
        {
            "MultiplyHorizontal" => CraftingDocumentNS.MultiplyActionEnum.SelectHorizontal,
            "MultiplyVertical" => CraftingDocumentNS.MultiplyActionEnum.SelectVertical,
            "MultiplyTiles" => CraftingDocumentNS.MultiplyActionEnum.SelectTiles,
            "MultiplyFillMat" => CraftingDocumentNS.MultiplyActionEnum.SelectFillMat,
            _ => CraftingDocumentNS.MultiplyActionEnum.None
        };

        // Blocked cases go straight to SelectMultiplyPanel, which shows the matching error, with
        // no undo step and no document change.
        if (!ShowApplyButton || (item.ItemClassID == "MultiplyFillMat" && !isEligibleForFillMat()))
        {
            SelectMultiplyPanel(item);
            return;
        }

        Action undo = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(true, multiplyAction, CraftingDocumentNS.MultiplyActionEnum.None);
        // Checked before SelectMultiplyPanel changes the mode. SetSelectedForMultiply therefore
        // runs only when multiply mode is entered from None, not when switching between modes.
        if (MultiplySelectionState == MultiplySelectionEnum.None)
        {
            CraftingDocument.SetSelectedForMultiply();
        }

        SelectMultiplyPanel(item);
        // The undo step closes only after both the document and the panel state are updated.
        undo();
        // Fill mode computes the grid and writes it into MultiplyProperties right away. SaveState
        // records its own undo step only if a fill value changed.
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
        {
            CalCulateNumberofItemsInMat();
            SaveState();
        }
        Update_PopulateFilmstrip_SaveCCM();

    }

    /// <summary>
    /// Cancels only when a panel item exists and is active; otherwise it does nothing.
    /// </summary>
    void CancelMultiplyIfSelectedMultiplyPanelItemIsActive(ICraftingDocumentElement craftingElement)
    {
        if (SelectedMultiplyPanelItem == null)
        {
            return;
        }

        if (SelectedMultiplyPanelItem.IsActive == true)
        {
            OnMultiplyCanceledCommand();
        }
    }


    /// <summary>
    /// Within one undo step, it tells the document the multiply was cancelled, leaves multiply mode
    /// and clears the elements marked for multiply. The filmstrip update follows. It is also called
    /// by CancelMultiplyIfSelectedMultiplyPanelItemIsActive and at the end of
    /// OnMultiplyAppliedCommand.
    /// </summary>
    public void OnMultiplyCanceledCommand()
    {
        Action undo = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(false, CraftingDocumentNS.MultiplyActionEnum.Cancel, CraftingDocumentNS.MultiplyActionEnum.None);
        DisableMultiplyMode();
        CraftingDocument.ClearElementsForMultiply();
        undo();
        Update_PopulateFilmstrip_SaveCCM();

    }
    /// <summary>
    /// Builds the full MultiplyProperties from the panel values and asks the document to apply
    /// them. The view model's MultiplySelectionEnum is mapped case by case onto the document's enum
    /// of the same name. A state outside the five cases keeps the document's current value.
    /// </summary>
    void ApplyMultiply()
    {
        var multiplyProperties = CraftingDocument.MultiplyProperties;
        switch (MultiplySelectionState)
        {
            case MultiplySelectionEnum.None: multiplyProperties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.None; break;
            case MultiplySelectionEnum.Horizontal: multiplyProperties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Horizontal; break;
            case MultiplySelectionEnum.Vertical: multiplyProperties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Vertical; break;
            case MultiplySelectionEnum.Tiles: multiplyProperties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Tiles; break;
            case MultiplySelectionEnum.FillMat: multiplyProperties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.FillMat; break;
        }
        multiplyProperties.HorizontalRepeats = HorizontalRepeats;
        multiplyProperties.VerticalRepeats = VerticalRepeats;
        multiplyProperties.HorizontalSize = HorizontalSize;
        multiplyProperties.VerticalSize = VerticalSize;
        multiplyProperties.HorizontalMirrorOn = HorizontalMirrorOn;
        multiplyProperties.VerticalMirrorOn = VerticalMirrorOn;
        multiplyProperties.GroupOn = GroupOn;
        multiplyProperties.MultiplyEnabled = true;
        multiplyProperties.FillMatHorizontalRepeats = FillMatHorizontalRepeats;
        multiplyProperties.FillMatOffset = FillMatOffset;
        multiplyProperties.FillMatVerticalRepeats = FillMatVerticalRepeats;
        multiplyProperties.BalanceElements = BalanceItems;

        CraftingDocument.MultiplyProperties = multiplyProperties;
        // ForMultiply is cleared on all elements before being set on the selected objects and
        // groups, so only the current selection ends up marked, not elements marked earlier.
        CraftingDocument.Elements.ToList().ForEach(element => element.ForMultiply = false);
        CraftingDocument.SelectedObjectsAndGroups.ToList().ForEach(element => element.ForMultiply = true);
        // SvgElementCounter is bumped only when ApplyMultiply reports success.
        if (CraftingDocument.ApplyMultiply())
        {
            SvgElementCounter += 1;
        }
    }

    /// <summary>
    /// Everything from UpdateMultiplyState through DisableMultiplyMode is one undo step. The
    /// handler then runs OnMultiplyCanceledCommand, which takes its own undo snapshot and runs the
    /// cancel sequence after the apply.
    /// </summary>
    void OnMultiplyAppliedCommand(ToolbarItems item)
    {
        Action undo = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(false, CraftingDocumentNS.MultiplyActionEnum.Apply, CraftingDocumentNS.MultiplyActionEnum.None);
        ApplyMultiply();
        CraftingDocument.ClearElementsForMultiply();
        // Resets the flag that MoveElementToTopLeft set when it shifted elements to the top left.
        moved = false;
        DisableMultiplyMode();
        undo();
        Update_PopulateFilmstrip_SaveCCM();
        OnMultiplyCanceledCommand();

    }
    /// <summary>
    /// Computes how many copies of the selected element fit on the chosen mat and stores the counts
    /// that fill mode uses. Every selected element that is not a parent group is first moved to the
    /// top left. A printing element anywhere in the selection shrinks the usable area.
    /// </summary>
    public void CalCulateNumberofItemsInMat()
    {
        isForPrinting = false;

        foreach (var element in CraftingDocument.SelectedObjectsAndGroups)
        {
            if (element.ElementTypeUsage() == CraftingUsage.ForPrinting)
            {
                isForPrinting = true;
            }
            if (!element.IsParentGroupType())
            {
                MoveElementToTopLeft(element, true);
            }
        }
        float matHeight = SvgCanvasHeight;
        float matWidth = SvgCanvasWidth;
        // A canvas over 609.7 in either dimension forces the no-cutting-mat choice, replacing
        // whatever mat was selected.
        if (matHeight > 609.7 || matWidth > 609.7) //greater than 24 inch by 24 inch 
        {
            SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, string.Empty, II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"));
        }
        float XSquare;
        float YSquare;

        // The keys match the ids handled by UpdateSelectedMat. XSquare comes from the canvas
        // height and YSquare from the width, and each mat subtracts its own margin. Printing
        // elements take a further 40 from the height and 30 from the width. An unrecognised key
        // uses the full canvas.
        switch (SelectedMatItem.Key.ToString())
        {
            case "12-inch-by-12-inch": //12 inch by 12 inch 
                XSquare = matHeight - 15 - (isForPrinting ? 40 : 0);
                YSquare = matWidth - 14 - (isForPrinting ? 30 : 0);
                break;
            case "24-inch-by-12-inch-portrait": //24 inch by 12 inch Portrait
                XSquare = matHeight - 20 - (isForPrinting ? 40 : 0);
                YSquare = matWidth - 14 - (isForPrinting ? 30 : 0);
                break;
            case "24-inch-by-12-inch-landscape": //24 inch by 12 inch Landscape
                XSquare = matHeight - 20 - (isForPrinting ? 40 : 0);
                YSquare = matWidth - 14 - (isForPrinting ? 30 : 0);
                break;
            case "24-inch-by-24": //24 inch by 24 inch
                XSquare = matHeight - 15 - (isForPrinting ? 40 : 0);
                YSquare = matWidth - 14 - (isForPrinting ? 30 : 0);
                break;
            case "no-cutting-mat": //No cuting mat
                XSquare = matHeight - 22 - (isForPrinting ? 40 : 0);
                YSquare = matWidth - 29 - (isForPrinting ? 30 : 0);
                break;
            default:
                XSquare = matHeight;
                YSquare = matWidth;
                break;
        }
        // Counts are floored by the int cast. Example: a 12x12 mat, a canvas of 304.8 by 304.8, an
        // element 50 wide and 40 high, offset 1 and no printing. The width space of 290.8 / 51
        // gives 5 columns and the height space of 289.8 / 41 gives 7 rows, so the repeats are 4
        // and 6 and MaxNumberOfItems is 35. An element larger than the space gives a count of 0
        // and repeats of -1.
        int NumberOfHorizontalItemsinMat = (int)(YSquare / (SelectedElementWidth + FillMatOffset));
        int NumberOfVerticalItemsinMat = (int)(XSquare / (SelectedElementHeight + FillMatOffset));

        FillMatHorizontalRepeats = NumberOfHorizontalItemsinMat - 1;
        FillMatVerticalRepeats = NumberOfVerticalItemsinMat - 1;
        MaxNumberOfItems = NumberOfHorizontalItemsinMat * NumberOfVerticalItemsinMat;
        // With FillMatSelected, the mat is filled completely. Otherwise the requested count is
        // kept unless it exceeds the new maximum, in which case it is clamped to that maximum.
        if (FillMatSelected)
        {
            NumberOfItems = NumberOfHorizontalItemsinMat * NumberOfVerticalItemsinMat;//SaveState Not needed
            BalanceItems = 0;
        }
        else
        {
            if (NumberOfItems > MaxNumberOfItems)
            {
                NumberOfItems = NumberOfHorizontalItemsinMat * NumberOfVerticalItemsinMat;//SaveState Not needed
                BalanceItems = 0;
            }
        }
        // The test fields get the same repeat values. The maxima are stored before
        // FillMatWithNumberOfitems runs, since it reads MaxNumberHorizontalItems.
        TestHorizontalRepeats = NumberOfHorizontalItemsinMat - 1;
        TestVerticalRepeats = NumberOfVerticalItemsinMat - 1;
        MaxNumberHorizontalItems = NumberOfHorizontalItemsinMat;
        MaxNumberVerticalItems = NumberOfVerticalItemsinMat;
        FillMatWithNumberOfitems();
    }
    /// <summary>
    /// Replaces SelectedMatItem for a known mat id. Portrait and landscape pass the same two sizes
    /// in swapped order, and no cutting mat uses -1 for both. An unknown id leaves the selection
    /// unchanged.
    /// </summary>
    public void UpdateSelectedMat(string matID)
    {
        switch (matID)
        {
            case "12-inch-by-12-inch":
                SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"") + " " +
                    II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
                break;
            case "24-inch-by-12-inch-portrait":
                SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait") + " " +
                    II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
                break;
            case "24-inch-by-12-inch-landscape":
                SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " +
                    II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
                break;
            case "24-inch-by-24":
                SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"") + " " +
                    II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
                break;
            case "no-cutting-mat":
                SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, string.Empty, II18nExtensions.GetString2(_i18n, LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"));
                break;

        }
    }
    /// <summary>
    /// Lays out NumberOfItems as full rows of MaxNumberHorizontalItems plus a remainder, and does
    /// nothing when the whole mat is filled. Example: 17 items with 5 columns gives 17 / 5 = 3
    /// rows, so vertical repeats are 2, horizontal repeats 4 and BalanceItems is 17 - 3*5 = 2.
    /// </summary>
    public void FillMatWithNumberOfitems()
    {
        if (FillMatSelected)
        {
            return;
        }
        // A count that fits in one row gives a single row with no vertical repeats. Zero items
        // gives horizontal repeats of -1.
        if (NumberOfItems <= MaxNumberHorizontalItems)
        {
            BalanceItems = 0;
            FillMatVerticalRepeats = 0;
            FillMatHorizontalRepeats = NumberOfItems - 1;
            return;
        }
        if (NumberOfItems > MaxNumberHorizontalItems)
        {
            FillMatVerticalRepeats = ((NumberOfItems / MaxNumberHorizontalItems)) - 1;
            FillMatHorizontalRepeats = MaxNumberHorizontalItems - 1;
            BalanceItems = NumberOfItems - ((FillMatVerticalRepeats + 1) * (FillMatHorizontalRepeats + 1));
        }
    }
    /// <summary>
    /// Copies the fill values and the mat key into MultiplyProperties only when undoEnabled is set
    /// and at least one value differs, so repeated calls with the same values record no extra undo
    /// step. Unlike the property setters, the document is written first and the undo snapshot is
    /// taken afterwards.
    /// </summary>
    public void SaveState()
    {
        if (undoEnabled)
        {
            var multiplyProperties = CraftingDocument.MultiplyProperties;
            if (multiplyProperties.FillMatVerticalRepeats != FillMatVerticalRepeats || multiplyProperties.FillMatHorizontalRepeats != FillMatHorizontalRepeats ||
                multiplyProperties.BalanceElements != BalanceItems || multiplyProperties.FillMatOn != FillMatSelected || multiplyProperties.FillMatOffset != FillMatOffset ||
                 multiplyProperties.SelectedMatItem != SelectedMatItem.Key)
            {

                multiplyProperties.FillMatVerticalRepeats = FillMatVerticalRepeats;
                multiplyProperties.FillMatHorizontalRepeats = FillMatHorizontalRepeats;
                multiplyProperties.BalanceElements = BalanceItems;
                multiplyProperties.FillMatOn = FillMatSelected;
                multiplyProperties.FillMatOffset = FillMatOffset;
                multiplyProperties.SelectedMatItem = SelectedMatItem.Key;

                CraftingDocument.MultiplyProperties = multiplyProperties;
                Action undo = CraftingDocument.MakeAddPreUndoFunction();
                CraftingDocument.CloneElementsBeforeMutation();
                undo();
            }
        }
    }

    /// <summary>
    /// With toLeft true, it records the element's top-left corner in originalPosition and
    /// translates the element so its bounds start at (2, 3); bounds at Left 100, Top 50 move by
    /// (-98, -47). With toLeft false, it translates the element back to originalPosition and
    /// ignores any exception. originalPosition holds one point, so after several elements are moved
    /// only the last one's position is kept. Both counters are bumped in either case.
    /// </summary>
    public void MoveElementToTopLeft(ICraftingDocumentElement selectedSvgElement, bool toLeft)
    {
        if (selectedSvgElement == null)
            return;

        if (toLeft == true)
        {
            moved = true;
            var elementBounds = selectedSvgElement.getElementBounds();
            originalPosition = new SKPoint(elementBounds.Value.Left, elementBounds.Value.Top);
            float xTranslate = (-elementBounds.Value.Left + 2);
            float yTranslate = (-elementBounds.Value.Top + 3);
            var adjustMatrix = SKMatrix.CreateTranslation(xTranslate, yTranslate);
            selectedSvgElement.TransformElement(adjustMatrix);
        }
        else
        {
            moved = false;
            try
            {
                var elementBounds = selectedSvgElement.getElementBounds();
                float xTranslate = originalPosition.X - elementBounds.Value.Left;
                float yTranslate = originalPosition.Y - elementBounds.Value.Top;
                var adjustMatrix = SKMatrix.CreateTranslation(xTranslate, yTranslate);
                selectedSvgElement.TransformElement(adjustMatrix);
            }
            catch (Exception) { }
        }
        SelectedSvgElementCounter += 1;
        SvgElementCounter += 1;
    }

    /// <summary>
    /// Eligible only when exactly one top-level candidate is marked for multiply. An element whose
    /// ancestor is already in the list is skipped, so a group and its children count once, but only
    /// if the group comes earlier in SelectedObjectsAndGroups. A group counts only when all its
    /// leaf nodes have ForMultiply set; any other element needs its own ForMultiply.
    /// </summary>
    public bool isEligibleForFillMat()
    {
        var elementsList = new List<ICraftingDocumentElement>();
        foreach (var element in CraftingDocument.SelectedObjectsAndGroups)
        {
            var child = false;
            var parent = element.Parent;
            while (parent != null)
            {
                if (elementsList.Contains(parent))
                {
                    child = true;
                }
                parent = parent.Parent;
            }
            if (!child)
            {
                if (element.ElementType() == CraftingElementType.Group)
                {
                    if (element.GetLeafNodes().All(x => x.ForMultiply))
                    {
                        elementsList.Add(element);
                    }
                }
                else
                {
                    if (element.ForMultiply)
                    {
                        elementsList.Add(element);
                    }
                }
            }
        }

        return elementsList.Count == 1;
    }


    /// <summary>
    /// Lets tests reach the private MultiplySelectionState setter, with all its effects on titles,
    /// help ids and mirror flags.
    /// </summary>
    public void SetMultiplySelectionStateForTest(MultiplySelectionEnum value)
    {
        MultiplySelectionState = value;
    }
}
