/*
 * Builds the edit-panel tabs for a selection of several canvas elements, a group, or an attached
 * set, and holds the bindable stroke, fill, guide, material and transform state behind that panel.
 * MakeMultipleOrGroupTabItems turns the selection state into a tab list. That list is one heading
 * tab for the selection kind, then image, lettering and path tabs when the selected objects
 * include those kinds, and a transform tab at the end. Along the way it sets the help ids the
 * panel's buttons use. MultiOrGroupBumpIconAndTab then copies the flags of the tab matching
 * MultiOrGroupTab into the page's bound properties, recomputing border eligibility from the live
 * selection with CanEnableBorder. Group renames are wrapped in an undo snapshot that is rolled
 * back if the rename fails.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CraftingDocumentNS;
using Color = Microsoft.Maui.Graphics.Color;
using EmbeddedSvgElement = CraftingDocumentNS.EmbeddedSvgElement;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{




    


    /// <summary>
    /// Backing fields for HasMixedPathTypes and HasMixedPenTypes; they are written through
    /// SetProperty in the property setters further down.
    /// </summary>
    private bool _hasMixedPathTypes;
    private bool _hasMixedPenTypes;




    /// <summary>
    /// Returns a new list each call, with tabs in the order they are added here: the selection-kind
    /// tab, then image, lettering and path tabs as applicable, then transform. It also writes
    /// help-id properties as a side effect, and only the ones relevant to the current case. Any
    /// help id a case does not assign keeps the value from an earlier call. A state value matching
    /// none of the cases adds no heading tab, but the kind tabs and the transform tab are still
    /// added.
    /// </summary>
    private ICollection<CraftingEditPanelTabItem> MakeMultipleOrGroupTabItems(MultipleSelectionStateEnum multipleSelectionState)
    {
        var tabItems = new List<CraftingEditPanelTabItem>();
        switch (multipleSelectionState)
        {
            // A plain multiple selection is the only case that enables grouping, ungrouping,
            // attaching and detaching together. The name label and name entry help ids are not
            // assigned in this case.
            case MultipleSelectionStateEnum.Multiple:
                tabItems.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Tab_multiple_selection_CCMS,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_selection_tab,
                    Heading = _i18n.GetString2(LanguageKeys.common_tooltip_multiple_select, "Multiple Selection"),
                    IsGroupTab = false,
                    CanGroup = true,
                    CanUngroup = true,
                    CanAttach = true,
                    CanDetach = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectUngroupHelpId = HelpView.ID.helpid_crafting_machine_multiple_selection_panel_ungroup_button;
                MultipleSelectDetachHelpId = HelpView.ID.helpid_crafting_machine_multiple_selection_panel_detach_button;
                MultipleSelectAddBorderHelpId = HelpView.ID.helpid_crafting_machine_multiple_selection_panel_add_border_button;
                break;
            // A group is flagged as a group tab and sets only CanUngroup and CanAddBorder, so
            // grouping, attaching and detaching stay at the item's defaults.
            case MultipleSelectionStateEnum.Group:
                tabItems.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Groups,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_group_selection_tab,
                    Heading = _i18n.GetString2(LanguageKeys.common_label_group, "Group Selection"),
                    IsGroupTab = true,
                    CanUngroup = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectNameLabelHelpId = HelpView.ID.helpid_crafting_machine_canvas_group_panel_name_of_group_title;
                MultipleSelectNameEntryHelpId = HelpView.ID.helpid_crafting_machine_canvas_group_panel_name_of_group_entry;
                MultipleSelectUngroupHelpId = HelpView.ID.helpid_crafting_machine_canvas_group_panel_ungroup_button;
                MultipleSelectAddBorderHelpId = HelpView.ID.helpid_crafting_machine_canvas_group_panel_add_border_button;
                break;
            // An attached set is also flagged as a group tab, but it offers detach instead of
            // ungroup, and its help ids point at the attach panel.
            case MultipleSelectionStateEnum.Attached:
                tabItems.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Attach,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_attach_selection_tab,
                    Heading = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_title, "Attached Selection"),
                    IsGroupTab = true,
                    CanDetach = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectNameLabelHelpId = HelpView.ID.helpid_crafting_machine_canvas_attach_panel_name_of_group_title;
                MultipleSelectNameEntryHelpId = HelpView.ID.helpid_crafting_machine_canvas_attach_panel_name_of_group_entry;
                MultipleSelectDetachHelpId = HelpView.ID.helpid_crafting_machine_canvas_attach_panel_detach_button;
                MultipleSelectAddBorderHelpId = HelpView.ID.helpid_crafting_machine_canvas_attach_panel_add_border_button;
                break;
        }




        // Where is deferred, so the later Any and All calls each re-run the filter against the
        // current SelectedObjects. InitImageElementProperties runs before the image tab is added.
        var hasImage = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement);
        if (hasImage.Any())
        {
            InitImageElementProperties();
            tabItems.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_image,
                Tab = CraftingEditPanelTabType.image,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_image,
                Heading = _i18n.GetString2(LanguageKeys.crafting_edit_panel_label_imageSelection, "Image Selection"),
                CanAddBorder = hasImage.All(x => x is ICraftingDocumentImageElement img
                    && img.ContainedUsage == CraftingUsage.cutting
                    && img.ContainedUsage == CraftingUsage.marking)
            });
        }

        // The lettering tab sets no Heading. Its border flag is true only when every lettering
        // element is also a path element whose PathType is Curve or Text.
        var hasLettering = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentLetteringElement);
        if (hasLettering.Any())
        {
            GetCraftingLetteringSettings();
            tabItems.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_lettering,
                Tab = CraftingEditPanelTabType.lettering,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_text,
                CanAddBorder = hasLettering.All(x => x is ICraftingDocumentPathElement { PathType: CraftingPathType.Curve or CraftingPathType.Text })
            });
        }

        // InitCraftingPathSettings runs whenever any path element is selected. The path tab's
        // border flag uses the same Curve-or-Text rule as the lettering tab.
        var hasPath = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement);
        if (hasPath.Any())
        {
            InitCraftingPathSettings();
            tabItems.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_path,
                Tab = CraftingEditPanelTabType.path,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_path,
                Heading = _i18n.GetString2(LanguageKeys.crafting_edit_panel_label_pathSelection, "Path Selection"),
                CanAddBorder = hasPath.All(x => x is ICraftingDocumentPathElement { PathType: CraftingPathType.Curve or CraftingPathType.Text })
            });
        }

        // The transform tab is added for every state and never offers a border.
        tabItems.Add(new CraftingEditPanelTabItem
        {
            ItemIcon = FontIcons.Tab_transform,
            Tab = CraftingEditPanelTabType.transform,
            IsChecked = false,
            MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_path_element_transform_tab,
            Heading = _i18n.GetString2(LanguageKeys.common_label_transform, "Transform"),
            CanAddBorder = false
        });

        return tabItems;
    }

    /// <summary>
    /// Runs in two passes: the first unchecks every tab, the second checks the one whose Tab equals
    /// MultiOrGroupTab and copies its flags into the bound properties. If no tab matches, nothing
    /// is checked and the bound flags keep their old values. If several match, the last one wins.
    /// CanAddBorder comes from CanEnableBorder on the live selection, not from the tab's stored
    /// flag.
    /// </summary>
    private void MultiOrGroupBumpIconAndTab()
    {
        foreach (var item in MultiOrGroupTabItems)
        {
            item.IsChecked = false;
        }

        foreach (var item in MultiOrGroupTabItems)
        {
            if (item.Tab == MultiOrGroupTab)
            {
                item.IsChecked = true;
                MultiOrGroupEditHeading = item.Heading;
                this.IsGroupSelected = item.IsGroupTab;
                this.CanGroup = item.CanGroup;
                this.CanUngroup = item.CanUngroup;
                this.CanAttach = item.CanAttach;
                this.CanDetach = item.CanDetach;
                this.MultipleOrGroupHelpId = item.MultipleOrGroupHelpId;
                this.CanAddBorder = CanEnableBorder();
            }
        }
    }

    /// <summary>
    /// The undo recorder is captured before the clone so that it reflects the pre-rename state.
    /// CloneElementsBeforeMutation returns a tuple whose Item1 restores the document.
    /// </summary>
    public void OnGroupNameChanged()
    {
        var newtask_undo_statement = CraftingDocument.MakeAddPreUndoFunction();
        var result = CraftingDocument.CloneElementsBeforeMutation();
        // When the rename fails, the clone is undone and the method returns early, so no undo step
        // is recorded and the filmstrip is not refreshed.
        if (!CraftingDocument.RenameSingleTopMostGroup(GroupName))
        {
            //restore to state before clone
            result.Item1();
            return;
        }
        // The undo step is recorded only after a successful rename, and only then does
        // Update_PopulateFilmstrip_SaveCCM run.
        newtask_undo_statement();

        Update_PopulateFilmstrip_SaveCCM(false);
    }

   
    public bool HasMixedPathTypes
    {
        get => _hasMixedPathTypes;
        set => SetProperty(ref _hasMixedPathTypes, value);
    }

    public bool HasMixedPenTypes
    {
        get => _hasMixedPenTypes;
        set => SetProperty(ref _hasMixedPenTypes, value);
    }

    /// <summary>
    /// PenType, like GuideColor below, is a plain auto-property: setting it does not go through
    /// SetProperty.
    /// </summary>
    public string PenType { get; set; }

    /// <summary>
    /// Collects candidate elements from the selection in four independent passes. It returns true
    /// only when the selection is non-empty and at least one candidate was found. Because only the
    /// count matters, an element added by more than one pass does no harm. Example: a selection
    /// holding just one path-type element makes isCurve true, which adds that element, so the count
    /// is 1 and the result is true.
    /// </summary>
    private bool CanEnableBorder()
    {
        
        List<ICraftingDocumentElement> filteredObjectsList = new();
        filteredObjectsList.Clear();
        // When any lettering is selected, embedded SVG elements whose usage is neither cutting nor
        // marking become candidates.
        var isText = CraftingDocument?.SelectedObjects?.Any(y=>CraftingElementType.lettering == y.ElementType()) == true;
        if(isText)
        {
            filteredObjectsList.AddRange(CraftingDocument?.SelectedObjects?.Where(x => x is EmbeddedSvgElement 
            && (x as EmbeddedSvgElement).ContainedUsage != CraftingUsage.cutting 
            && !((x as EmbeddedSvgElement).ContainedUsage == CraftingUsage.marking)));
        }
        // When any image is selected, image elements whose usage is neither cutting nor marking
        // become candidates.
        var isImage = CraftingDocument?.SelectedObjects?.Any(y =>CraftingElementType.image == y.ElementType()) == true;
        if (isImage)
        {
            filteredObjectsList.AddRange(CraftingDocument?.SelectedObjects?.Where(x => x is ICraftingDocumentImageElement img 
            && img.ContainedUsage != CraftingUsage.cutting 
            && !(img.ContainedUsage == CraftingUsage.marking )));
        }
        // Every path-type element in the selection is a candidate, whatever its PathType or usage.
        var isCurve = CraftingDocument?.SelectedObjects?.Any(y =>CraftingElementType.path == y.ElementType()) == true;
        if (isCurve)
        {
            filteredObjectsList.AddRange(CraftingDocument?.SelectedObjects?.Where(x => CraftingElementType.path == x.ElementType()));

        }
        // When lettering or a group is selected, path elements whose PathType is neither Curve nor
        // Text become candidates.
        var ismultiOrGroup = CraftingDocument?.SelectedObjects?.Any(y =>CraftingElementType.lettering == y.ElementType() || CraftingElementType.group == y.ElementType()) == true;
        if (ismultiOrGroup)
        {
            filteredObjectsList.AddRange(CraftingDocument?.SelectedObjects?.Where(x => x is ICraftingDocumentPathElement path 
            && path.PathType != CraftingPathType.Curve 
            && !(path.PathType == CraftingPathType.Text)));
        }
        // With an empty selection the result is false without consulting the list.
        if (CraftingDocument.SelectedObjects.Count() > 0)
        {
            return filteredObjectsList?.Count() > 0;
        }
        else
        {
            return false;
        }
    }
    #region STROKE PROPERTY BINDINGS
    /// <summary>
    /// Stroke bindings come in pairs: a HasMixed flag and the value it qualifies, each written
    /// through SetProperty.
    /// </summary>
    private bool _hasMixedStrokeColors;
    public bool HasMixedStrokeColors
    {
        get => _hasMixedStrokeColors;
        set => SetProperty(ref _hasMixedStrokeColors, value);
    }

    private bool _hasStrokeColor;
    public bool HasStrokeColor
    {
        get => _hasStrokeColor;
        set => SetProperty(ref _hasStrokeColor, value);
    }

    public Color StrokeColor
    {
        get => _strokeColor;
        set => SetProperty(ref _strokeColor, value);
    }

    private bool _hasMixedStrokeWidths;
    public bool HasMixedStrokeWidths
    {
        get => _hasMixedStrokeWidths;
        set => SetProperty(ref _hasMixedStrokeWidths, value);
    }
    
    public float StrokeWidthInMm
    {
        get => _strokeWidthInMm;
        set => SetProperty(ref _strokeWidthInMm, value);
    }

    private bool _hasMixedStrokeCutLengths;
    public bool HasMixedStrokeCutLengths
    {
        get => _hasMixedStrokeCutLengths;
        set => SetProperty(ref _hasMixedStrokeCutLengths, value);
    }
    
    public float StrokeCutLengthInMm
    {
        get => _strokeCutLengthInMm;
        set => SetProperty(ref _strokeCutLengthInMm, value);
    }

    private bool _hasMixedStrokeGapLengths;
    public bool HasMixedStrokeGapLengths
    {
        get => _hasMixedStrokeGapLengths;
        set => SetProperty(ref _hasMixedStrokeGapLengths, value);
    }
    
    public float StrokeGapLengthInMm
    {
        get => _strokeGapLengthInMm;
        set => SetProperty(ref _strokeGapLengthInMm, value);
    }

    private bool _hasMixedFillColors;
    public bool HasMixedFillColors
    {
        get => _hasMixedFillColors;
        set => SetProperty(ref _hasMixedFillColors, value);
    }

    /// <summary>
    /// HasStrokeSize and HasFillColor sit beside the mixed-value flags as separate switches, so a
    /// value property can be set while its Has flag is false.
    /// </summary>
    private bool _hasStrokeSize;
    public bool HasStrokeSize
    {
        get => _hasStrokeSize;
        set => SetProperty(ref _hasStrokeSize, value);
    }

    private bool _hasFillColor;
    public bool HasFillColor
    {
        get => _hasFillColor;
        set => SetProperty(ref _hasFillColor, value);
    }

    public Color FillColor
    {
        get => _fillColor;
        set => SetProperty(ref _fillColor, value);
    }
    #endregion

    #region GUIDE PROPERTY BINDINGS
    
    private bool _hasMixedGuideColors;
    public bool HasMixedGuideColors
    {
        get => _hasMixedGuideColors;
        set => SetProperty(ref _hasMixedGuideColors, value);
    }

    /// <summary>
    /// GuideColor is assigned without SetProperty, unlike PathGuideOpacity below it.
    /// </summary>
    public CraftingDocumentNS.CraftingGuideColor GuideColor { get; set; }
    
    public float PathGuideOpacity
    {
        get => _pathGuideOpacity;
        set => SetProperty(ref _pathGuideOpacity, value);
    }
    #endregion

    #region MATERIAL PROPERTY BINDINGS
    
    private bool _hasMixedMaterialColors;
    public bool HasMixedMaterialColors
    {
        get => _hasMixedMaterialColors;
        set => SetProperty(ref _hasMixedMaterialColors, value);
    }

    public Color MaterialColor
    {
        get => _materialColor;
        set => SetProperty(ref _materialColor, value);
    }
    #endregion


    #region TRANSFORM PROPERTY BINDINGS
    /// <summary>
    /// Visibility and availability flags for the transform tab's name, weld, hole and border
    /// actions. Each setter goes through SetProperty.
    /// </summary>
    private bool _isNamePathElementVisible;
    public bool IsNamePathElementVisible
    {
        get => _isNamePathElementVisible;
        set => SetProperty(ref _isNamePathElementVisible, value);
    }

    private bool _isWeldPathElementVisible;
    public bool IsWeldPathElementVisible
    {
        get => _isWeldPathElementVisible;
        set => SetProperty(ref _isWeldPathElementVisible, value);
    }

    private bool _isMakeHolesAvailable;
    public bool IsMakeHolesAvailable
    {
        get => _isMakeHolesAvailable;
        set => SetProperty(ref _isMakeHolesAvailable, value);
    }

    private bool _isBreakOutHolesAvailable;
    public bool IsBreakOutHolesAvailable
    {
        get => _isBreakOutHolesAvailable;
        set => SetProperty(ref _isBreakOutHolesAvailable, value);
    }
    private bool _isAddBorderPathElementVisible;
    public bool IsAddBorderPathElementVisible
    {
        get => _isAddBorderPathElementVisible;
        set => SetProperty(ref _isAddBorderPathElementVisible, value);
    }

    /// <summary>
    /// The border action has two flags: IsAddBorderPathElementVisible controls whether it is shown,
    /// and this one controls whether it is enabled.
    /// </summary>
    public bool IsAddBorderPathElementEnabled
    {
        get => _isAddBorderPathElementEnabled;
        set => SetProperty(ref _isAddBorderPathElementEnabled, value);
    }
    /// <summary>
    /// These properties are expression-bodied, so every read creates a new Command wrapping the
    /// handler rather than returning a cached instance.
    /// </summary>
    public ICommand WeldCommand => new Command(OnWeldSelectedPaths);
    public ICommand MakeHolesCommand => new Command(OnCombineSelected);
    public ICommand BreakOutHolesCommand => new Command(OnUncombineSelected);
    #endregion

    private CraftingDocumentNS.PathProperties SelectedLetteringPathProperties { get; set; }
    private CraftingDocumentRGB SelectedLetteringMaterialColor { get; set; }
}
