/*
 * Backs the multiply panel of the crafting canvas. Its settings live in the _preferences store,
 * and while undoEnabled is set each change is also copied into CraftingDocument.MultiplyProperties
 * after an undo snapshot. Tapping a panel item runs OnMultiplyPanelSelectedCommand, which records
 * undo, passes the chosen mode to the document and lets SelectMultiplyPanel switch the highlighted
 * item and MultiplySelectionState; that state's setter then updates the title, help id and
 * dependent notifications. Fill mode also moves the selection to the top-left corner, fits a grid
 * of copies into the mat area and stores the counts with SaveState. Applying copies every setting
 * into the document, marks the selected objects for multiply, calls the document's ApplyMultiply
 * and then leaves multiply mode through the cancel path.
 */
using System.Windows.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using static Cyvarix.Crafting.Views.HelpView;
using static CraftingDocumentNS.CraftingExtensions;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Reads come from the _preferences store with a default of false, so the value survives
    /// restarts. The setter mirrors the value into the document's MultiplyProperties only while
    /// undoEnabled is set.
    /// </summary>
    public bool VerticalMirrorOn
    {
        get => _preferences.Get(nameof(VerticalMirrorOn), false);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                // An undo snapshot is taken only for a real change, before MultiplyProperties is
                // updated. The sequence is: make the undo action, clone the elements, then invoke
                // it. Every undo step in this file uses that order.
                if (VerticalMirrorOn != value)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                // The whole MultiplyProperties is assigned back so that the document's setter runs
                // with the new value.
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.VerticalMirrorOn = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            // Preferences are written and PropertyChanged is raised even when undo is disabled, so
            // the panel stays in sync without touching the document.
            _preferences.Set(nameof(VerticalMirrorOn), value);
            OnPropertyChanged(nameof(VerticalMirrorOn));
        }
    }

    // This value is persisted
    public bool HorizontalMirrorOn
    {
        get => _preferences.Get(nameof(HorizontalMirrorOn), false);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                // Same pattern as VerticalMirrorOn: a snapshot is recorded only when the flag
                // actually changes.
                if (HorizontalMirrorOn != value)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.HorizontalMirrorOn = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(HorizontalMirrorOn), value);
            OnPropertyChanged(nameof(HorizontalMirrorOn));
        }
    }

    // This value is persisted
    public bool GroupOn
    {
        get => _preferences.Get(nameof(GroupOn), false);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                if (GroupOn != value)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.GroupOn = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(GroupOn), value);
            OnPropertyChanged(nameof(GroupOn));
        }
    }
    // This value is persisted
    public int HorizontalRepeats
    {
        get => _preferences.Get(nameof(HorizontalRepeats), DefaultHorizontalRepeats);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                // Unlike the flags, this records no undo snapshot while the stored count is zero
                // or negative. Going from 0 to 3 records nothing, but going from 3 to 4 records
                // one step.
                if (HorizontalRepeats != value && HorizontalRepeats > 0)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.HorizontalRepeats = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(HorizontalRepeats), value);
            OnPropertyChanged(nameof(HorizontalRepeats));
        }
    }
    // This value is persisted
    public int VerticalRepeats
    {
        get => _preferences.Get(nameof(VerticalRepeats), DefaultVerticalRepeats);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                if (VerticalRepeats != value && VerticalRepeats > 0)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.VerticalRepeats = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(VerticalRepeats), value);
            OnPropertyChanged(nameof(VerticalRepeats));
        }
    }

    // This value is persisted
    public float HorizontalSize
    {
        get => _preferences.Get(nameof(HorizontalSize), DefaultHorizontalSize);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                // The comparison is exact on floats, so any difference records an undo step while
                // the current size is positive.
                if (HorizontalSize != value && HorizontalSize > 0)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.HorizontalSize = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(HorizontalSize), value);
            OnPropertyChanged(nameof(HorizontalSize));
        }
    }

    // This value is persisted
    public float VerticalSize
    {
        get => _preferences.Get(nameof(VerticalSize), DefaultVerticalSize);
        set
        {
            // Set the property in the csv document
            if (undoEnabled)
            {
                if (VerticalSize != value && VerticalSize > 0)
                {
                    System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                    CraftingDocument.CloneElementsBeforeMutation();
                    action.Invoke();
                }
                MultiplyProperties properties = CraftingDocument.MultiplyProperties;
                properties.VerticalSize = value;
                CraftingDocument.MultiplyProperties = properties;
            }

            _preferences.Set(nameof(VerticalSize), value);
            OnPropertyChanged(nameof(VerticalSize));
        }
    }

    // This value is persisted
    public int BalanceItems
    {
        // Holds the copies left over after the full rows in fill mode (see
        // FillMatWithNumberOfitems). It is stored only in preferences and reaches the document
        // through ApplyMultiply or SaveState.
        get => _preferences.Get(nameof(BalanceItems), 0);
        set
        {
            _preferences.Set(nameof(BalanceItems), value);
            OnPropertyChanged(nameof(BalanceItems));
        }
    }

    public bool FillMatSelected
    {
        // Defaults to true, meaning the count always equals the grid capacity.
        // CalCulateNumberofItemsInMat and FillMatWithNumberOfitems both branch on this flag.
        get => _preferences.Get(nameof(FillMatSelected), true); set
        {
            _preferences.Set(nameof(FillMatSelected), value);
            OnPropertyChanged(nameof(FillMatSelected));
        }
    }

    public int NumberOfItems
    {
        // This is the requested item count when the whole mat is not filled.
        // CalCulateNumberofItemsInMat lowers it to MaxNumberOfItems when it is larger.
        get => _preferences.Get(nameof(NumberOfItems), 00);
        set
        {
            _preferences.Set(nameof(NumberOfItems), value);
            OnPropertyChanged(nameof(NumberOfItems));
        }
    }

    public int MaxNumberOfItems
    {
        // Grid capacity, equal to items per row times rows, as written by
        // CalCulateNumberofItemsInMat.
        get => _preferences.Get(nameof(MaxNumberOfItems), 1);
        set
        {
            _preferences.Set(nameof(MaxNumberOfItems), value);
            OnPropertyChanged(nameof(MaxNumberOfItems));
        }
    }

    public float FillMatOffset
    {
        // Gap added to the element's width and height when counting how many copies fit along each
        // axis.
        get => _preferences.Get(nameof(FillMatOffset), 1.0f);
        set
        {
            _preferences.Set(nameof(FillMatOffset), value);
            OnPropertyChanged(nameof(FillMatOffset));
        }
    }


    /// <summary>
    /// Items per row. FillMatWithNumberOfitems uses this value to split NumberOfItems into full
    /// rows.
    /// </summary>
    public int MaxNumberHorizontalItems
    {
        get => _preferences.Get(nameof(MaxNumberHorizontalItems), 1); set
        {
            _preferences.Set(nameof(MaxNumberHorizontalItems), value);
            OnPropertyChanged(nameof(MaxNumberHorizontalItems));
        }
    }

    public int MaxNumberVerticalItems
    {
        get => _preferences.Get(nameof(MaxNumberVerticalItems), 1); set
        {
            _preferences.Set(nameof(MaxNumberVerticalItems), value);
            OnPropertyChanged(nameof(MaxNumberVerticalItems));
        }
    }


    /// <summary>
    /// Repeat counts are copies beyond the original, so they are one less than the item counts: 5
    /// items per row gives 4 horizontal repeats.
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
    /// The axis-specific label shortens to plain "Repeats" when only that axis is being multiplied.
    /// </summary>
    public string HorizontalRepeatsTitle => MultiplySelectionState == MultiplySelectionEnum.Horizontal ? _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_repeats, "Repeats", null) : _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_horizontal_repeats, "Horizontal Repeats", null);
    public string VerticalRepeatsTitle => MultiplySelectionState == MultiplySelectionEnum.Vertical ? _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_repeats, "Repeats", null) : _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_vertical_repeats, "Vertical Repeats", null);

    
    public ToolbarItems SelectedMultiplyPanelItem
    {
        get => _selectedMultiplyPanelItem;
        private set => SetProperty(ref _selectedMultiplyPanelItem, value);
    }

    public MultiplySelectionEnum MultiplySelectionState
    {
        get => _multiplySelectionState;
        private set
        {
            // The state is stored first so that bindings read the new value. States not listed
            // below, such as None, keep the previous title and help id.
            SetProperty(ref _multiplySelectionState, value);
            switch (value)
            {
                case MultiplySelectionEnum.Horizontal:
                    MultiplyTitle = _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_multiply_horizontal, "Multiply Horizontal", null);
                    MultiplyPanelSelectedHeaderHelpID = ID.helpid_crafting_machine_multiply_panel_header_multiply_horizontal;
                    break;

                case MultiplySelectionEnum.Vertical:
                    MultiplyTitle = _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_multiply_vertical, "Multiply Vertical", null);
                    MultiplyPanelSelectedHeaderHelpID = ID.helpid_crafting_machine_multiply_panel_header_multiply_vertical;
                    break;

                case MultiplySelectionEnum.Tiles:
                    MultiplyTitle = _i18n.GetString2(LanguageKeys.emb_multiply_panel_label_multiply_tiles, "Multiply Tiles", null);
                    MultiplyPanelSelectedHeaderHelpID = ID.helpid_crafting_machine_multiply_panel_header_multiply_tiles;
                    break;

                case MultiplySelectionEnum.FillMat:
                    MultiplyTitle = _i18n.GetString2(LanguageKeys.crafting_fill_mat_fill_the_canvas, "Fill the Canvas", null);
                    MultiplyPanelSelectedHeaderHelpID = ID.helpid_crafting_machine_multiply_panel_header_multiply_tiles;
                    // Entering fill mode turns mirroring off through the property setters. Each
                    // cleared flag therefore also gets its own undo snapshot and document update
                    // while undo is enabled.
                    if (VerticalMirrorOn)
                        VerticalMirrorOn = false;
                    if (HorizontalMirrorOn)
                        HorizontalMirrorOn = false;
                    break;

                default: break;
            }

            // These computed properties depend on the state, so they are refreshed on every
            // assignment, even when the state did not change.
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
    /// A new Command wrapper is built on each read of this property.
    /// </summary>
    public ICommand MultiplyPanelSelectedCommand => new Microsoft.Maui.Controls.Command<ToolbarItems>(OnMultiplyPanelSelectedCommand);
    private void SelectMultiplyPanel(MultiplyActionEnum multiplyModeSelected)
    {
    }
    /// <summary>
    /// Switches the highlighted panel item and MultiplySelectionState without touching the document
    /// or recording undo. It also shows the error state when multiply cannot start.
    /// </summary>
    private void SelectMultiplyPanel(ToolbarItems item)
    {
        // When ShowApplyButton is false, only the error is shown and the current selection stays
        // as it is.
        if(!ShowApplyButton)
        {
            MultiplyErrorString = _i18n.GetString2(LanguageKeys.emb_multiply_panel_error, "Multiply Vertical", null);
            ShowMultiplyError = true;
            return;
        }
        // An ineligible fill request deactivates both the previous item and the tapped one and
        // drops the state to None, so no panel stays highlighted behind the error.
        if(item.ItemClassID == "MultiplyFillMat")
        {
            if(!isEligibleForFillMat())
            {
                MultiplyErrorString = _i18n.GetString2(LanguageKeys.crafting_fill_mat_error, "Fill mat error", null);
                if(SelectedMultiplyPanelItem != null)
                {
                    SelectedMultiplyPanelItem.ItemVisible = false;
                    SelectedMultiplyPanelItem.IsActive = false;
                }
                ShowMultiplyError = true;
                item.ItemVisible = false;
                item.IsActive = false;
                SelectedMultiplyPanelItem= null;
                MultiplySelectionState = MultiplySelectionEnum.None;
                return;
            }
        }
        // Re-tapping the active item changes nothing.
        if(item == SelectedMultiplyPanelItem)
            return;

        if(SelectedMultiplyPanelItem != null)
        {
            SelectedMultiplyPanelItem.ItemVisible = false;
            SelectedMultiplyPanelItem.IsActive = false;
        }

        if(item == null)
            return;
        ShowMultiplyError = false;
        item.ItemVisible = true;
        item.IsActive = true;
        SelectedMultiplyPanelItem = item;
        // The balance belongs to the previous layout, so it is reset here. Fill mode recomputes it
        // afterwards in CalCulateNumberofItemsInMat.
        BalanceItems = 0;
        // An unknown item id falls back to None.
        switch(item.ItemClassID)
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
    /// Handles a tap on a panel item. It maps the item id to the document's action enum, wraps the
    /// document update and panel switch in one undo step, and for fill mode computes and saves the
    /// grid.
    /// </summary>
    private void OnMultiplyPanelSelectedCommand(ToolbarItems item)
    {
        // if the same item tapped, just return

            if(item == SelectedMultiplyPanelItem)
            return;

        MultiplyActionEnum multiplyModeSelected;
        switch(item.ItemClassID)
        {
            case "MultiplyHorizontal":
                multiplyModeSelected = MultiplyActionEnum.Horizontal;
                break;

            case "MultiplyVertical":
                multiplyModeSelected = MultiplyActionEnum.Vertical;
                break;

            case "MultiplyTiles":
                multiplyModeSelected = MultiplyActionEnum.Tiles;
                break;

            case "MultiplyFillMat":
                multiplyModeSelected = MultiplyActionEnum.FillMat;
                break;

            default:
                multiplyModeSelected = MultiplyActionEnum.None;
                break;
        }
        // Blocked cases call SelectMultiplyPanel only to show the error, and return before any
        // undo step or document change.
        if(!ShowApplyButton || (item.ItemClassID == "MultiplyFillMat" && !isEligibleForFillMat()))
        {
            SelectMultiplyPanel(item);
            return;
        }
        System.Action action = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(true, multiplyModeSelected, MultiplyActionEnum.None);
        // MultiplySelectionState still holds the old value here. None therefore means multiply
        // mode is being entered rather than switched, and only then is the current selection
        // marked for multiply.
        if(MultiplySelectionState == MultiplySelectionEnum.None)
        {
            CraftingDocument.SetSelectedForMultiply();
        }

        SelectMultiplyPanel(item);
        action.Invoke();
        // The fill layout is computed only after the state has become FillMat. SaveState then
        // writes it to the document.
        if(MultiplySelectionState == MultiplySelectionEnum.FillMat)
        {
            CalCulateNumberofItemsInMat();
            SaveState();

           
        }
        
        Update_PopulateFilmstrip_SaveCCM();
        

    }

    // Cancel the multiply if the selected item is active and a different document element is selected.
    private void CancelMultiplyIfSelectedMultiplyPanelItemIsActive(ICraftingDocumentElement craftingElement)
    {
        // Nothing is cancelled when no panel item has been chosen, and an inactive item also
        // leaves multiply mode untouched.
        if(SelectedMultiplyPanelItem == null) return;

        if(SelectedMultiplyPanelItem.IsActive)
            OnMultiplyCanceledCommand();
    }

    public ICommand CancelMultiplyCommand => new Microsoft.Maui.Controls.Command(OnMultiplyCanceledCommand);
    /// <summary>
    /// Leaves multiply mode without applying. One undo step wraps the document state update,
    /// disabling the mode and clearing the elements marked for multiply.
    /// </summary>
    public void OnMultiplyCanceledCommand()
    {

        System.Action action = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(false, MultiplyActionEnum.NoneCancelMultiply, MultiplyActionEnum.None);
        DisableMultiplyMode();
        CraftingDocument.ClearElementsForMultiply();
        action.Invoke();
        Update_PopulateFilmstrip_SaveCCM();

    }
    
    /// <summary>
    /// Copies the panel settings into the document and runs the document's multiply on the current
    /// selection.
    /// </summary>
    private void ApplyMultiply()
    {
        MultiplyProperties properties = CraftingDocument.MultiplyProperties;

        //update multiply properties using viewmodel properties
        switch(this.MultiplySelectionState)
        {
            case MultiplySelectionEnum.None:
                properties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.None;
                break;
            case MultiplySelectionEnum.Horizontal:
                properties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Horizontal;
                break;
            case MultiplySelectionEnum.Vertical:
                properties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Vertical;
                break;
            case MultiplySelectionEnum.Tiles:
                properties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.Tiles;
                break;
            case MultiplySelectionEnum.FillMat:
                properties.MultiplySelectionState = CraftingDocumentNS.MultiplySelectionEnum.FillMat;
                break;
        }

        
         properties.HorizontalRepeats = HorizontalRepeats;
        properties.VerticalRepeats = VerticalRepeats;
        properties.HorizontalSize = HorizontalSize;
        properties.VerticalSize = VerticalSize;
        properties.HorizontalMirrorOn = HorizontalMirrorOn;
        properties.VerticalMirrorOn = VerticalMirrorOn;

        properties.GroupOn = GroupOn;

        properties.MultiplyEnabled = true;

        properties.FillMatHorizontalRepeats = FillMatHorizontalRepeats;
        properties.FillMatOffset = FillMatOffset;
        properties.FillMatVerticalRepeats = FillMatVerticalRepeats;
        properties.BalanceElements = BalanceItems;
        



            CraftingDocument.MultiplyProperties = properties;
        // ForMultiply is cleared on every element and then set only on the selected objects and
        // groups, so earlier marks do not carry into this multiply. ToList supplies List.ForEach.
        CraftingDocument.Elements.ToList().ForEach(element =>
        {
            element.ForMultiply = false;
        });
        CraftingDocument.SelectedObjectsAndGroups.ToList().ForEach(element =>
        {
            element.ForMultiply = true;
        });
        // The counter is bumped only when the document reports that the multiply took effect.
        if(CraftingDocument.ApplyMultiply())
        {
            SvgElementCounter++;
        }
    }
    public ICommand ApplyMultiplyCommand => new Microsoft.Maui.Controls.Command<ToolbarItems>(OnMultiplyAppliedCommand);
    /// <summary>
    /// Applies the multiply inside one undo step, then runs OnMultiplyCanceledCommand. That call
    /// records a second undo step and also sends the document the cancel state.
    /// </summary>
    private void OnMultiplyAppliedCommand(ToolbarItems item)
    {
       
        System.Action action = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        CraftingDocument.UpdateMultiplyState(false, MultiplyActionEnum.NoneApplyMultiply, MultiplyActionEnum.None);

        ApplyMultiply();

        CraftingDocument.ClearElementsForMultiply();
        // Clears the flag that MoveElementToTopLeft sets when it moves an element to the corner.
        moved = false;

        DisableMultiplyMode();
        action.Invoke();
        Update_PopulateFilmstrip_SaveCCM();

        OnMultiplyCanceledCommand();
    }
    /// <summary>
    /// Fits a grid of copies of the selection into the usable mat area. Margins are taken off the
    /// canvas size according to the mat key. The count per axis is the usable length divided by the
    /// element size plus FillMatOffset, truncated to an int.
    /// </summary>
    public void CalCulateNumberofItemsInMat()
    {
        // Any selected element with printing usage switches the margins below to their printing
        // variant.
        isForPrinting = false;
        // Mat size is  12" by 12", 24" by 12", 24" by 24", else default.
        foreach(var element in CraftingDocument.SelectedObjectsAndGroups)
        {
            if(element.ElementTypeUsage() == CraftingUsage.printing)
            {
                isForPrinting = true;
            }
            // Elements for which IsParentGroupType is true stay in place. Each other element is
            // moved to the corner, and each move overwrites the saved originalPosition.
            if(!element.IsParentGroupType())
            {
                MoveElementToTopLeft(element, true);
            }
        }

        float height = this.SvgCanvasHeight;
        float width = this.SvgCanvasWidth;
        // 609.7 is just above the 609.6 used for 24-inch mats in UpdateSelectedMat. A canvas
        // larger than that in either direction therefore switches to no mat.
        if(height > 609.7 || width > 609.7)
        {
            this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat", null));
        }
        // Height loses 15, 20 or 22, plus 40 more when nothing prints; width loses 14 or 29, plus
        // 30 more when something prints. An unknown key keeps the full canvas. Example: a 304.8 by
        // 304.8 canvas on the 12-inch mat with nothing printing leaves a height of 249.8 and a
        // width of 290.8.
        switch(SelectedMatItem.Key.ToString())
        {
            case "12-inch-by-12-inch":
                height = height - 15;
                height = height - (isForPrinting == false ? 40 : 0);
                width = width - 14 - (isForPrinting == true ? 30 : 0);
                break;


            case "24-inch-by-12-inch-portrait":
                height = height - 20;
                height = height - (isForPrinting == false ? 40 : 0);
                width = width - 14 - (isForPrinting == true ? 30 : 0);
                break;
            case "24-inch-by-12-inch-landscape":
                height = height - 20;
                height = height - (isForPrinting == false ? 40 : 0);
                width = width - 14 - (isForPrinting == true ? 30 : 0);
                break;
            case "24-inch-by-24":
                height = height - 15;
                height = height - (isForPrinting == false ? 40 : 0);
                width = width - 14 - (isForPrinting == true ? 30 : 0);
                break;
            case "no-cutting-mat":
                height = height - 22;
                height = height - (isForPrinting == false ? 40 : 0);
                width = width - 29 - (isForPrinting == true ? 30 : 0);
                break;

            default:

                break;

        }
        // Continuing the example with a 50 by 40 element and an offset of 1: 290.8 / 51 truncates
        // to 5 items per row and 249.8 / 41 to 6 rows. That gives 4 and 5 repeats and a capacity
        // of 30.
        int numberOfHorizontalItems = (int)(width / (SelectedElementWidth + FillMatOffset));
        int numberOfVerticalItems = (int)(height / (SelectedElementHeight + FillMatOffset));
        FillMatHorizontalRepeats = numberOfHorizontalItems - 1;
        FillMatVerticalRepeats = numberOfVerticalItems - 1;
        MaxNumberOfItems = numberOfHorizontalItems* numberOfVerticalItems;
        // When filling the whole mat, the count always equals capacity. Otherwise a requested
        // count above capacity is clamped and a smaller one is kept.
        if(FillMatSelected)
        {
            NumberOfItems = numberOfHorizontalItems * numberOfVerticalItems;
            BalanceItems = 0;
        }
        else if(NumberOfItems > MaxNumberOfItems)
        {
            NumberOfItems = numberOfHorizontalItems * numberOfVerticalItems;
            BalanceItems = 0;
        }

        TestHorizontalRepeats = numberOfHorizontalItems - 1;
        TestVerticalRepeats = numberOfVerticalItems - 1;
        MaxNumberHorizontalItems = numberOfHorizontalItems;
        MaxNumberVerticalItems = numberOfVerticalItems;
        // Splits NumberOfItems into rows. It returns at once when the whole mat is being filled.
        FillMatWithNumberOfitems();

    }

    /// <summary>
    /// Maps a mat id to a CraftingMatItem with sizes in millimetres (12 inches is 304.8, 24 inches
    /// is 609.6) and a localized label. An unknown id leaves SelectedMatItem unchanged.
    /// </summary>
    public void UpdateSelectedMat(string matID)
    {
        switch(matID)
        {
            case "12-inch-by-12-inch":
                this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"", null) + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat", null));
                break;
            case "24-inch-by-12-inch-portrait":
                this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait", null) + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat", null));
                break;
            case "24-inch-by-12-inch-landscape":
                this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape", null) + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat", null));
                break;
            case "24-inch-by-24":
                this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"", null) + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat", null));
                break;
            // The no-mat item uses -1 for both sizes.
            case "no-cutting-mat":
                this.SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMatNone, -1, -1, FontIcons.None, "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat", null));
                break;

        }


    }

    /// <summary>
    /// Lays out a chosen count row by row: full rows of MaxNumberHorizontalItems first, then the
    /// remainder as BalanceItems.
    /// </summary>
    public void FillMatWithNumberOfitems()
    {
        if(FillMatSelected)
        {
            return;
        }
        // A count that fits in one row becomes a single row. For example, 4 items with room for 5
        // gives 3 horizontal repeats and no vertical ones.
        if(NumberOfItems <= MaxNumberHorizontalItems)
        {
            BalanceItems = 0;
            FillMatVerticalRepeats = 0;
            FillMatHorizontalRepeats = NumberOfItems - 1;
        }
        else if(NumberOfItems > MaxNumberHorizontalItems)
        {

            // Integer division counts the full rows. For example, 13 items at 5 per row gives 13 /
            // 5 = 2 rows, so 1 vertical repeat, 4 horizontal repeats and 13 - 2 * 5 = 3 left over
            // in BalanceItems.
            FillMatVerticalRepeats = NumberOfItems / MaxNumberHorizontalItems - 1;
            FillMatHorizontalRepeats = MaxNumberHorizontalItems - 1;
            BalanceItems = NumberOfItems - ((FillMatVerticalRepeats + 1) * (FillMatHorizontalRepeats + 1));
        }
    }
    /// <summary>
    /// Writes the fill layout and the selected mat key into the document's MultiplyProperties. This
    /// happens only when undo is enabled and any of the six compared values differs. Unlike the
    /// property setters, the undo steps here run after the document has received the new values.
    /// </summary>
    public void SaveState()
    {
        if(undoEnabled)
        {
            MultiplyProperties properties = CraftingDocument.MultiplyProperties;
            if(properties.FillMatVerticalRepeats != FillMatVerticalRepeats ||
                properties.FillMatHorizontalRepeats != FillMatHorizontalRepeats ||
                properties.BalanceElements != BalanceItems || properties.FillMatOn != FillMatSelected ||
                properties.FillMatOffset != FillMatOffset ||
                properties.SelectedMatItem != SelectedMatItem.Key)
            {
                properties.FillMatVerticalRepeats = FillMatVerticalRepeats;
                properties.FillMatHorizontalRepeats = FillMatHorizontalRepeats;
                properties.BalanceElements = BalanceItems;
                properties.FillMatOn = FillMatSelected;
                properties.FillMatOffset = FillMatOffset;
                properties.SelectedMatItem = SelectedMatItem.Key;

                CraftingDocument.MultiplyProperties = properties;
                System.Action action = CraftingDocument.MakeAddPreUndoFunction();
                CraftingDocument.CloneElementsBeforeMutation();
                action.Invoke();
            }


        }

    }
    ///     <summary>
    ///     Moves the element to the top left corner.
    ///     </summary>
    public void MoveElementToTopLeft(ICraftingDocumentElement selectedSvgElement, bool toLeft)
    {
        // A null element is ignored, and the counters are not bumped.
        if(selectedSvgElement == null)
            return;

        if(toLeft)
        {
            // Only one originalPosition is kept, so each move to the corner replaces the point
            // that a later restore returns to.
            moved = true;
            SKRect? bounds = selectedSvgElement.getElementBounds();
            originalPosition = new SKPoint(bounds.Value.Left, bounds.Value.Top);
            // The translation puts the bounds' top-left at (2, 3). For example, bounds at left 100
            // and top 50 give a shift of (-98, -47).
            float x = -bounds.Value.Left + 2;
            float y = -bounds.Value.Top + 3;
            var translationMatrix = SKMatrix.CreateTranslation(x, y);
            selectedSvgElement.TransformElement(translationMatrix);

        }
        else
        {
            moved = false;
            try
            {
                // Restores the element by shifting its current top-left back onto
                // originalPosition. Any exception here is swallowed, including the
                // InvalidOperationException from Value when getElementBounds returns null, and the
                // element stays where it is.
                SKRect? bounds = selectedSvgElement.getElementBounds();
                float x = originalPosition.X - bounds.Value.Left;
                float y = originalPosition.Y - bounds.Value.Top;
                var translationMatrix = SKMatrix.CreateTranslation(x, y);
                selectedSvgElement.TransformElement(translationMatrix);
            }
            catch(Exception)
            {

            }

        }

        // Both counters are bumped after either branch.
        SelectedSvgElementCounter += 1;
        SvgElementCounter += 1;

    }
}
