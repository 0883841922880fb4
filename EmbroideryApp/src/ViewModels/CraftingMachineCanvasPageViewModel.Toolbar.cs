/*
 * Routes a press on a crafting canvas toolbar button to one of three behaviours, chosen by the
 * button's ItemClassID. Menu buttons mark themselves active and fill SubMenuItemSource with
 * entries whose enabled state comes from the Can… checks. Action buttons run their operation and
 * then call ResetSelection. When IsHelpModeActivated is set, action buttons show their help topic
 * instead of acting. After the switch, SelectedToolbarItem toggles between the pressed item and
 * default, and on Mac Catalyst an "EnableTopMenu" message is sent both before and after the
 * switch. The method reads and writes state shared with the rest of the partial class, including
 * IsMultipleSelection, IsManuallyToggledMultipleSelection, SubMenuItemSource and
 * SelectedToolbarItem.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.ViewModels.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Layouts;
using quasaBex.App.Shared.Services;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.DocumentExtension;
using quasaBex.Crafting.DocumentExtension.UndoRedo;
using Newtonsoft.Json;
using Plugin.Maui.AppRating;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using static Microsoft.Maui.ApplicationModel.Permissions;

using EmbroideryApp.Messaging.Message;
using EmbroideryApp.Messaging.Messenger;
using EmbroideryApp.Models;
using EmbroideryApp.Models.Backup;
using EmbroideryApp.Models.Crafting;
using EmbroideryApp.Services;
using EmbroideryApp.Services.CraftingPlugin;
using EmbroideryApp.Services.ExclusiveMessage;
using EmbroideryApp.Services.LifeCycle;
using EmbroideryApp.Services.MopUp;
using EmbroideryApp.Services.Permission;
using EmbroideryApp.Services.PopUp;
using EmbroideryApp.Services.PopUp.Interfaces;
using EmbroideryApp.Services.RatingPrompt;
using EmbroideryApp.Services.TutorialMessaging;
using EmbroideryApp.Views;

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        #region toolbar

        /// <summary>
        /// Handles one toolbar press; item may be null, and the method then falls through to the
        /// default branch. Its effects are changes to view-model properties that the page binds to,
        /// plus calls into the selection, clipboard and help handlers of this class.
        /// </summary>
        private void OnToolbarSelectedItemCommand(ToolbarItems item)
        {
            // On Mac Catalyst this sends the (showing, mainMenuIndex) tuple as (true, 1) before
            // any button is handled. The same message is sent again at the end, unless the Paste
            // early return below skips it.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                MessagingCenter.Send<object, (bool showing, int mainMenuIndex)>(
                    this, "EnableTopMenu", (
                            true,
                            1
                            )
                    );
            }

            // Sets a toggle button's pressed look to a given flag. The mode buttons use it so that
            // IsActive mirrors the mode value they just computed, rather than being forced to true
            // as the submenu buttons do.
            Action<ToolbarItems, bool> pushItem = (ToolbarItems x, bool isPushedOn) => { x.IsActive = isPushedOn; };

            // Returns true unconditionally, so the Select None entry in the Select submenu is
            // always enabled.
            bool CanSelectNone()
            {
                return true;
            }

            // Returns true unconditionally, so the Select All entry is always enabled as well.
            bool CanSelectAll()
            {
                return true;
            }
            
            // The null-conditional means a null item yields a null class ID, which matches no case
            // and lands in default. For example, a null press with SelectedToolbarItem already
            // null clears the submenu and leaves SelectedToolbarItem null.
            switch (item?.ItemClassID)
            {
                // Opens the Select submenu with three entries. Select All and Select None take
                // their enabled state from the local checks above. Box Select has no IsEnabled
                // call, so its state is whatever DefaultItem produces.
                case MenuBtn_Select:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                                LanguageKeys.common_label_select_all,
                                FontIcons.Select_all,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_all_button,
                                ESubMenuItemID.selectAll
                            ).IsEnabled(CanSelectAll()),
                            DefaultItem(
                                LanguageKeys.common_label_select_none,
                                FontIcons.Select_none,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_none_button,
                                ESubMenuItemID.selectNone
                            ).IsEnabled(CanSelectNone()),
                            DefaultItem(
                                LanguageKeys.common_label_select_box_select,
                                FontIcons.Select_box,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_box_select,
                                ESubMenuItemID.boxSelect
                            )
                        };
                        break;
                    }

                // Toggles multiple-selection mode, or shows its help topic when help mode is on.
                // In help mode neither the mode nor the button state changes.
                case MenuBtn_MultipleSelect:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_selction_toggle_button);
                        }
                        else
                        {
                            // The flag is flipped before pushItem runs so the button shows the new
                            // mode. For example, false becomes true and the button is drawn
                            // pressed; pressing again returns both to false.
                            IsMultipleSelection = !IsMultipleSelection;
                            pushItem(item, IsMultipleSelection);
                            // Any current selection is cleared whenever the mode changes, in
                            // either direction.
                            ResetSelection();

                            // This records that the user, not other code, switched the mode. After
                            // this block the manual flag always equals the new IsMultipleSelection
                            // value.
                            if (IsMultipleSelection)
                            {
                                IsManuallyToggledMultipleSelection = true;
                            }
                            else
                            {
                                IsManuallyToggledMultipleSelection = false;
                            }
                        }

                        break;
                    }


                // Enters or leaves box-select mode, or shows its help topic when help mode is on.
                case MenuBtn_BoxSelect:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_box_select);
                        }
                        else
                        {
                            // SetBoxSelectMode returns whether box selection ended up on. That
                            // result, not a simple flip of the old state, drives the button's
                            // pressed look.
                            var selected = SetBoxSelectMode();

                            pushItem(item, selected);
                            ResetSelection();
                        }

                        break;
                    }


                // Selects everything, then calls ResetSelection. Every direct action in this
                // switch follows its operation with ResetSelection, so a change to that step
                // affects them all.
                case MenuBtn_SelectAll:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_all_button);
                        }
                        else
                        {
                            OnSelectAll();
                            ResetSelection();
                        }

                        break;
                    }


                // Deselects everything through OnSelectNone, followed by the same ResetSelection
                // call as the other actions.
                case MenuBtn_SelectNone:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_select_none_button);
                        }
                        else
                        {
                            OnSelectNone();
                            ResetSelection();
                        }

                        break;
                    }


                // Opens the clipboard submenu. Cut, Copy and Duplicate share the CanCopySelection
                // check, while Paste depends on CanPaste. Unlike the Group and Align menus, help
                // mode does not enable these entries.
                case MenuBtn_Clipboard:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                                LanguageKeys.common_label_cut,
                                FontIcons.Cut,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_cut_button,
                                ESubMenuItemID.cut
                            ).IsEnabled(CanCopySelection()),
                            DefaultItem(
                                LanguageKeys.common_label_copy,
                                FontIcons.Copy,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_copy_button,
                                ESubMenuItemID.copy
                            ).IsEnabled(CanCopySelection()),
                            DefaultItem(
                                LanguageKeys.common_label_paste,
                                FontIcons.Paste,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_paste_button,
                                ESubMenuItemID.paste
                            ).IsEnabled(CanPaste()),
                            DefaultItem(
                                LanguageKeys.common_lable_duplicate,
                                FontIcons.Duplicate,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_duplicate_button,
                                ESubMenuItemID.duplicate
                            ).IsEnabled(CanCopySelection())
                        };
                        break;
                    }


                // Cuts the current selection, or shows the cut help topic when help mode is on.
                case MenuBtn_Cut:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_cut_button);
                        }
                        else
                        {

                            OnCutSelected();
                            ResetSelection();
                        }

                        break;
                    }


                // Copies the current selection, or shows the copy help topic when help mode is on.
                case MenuBtn_Copy:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_copy_button);
                        }
                        else
                        {
                            OnCopySelected();
                            ResetSelection();
                        }

                        break;
                    }


                // Pastes from the clipboard, but only when the pressed item reports itself
                // enabled. This check runs before the help-mode check.
                case MenuBtn_Paste:
                    {
                        //For SubMenu's not worked the IsEnabled
                        if (!item.IsEnabled)
                        {
                            // Returning here skips the help topic, the SelectedToolbarItem toggle
                            // and the closing Mac Catalyst message. The opening message at the top
                            // of the method has already been sent by this point.
                            return;
                        }

                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_paste_button);
                        }
                        else
                        {
                            OnPasteSelected();
                            ResetSelection();
                        }

                        break;
                    }


                // Duplicates the selection, or shows the duplicate help topic when help mode is
                // on.
                case MenuBtn_Duplicate:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_duplicate_button);
                        }
                        else
                        {
                            OnDuplicateSelected();
                            ResetSelection();
                        }

                        break;
                    }


                // Deletes the selection, or shows the delete help topic when help mode is on.
                case MenuBtn_Delete:
                    {
                        if (IsHelpModeActivated)
                        {
                            OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_delete_button);
                        }
                        else
                        {
                            OnDeleteSelected();
                            ResetSelection();
                        }

                        break;
                    }


                // Opens the group and shape-combining submenu. Each entry is enabled when its own
                // Can… check passes or when help mode is on. In help mode all seven entries are
                // enabled whatever the selection is. Group and Attach share the CanGroupOrAttach
                // check.
                case MenuBtn_Group:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                                LanguageKeys.common_label_group,
                                FontIcons.Group,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_group_button,
                                ESubMenuItemID.group
                            ).IsEnabled(CanGroupOrAttach() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.common_label_ungroup,
                                FontIcons.Ungroup,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_ungroup_button,  
                                ESubMenuItemID.ungroup
                            ).IsEnabled(CanUngroup() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.crafting_project_multiple_selection_settings_label_attach,
                                FontIcons.Attach,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_attach_button,
                                ESubMenuItemID.attach
                            ).IsEnabled(CanGroupOrAttach() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.crafting_panel_edit_attach_detach,
                                FontIcons.Detach,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_detach_button,
                                ESubMenuItemID.detach
                            ).IsEnabled(CanDetach() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.crafting_machine_toolbar_weld,
                                FontIcons.Weld,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_weld_button,
                                ESubMenuItemID.weld
                            ).IsEnabled(CanWeld() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.crafting_machine_toolbar_make_holes,
                                FontIcons.Make_holes,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_make_holes_button,
                                ESubMenuItemID.make_holes
                            ).IsEnabled(CanMakeHoles() || IsHelpModeActivated),
                            DefaultItem(
                                LanguageKeys.crafting_machine_toolbar_undo_holes,
                                FontIcons.Break_holes,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_break_out_holes_button,
                                ESubMenuItemID.break_out_holes
                            ).IsEnabled(CanBreakOutHoles() || IsHelpModeActivated)
                        };
                        break;
                    }

                
                // Opens the insert submenu with three sources. None of these entries has an
                // IsEnabled call, so their state is left to DefaultItem.
                case MenuBtn_InsertEmbroidery:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                                LanguageKeys.common_toolbar_label_insert_from_device,
                                FontIcons.Load_device,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_device_button,
                                ESubMenuItemID.insertFromDevice
                            ),
                            DefaultItem(
                                LanguageKeys.common_toolbar_label_insert_from_vault,
                                FontIcons.Load_vault,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_vault_button,
                                ESubMenuItemID.insertFromVault
                            ),
                            DefaultItem(
                                LanguageKeys.common_toolbar_label_insert_from_library,
                                FontIcons.Design_catalog_44, 
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_from_library_button,
                                ESubMenuItemID.insertFromLibrary
                            )
                        };
                        break;
                    }

                    // Opens the add-element submenu. Only Add Border is gated, by CanAddBorder or
                    // help mode; the other five entries are left to DefaultItem.
                    case MenuBtn_AddElement:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                                LanguageKeys.common_label_lettering,
                                FontIcons.Add_lettering, 
                                HelpView.ID.helpid_crafting_machine_canvas_add_lettering_button,
                                ESubMenuItemID.addLettering
                            ),
                            DefaultItem(
                                LanguageKeys.common_label_menu_group_item_sample_design,
                                FontIcons.Add_sample_design, 
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_sample_design_button,
                                ESubMenuItemID.insertSampleDesign
                            ),
                            DefaultItem(
                                LanguageKeys.common_label_basic_shape,
                                FontIcons.Add_shape, 
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_basic_shape_button,
                                ESubMenuItemID.insertBasicShape
                            ),
                            DefaultItem(
                                LanguageKeys.common_label_menu_group_item_vertical_line,
                                FontIcons.Add_vertical_line, 
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_vertical_line,
                                ESubMenuItemID.insertVerticalLine
                            ),
                            DefaultItem(
                                LanguageKeys.common_label_menu_group_item_horizontal_line,
                                FontIcons.Add_horizontal_line, 
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_insert_horizontal_line,
                                ESubMenuItemID.insertHorizontalLine
                            ),
                            DefaultItem(
                                LanguageKeys.crafting_panel_edit_attach_add_border,
                                FontIcons.Border_offset,
                                HelpView.ID.helpid_crafting_machine_canvas_toolbar_add_border_button,
                                ESubMenuItemID.add_border
                            ).IsEnabled(CanAddBorder() || IsHelpModeActivated)
                        };
                        break;
                    }

                    // Opens an empty submenu. It assigns an empty array rather than the default
                    // value used in the default branch, so the submenu source is non-null but has
                    // no entries.
                    case MenuBtn_Wizards:
                    {
                        item.IsActive = true;
                        SubMenuItemSource = new SubMenuItem[] {};
                        break;
                    }

                    // Opens the zoom submenu. Zoom to Canvas is not gated. Zoom to Selection
                    // depends only on IsZoomToSelectionAvailable, with no help-mode override.
                    case MenuBtn_Zoom:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                               LanguageKeys.common_label_zoom_to_canvas,
                               FontIcons.Zoom_to_canvas, HelpView.ID.helpid_crafting_machine_canvas_toolbar_zoom_to_canvas_button,
                               ESubMenuItemID.zoomToCanvas
                            ),
                            DefaultItem(
                               LanguageKeys.common_label_zoom_to_selection,
                               FontIcons.Zoom_to_selection, HelpView.ID.helpid_crafting_machine_canvas_toolbar_zoom_to_selection_button,
                               ESubMenuItemID.zoomToSelection
                            ).IsEnabled(IsZoomToSelectionAvailable())
                        };
                        break;
                    }

                // Opens the alignment submenu with eight entries, all gated by CanAlign or help
                // mode. CanAlign is evaluated once per entry, so it runs eight times per press
                // when help mode is off.
                case MenuBtn_Align:
                    {
                        item.IsActive = true;

                        SubMenuItemSource = new[] {
                            DefaultItem(
                               LanguageKeys.common_label_align_left,
                               FontIcons.Align_horizontal_left, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_left,
                               ESubMenuItemID.align_left
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_center,
                               FontIcons.Align_horizontal_center, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_center,
                               ESubMenuItemID.align_center
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_right,
                               FontIcons.Align_horizontal_right, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_right,
                               ESubMenuItemID.align_right
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_horizontally,
                               FontIcons.Align_horizontal_distribute, HelpView.ID.helpid_crafting_machine_canvas_align_horizontal_distribute,
                               ESubMenuItemID.distribute_horizontally
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_top,
                               FontIcons.Align_vertical_top, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_top,
                               ESubMenuItemID.align_top
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_middle,
                               FontIcons.Align_vertical_center, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_middle,
                               ESubMenuItemID.align_middle
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_bottom,
                               FontIcons.Align_vertical_bottom, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_bottom,
                               ESubMenuItemID.align_bottom
                            ).IsEnabled(CanAlign() || IsHelpModeActivated),
                            DefaultItem(
                               LanguageKeys.common_label_align_vertically,
                               FontIcons.Align_vertical_distribute, HelpView.ID.helpid_crafting_machine_canvas_align_vertical_distribute,
                               ESubMenuItemID.distribute_vertically
                            ).IsEnabled(CanAlign() || IsHelpModeActivated)
                        };
                        break;
                    }

                // Any class ID not listed above, including the null from a null item, clears the
                // submenu source.
                default:
                    {
                        SubMenuItemSource = default;
                        break;
                    }
            }
            
            // Pressing the button that is already selected clears the selection instead of
            // re-selecting it. The switch above has still run, so a second press on Group rebuilds
            // the submenu and sets IsActive before SelectedToolbarItem becomes default.
            if (SelectedToolbarItem == item)
            {
                // 同じボタンが押下された場合は一旦隠しておく
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    SelectedToolbarItem = default;
                }
                else
                {
                    SelectedToolbarItem = default;//nullを入れないとPropertyChangedが呼ばれない
                }

            }
            else
            {
                // Any other press, including an action button with no submenu, becomes the
                // selected toolbar item. For example, pressing Align and then Zoom moves the
                // selection straight from Align to Zoom without passing through default.
                SelectedToolbarItem = item;
            }

            // On Mac Catalyst the same (true, 1) message is sent again after the selection state
            // has been updated.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                MessagingCenter.Send<object, (bool showing, int mainMenuIndex)>(
                    this, "EnableTopMenu", (
                            true,
                            1
                            )
                    );
            }
        }

        #endregion
    }
}
