/*
 * Turns taps on the canvas page's top-left bar and main toolbar into actions and sub-menus. Each
 * handler switches on the tapped item's class ID. When help mode is on, most buttons show their
 * help topic instead of acting. Buttons that open a menu fill SubMenuItemSource with SubMenuItem
 * entries whose enabled state comes from the current selection and the view-model's flags. Action
 * buttons run the action and clear the item, so the shared toggle at the end of each handler
 * always leaves SelectedToolbarItem null for them. On Mac Catalyst, the handlers and
 * NavigateToPageAsync send "EnableTopMenu" messages, with false before navigating and true after a
 * toolbar tap.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Extensions;
using Cyvarix.Crafting.Views;
using CraftingDocumentNS;
using MPowerKit.ProgressRing;
using quasaBex.App.Shared.Services;
using ShimSkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase,
    ISubMenuViewModel,
    IHelpViewModel,
    IToolbarViewModel,
    ITopLeftBarViewModel,
    ITopRightBarViewModel,
    IZoomToolBarViewModel,
    INavigationParameterReceiver,
    INavigatedFrom,
    IMultiplyPanelPageViewModel
{
    #region SubMenu

    /// <summary>
    /// Builds the Save sub-menu for the current platform and, as a side effect, stores in
    /// HasElementsFlag whether the document has any elements. Save and Save As are enabled only
    /// when there are elements, or while help mode is on so that tapping them can show help.
    /// </summary>
    ICollection<SubMenuItem> MakeSaveSubMenu()
    {
        var hasElements = CraftingDocument.Elements.Any();

        this.HasElementsFlag = hasElements;

        // Windows gets only Save and Save As, with no Rename entry.
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            return new SubMenuItem[]
            {
                DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
                DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs, ESubMenuItemID.file_save_as).IsEnabled(hasElements || IsHelpModeActivated),
            };
        } else if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            // On Mac Catalyst, Rename is allowed only for a document that exists as a saved file
            // and has no changes since then. The result is kept in the isRenameEnabled field
            // rather than a local, so it outlives this call.
            bool hasBeenUpdated = CheckUpdated();


            isRenameEnabled = (IsSavedFile || HasDocumentBeenSaved) && hasBeenUpdated == false;

            return new SubMenuItem[]
            {
                DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
                DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs,ESubMenuItemID.file_save_as).IsEnabled(hasElements||IsHelpModeActivated),
                DefaultItem(LanguageKeys.common_label_rename, FontIcons.Rename, HelpView.ID.helpid_crafting_document_canvas_submenu_rename,ESubMenuItemID.file_rename).IsEnabled(isRenameEnabled || IsHelpModeActivated),
            };
        }

        // On any other platform the Rename entry is added without an IsEnabled call, so it keeps
        // whatever state DefaultItem gives it.
        return new SubMenuItem[]
        {
            DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
            DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs,ESubMenuItemID.file_save_as).IsEnabled(hasElements||IsHelpModeActivated),
            DefaultItem(LanguageKeys.common_label_rename, FontIcons.Rename, HelpView.ID.helpid_crafting_document_canvas_submenu_rename,ESubMenuItemID.file_rename),
        };
        #endregion SubMenu
    }

    #region Commands
    /// <summary>
    /// Each read of these properties builds a new Command that wraps the matching handler.
    /// </summary>
    public ICommand TopLeftBarSelectedCommand => new Command<ToolbarItems>(OnTopLeftBarSelectedCommand);
    public ICommand ToolbarSelectedItemCommand => new Command<ToolbarItems>(OnToolbarSelectedItemCommand);
    #endregion Commands

    /// <summary>
    /// Handles the top-left bar: settings, multiple-selection toggle, undo/redo, help, delete and
    /// save. After the switch, tapping the same item twice clears the selection, and tapping a
    /// different item selects it.
    /// </summary>
    void OnTopLeftBarSelectedCommand(ToolbarItems item)
    {
        #region Item Selection Toggle Function
        // Only sets the flag on the item that is passed in; nothing else is refreshed here.
        void ToggleIsActiveAndRefreshView(ToolbarItems item, bool isPushedOn)
        {
            item.IsActive = isPushedOn;
        }

        // Clears the captured handler parameter, not the toolbar item. Because the switch runs
        // first, the selection toggle below then compares against null, so SelectedToolbarItem
        // ends up null either way.
        void HideSubMenu()
        {
            item = null;
        }
        #endregion Item Selection Toggle Function

        // A null item falls through to the default case, which clears the sub-menu. Cases other
        // than SaveButton and the non-desktop settings path leave SubMenuItemSource unchanged.
        switch (item?.ItemClassID)
        {
            #region Machine
            case "SettingsButton":
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_settings);
                    break;
                }
                // On desktop platforms settings open directly as a page. Elsewhere the button
                // opens a settings sub-menu and stays selected.
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                {
                    OnSettings();

                    HideSubMenu();
                }
                else
                {
                    SubMenuItemSource = SettingsSubMenu();
                }
                break;
            #endregion Machine

            #region View
            case "SelectionToggle":
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_selction_toggle_button);
                    break;
                }
                // Flips the mode and mirrors the new value onto the button, so a tap on true gives
                // false and the button shows inactive.
                IsMultipleSelection = !IsMultipleSelection;
                ToggleIsActiveAndRefreshView(item, IsMultipleSelection);
                HideSubMenu();
                break;

            #endregion View

            #region File
            case TopLeftBarCID_UndoButton:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_undo_button);
                    break;
                }
                OnUndo();
                HideSubMenu();
                break;
            case TopLeftBarCID_RedoButton:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_redo_button);
                    break;
                }
                OnRedo();
                HideSubMenu();
                break;
            #endregion File

            #region Help
            case "HelpButton":
                // This case has no help-mode check, because this button is how help mode is
                // switched on and off. It passes the negation of the current state.
                ActivateHelpButton(item, !IsHelpModeActivated);
                HideSubMenu();
                break;
            #endregion Help
            case "DeleteButton":
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_delete_button);
                    break;
                }
                OnDeleteSelected();
                HideSubMenu();
                break;
            // SaveButton does not check help mode; in help mode the help itself is handled through
            // the enabled sub-menu entries.
            case "SaveButton":
                item.IsActive = true;
                SubMenuItemSource = MakeSaveSubMenu();
                break;
            default:
                SubMenuItemSource = null;
                break;
        }

        // Toggle rule, for example: tapping Save once selects it and opens its menu, and tapping
        // it again sets the selection to null.
        if (SelectedToolbarItem == item)
        {
            SelectedToolbarItem = null;
        }
        else
        {
            SelectedToolbarItem = item;
        }
        // Mac Catalyst only: re-enables the top menu after any top-left bar tap, including
        // help-mode taps.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (true, 1));
        }
    }


    /// <summary>
    /// Marks the introduction as not visible in preferences before opening the settings page.
    /// Navigation is started but not awaited, so this method returns before it finishes.
    /// </summary>
    internal void OnSettings()
    {
        _preferences.Set("IsIntroductionVisible", false);
        NavigateToPageAsync("SettingsPage");
    }

    internal void OnManageMachines()
    {
        NavigateToPageAsync("ManageMachines");
    }
    internal void OnAbout()
    {
        NavigateToPageAsync("AboutPage");
    }


    /// <summary>
    /// On Mac Catalyst, the top menu is disabled on the main thread and then a 100 ms delay runs
    /// before navigation starts. The toolbar handlers send the matching enable message later.
    /// </summary>
    internal async Task NavigateToPageAsync(string pageName)
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (false, 1));
                await Task.Delay(100);
            });
        }


        await _navigation.NavigateAsync(pageName);
    }
    /// <summary>
    /// ApplyUndo reports whether anything changed; the post-processing runs only when a step was
    /// actually undone.
    /// </summary>
    internal void OnUndo()
    {
        if (CraftingDocument.ApplyUndo())
        {
            PostApplyUndoRedo();
        }
    }

    /// <summary>
    /// Same pattern as OnUndo: PostApplyUndoRedo runs only when ApplyRedo returns true.
    /// </summary>
    internal void OnRedo()
    {
        if (CraftingDocument.ApplyRedo())
        {
            PostApplyUndoRedo();
        }
    }

    /// <summary>
    /// Handles the main canvas toolbar. Group buttons (select, clipboard, group, insert, add,
    /// wizards, zoom, align) mark the item active and open a sub-menu. Direct buttons run an
    /// action, or show help in help mode, and then clear the selection.
    /// </summary>
    void OnToolbarSelectedItemCommand(ToolbarItems item)
    {
        // Mac Catalyst gets the enable message at the start as well. This means the early return
        // for a disabled Paste still re-enables the top menu.
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (true, 1));
        }


        #region Item Selection Toggle Function
        void ToggleIsActiveAndRefreshView(ToolbarItems item, bool isPushedOn)
        {
            item.IsActive = isPushedOn;
        }
        void HideSubMenu() => item = null;
        #endregion Item Selection Toggle Function

        #region ItemSource Update Functions
        bool CanSelectNone() => true;

        bool CanSelectAll() => true;

        // Null-safe. A missing document or selection list counts as no selection, so the items
        // that depend on it are disabled.
        bool HasAnelementSelected() => CraftingDocument?.SelectedObjects?.Any() == true;
        // CanCut also decides Copy and Duplicate below: all three need at least one selected
        // object.
        bool CanCut() => HasAnelementSelected();
        // Whether Paste is possible is decided by _recentFiles rather than by the document.
        bool CanPaste() => _recentFiles.CanPaste();
        bool CanGroup() => IsGroupEnabled;
        bool CanUngroup() => IsUngroupEnabled;
        bool CanDetach() => IsDetachEnabled;
        bool CanWeld() => IsWeldEnabled;
        bool CanMakeHoles() => IsMakeHolesEnabled;
        bool CanUndoMakeHoles() => IsBreakoutHolesEnabled;
        #endregion ItemSource Update Functions

        switch (item?.ItemClassID)
        {
            #region Selection
            // Select All and Select None are always enabled. Box Select has no IsEnabled call and
            // keeps the DefaultItem state.
            case MenuBtn_Select:
                item.IsActive = true;
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_select_all, FontIcons.Select_all, HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_all_button,ESubMenuItemID.selectAll).IsEnabled(CanSelectAll()),
                    DefaultItem(LanguageKeys.common_label_select_none, FontIcons.Select_none, HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_none_button,ESubMenuItemID.selectNone).IsEnabled(CanSelectNone()),
                    DefaultItem(LanguageKeys.common_label_select_box_select , FontIcons.Select_box, HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_box_select,ESubMenuItemID.boxSelect),
                };
                break;
            case MenuBtn_MultipleSelect:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_selction_toggle_button);
                    break;
                }
                // The manual flag follows the new mode: it is true after a tap turns multiple
                // selection on, and false after a tap turns it off.
                IsMultipleSelection = !IsMultipleSelection;
                ToggleIsActiveAndRefreshView(item, IsMultipleSelection);
                HideSubMenu();
                if (IsMultipleSelection == true)
                {
                    IsManuallyToggledMultipleSelection = true;
                }
                else
                {
                    IsManuallyToggledMultipleSelection = false;
                }
                break;
            case MenuBtn_BoxSelect:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_box_select);
                    break;
                }
                // SetBoxSelectMode returns the resulting mode, and the button's active state is
                // set to match it.
                var boxSelectToggle = SetBoxSelectMode();
                ToggleIsActiveAndRefreshView(item, boxSelectToggle);
                HideSubMenu();
                break;
            case MenuBtn_SelectAll:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_all_button);
                    break;
                }
                OnSelectAll();
                HideSubMenu();
                break;
            case MenuBtn_SelectNone:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_none_button);
                    break;
                }
                OnSelectNone();
                HideSubMenu();
                break;
            #endregion Selection

            #region Clipboard
            // Cut, Copy and Duplicate share the selection check. Unlike the Group and Align menus,
            // these items are not force-enabled in help mode.
            case MenuBtn_Clipboard:
                item.IsActive = true;
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_cut, FontIcons.Cut, HelpView.ID.helpid_crafting_machine_canvas_toolbar_cut_button, ESubMenuItemID.cut).IsEnabled(CanCut()),
                    DefaultItem(LanguageKeys.common_label_copy, FontIcons.Copy, HelpView.ID.helpid_crafting_machine_canvas_toolbar_copy_button, ESubMenuItemID.copy).IsEnabled(CanCut()),
                    DefaultItem(LanguageKeys.common_label_paste, FontIcons.Paste, HelpView.ID.helpid_crafting_machine_canvas_toolbar_paste_button, ESubMenuItemID.paste).IsEnabled(CanPaste()),
                    DefaultItem(LanguageKeys.common_lable_duplicate, FontIcons.Duplicate, HelpView.ID.helpid_crafting_machine_canvas_toolbar_duplicate_button, ESubMenuItemID.duplicate).IsEnabled(CanCut())
                };
                break;
            case MenuBtn_Cut:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_cut_button);
                    break;
                }
                OnCutSelected();
                HideSubMenu();
                break;
            case MenuBtn_Copy:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_copy_button);
                    break;
                }
                OnCopySelected();
                HideSubMenu();
                break;
            case MenuBtn_Paste:
                // A disabled Paste returns at once. This skips the help lookup, the selection
                // toggle and the closing Mac message, so the current selection and sub-menu stay
                // as they are.
                if (item.IsEnabled == false)
                {
                    return;
                }
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_paste_button);
                    break;
                }
                OnPasteSelected();
                HideSubMenu();
                break;
            case MenuBtn_Duplicate:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_duplicate_button);
                    break;
                }
                OnDuplicateSelected();
                HideSubMenu();
                break;
            #endregion Clipboard

            #region Delete
            case MenuBtn_Delete:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_delete_button);
                    break;
                }
                OnDeleteSelected();
                HideSubMenu();
                break;
            #endregion Delete

            #region Group
            // Each edit operation is enabled by its own view-model flag, or by help mode. Attach
            // reuses the Group flag, and Break Out Holes uses the breakout flag with its own help
            // ID.
            case MenuBtn_Group:
                item.IsActive = true;
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_group, FontIcons.Group, HelpView.ID.helpid_crafting_machine_canvas_toolbar_group_button,ESubMenuItemID.group).IsEnabled(CanGroup()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_ungroup, FontIcons.Ungroup, HelpView.ID.helpid_crafting_machine_canvas_toolbar_ungroup_button, ESubMenuItemID.ungroup).IsEnabled(CanUngroup()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.crafting_project_multiple_selection_settings_label_attach, FontIcons.Attach, HelpView.ID.helpid_crafting_machine_canvas_toolbar_attach_button,ESubMenuItemID.attach).IsEnabled(CanGroup()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.crafting_panel_edit_attach_detach, FontIcons.Detach, HelpView.ID.helpid_crafting_machine_canvas_toolbar_detach_button, ESubMenuItemID.detach).IsEnabled(CanDetach()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.crafting_machine_toolbar_weld, FontIcons.Weld, HelpView.ID.helpid_crafting_machine_canvas_toolbar_weld_button,ESubMenuItemID.weld).IsEnabled(CanWeld()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.crafting_machine_toolbar_make_holes, FontIcons.Make_holes, HelpView.ID.helpid_crafting_machine_canvas_toolbar_make_holes_button,ESubMenuItemID.make_holes).IsEnabled(CanMakeHoles()||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.crafting_machine_toolbar_undo_holes, FontIcons.Break_holes, HelpView.ID.helpid_crafting_machine_canvas_edit_panel_path_view_break_out_holes, ESubMenuItemID.break_out_holes).IsEnabled(CanUndoMakeHoles()||IsHelpModeActivated),
                };
                break;
            #endregion Group

            #region InsertElement
            // The insert sources have no enabled condition, so they keep the DefaultItem state.
            case MenuBtn_InsertEmbroidery:
                item.IsActive = true;
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_toolbar_label_insert_from_device, FontIcons.Load_device, HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_device_button,ESubMenuItemID.insertFromDevice),
                    DefaultItem(LanguageKeys.common_toolbar_label_insert_from_vault, FontIcons.Load_vault, HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_vault_button, ESubMenuItemID.insertFromVault),
                    DefaultItem(LanguageKeys.common_toolbar_label_insert_from_library, FontIcons.Design_catalog_44, HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_library_button,ESubMenuItemID.insertFromLibrary),
                };
                break;
            #endregion InsertElement

            #region AddElement
            case MenuBtn_AddElement:
                item.IsActive = true;
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_lettering, FontIcons.Add_lettering, HelpView.ID.helpid_crafting_machine_canvas_add_lettering_button,ESubMenuItemID.addLettering),
                    DefaultItem(LanguageKeys.common_label_menu_group_item_sample_design, FontIcons.Add_sample_design, HelpView.ID.helpid_crafting_machine_canvas_toolbar_sample_design_button,ESubMenuItemID.insertSampleDesign),
                    DefaultItem(LanguageKeys.common_label_basic_shape, FontIcons.Add_shape, HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_basic_shape_button, ESubMenuItemID.insertBasicShape),
                    DefaultItem(LanguageKeys.common_label_menu_group_item_vertical_line, FontIcons.Add_vertical_line, HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_vertical_line,ESubMenuItemID.insertVerticalLine),
                    DefaultItem(LanguageKeys.common_label_menu_group_item_horizontal_line, FontIcons.Add_horizontal_line,HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_horizontal_line,ESubMenuItemID.insertHorizontalLine),
                    DefaultItem(LanguageKeys.crafting_panel_edit_attach_add_border, FontIcons.Border_offset,HelpView.ID.helpid_crafting_machine_canvas_toolbar_add_border_button,ESubMenuItemID.add_border).IsEnabled(CanAddBorder||IsHelpModeActivated),
                };
                break;
            #endregion AddElement

            #region Wizards
            case MenuBtn_Wizards:
                item.IsActive = true;
                // An empty array, not null: the sub-menu is opened but holds no entries, unlike
                // the default case, which clears it.
                SubMenuItemSource = new SubMenuItem[]
                {
                };
                break;
            #endregion Wizards

            #region Zoom
            case MenuBtn_Zoom:
                item.IsActive = true;
                // Zoom to Canvas has no condition. Zoom to Selection needs at least one selected
                // object and, unlike the align items, is not enabled by help mode.
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_zoom_to_canvas, FontIcons.Zoom_to_canvas, HelpView.ID.helpid_crafting_machine_canvas_toolbar_zoom_to_canvas_button, ESubMenuItemID.zoomToCanvas),
                    DefaultItem(LanguageKeys.common_label_zoom_to_selection, FontIcons.Zoom_to_selection, HelpView.ID.helpid_crafting_machine_canvas_toolbar_zoom_to_selection_button,ESubMenuItemID.zoomToSelection).IsEnabled(HasAnelementSelected()),
                };
                break;
            #endregion Zoom

            #region TransformMenu
            case MenuBtn_Align:
                item.IsActive = true;
                // All eight align and distribute entries share the single CanAlign flag, plus help
                // mode. Horizontal entries come first, then vertical.
                SubMenuItemSource = new SubMenuItem[]
                {
                    DefaultItem(LanguageKeys.common_label_align_left, FontIcons.Align_horizontal_left,HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_left,ESubMenuItemID.align_left).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_center, FontIcons.Align_horizontal_center, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_center,ESubMenuItemID.align_center).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_right, FontIcons.Align_horizontal_right, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_right,ESubMenuItemID.align_right).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_horizontally, FontIcons.Align_horizontal_distribute, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_distribute,ESubMenuItemID.distribute_horizontally).IsEnabled(CanAlign||IsHelpModeActivated),

                    DefaultItem(LanguageKeys.common_label_align_top, FontIcons.Align_vertical_top, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_top,ESubMenuItemID.align_top).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_middle, FontIcons.Align_vertical_center, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_middle, ESubMenuItemID.align_middle).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_bottom, FontIcons.Align_vertical_bottom, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_bottom, ESubMenuItemID.align_bottom).IsEnabled(CanAlign||IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_align_vertically, FontIcons.Align_vertical_distribute, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_distribute,ESubMenuItemID.distribute_vertically).IsEnabled(CanAlign||IsHelpModeActivated),
                };
                break;
            #endregion TransformMenu
            // Unknown or null items clear the sub-menu.
            default:
                SubMenuItemSource = null;
                break;
        }

        // Same toggle as the top-left bar. A menu button tapped twice in a row is selected and
        // then cleared. An action button has already set item to null, so the selection ends up
        // null.
        if (SelectedToolbarItem == item)
        {
            SelectedToolbarItem = null;
        }
        else
        {
            SelectedToolbarItem = item;
        }
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (true, 1));
        }
    }
}
