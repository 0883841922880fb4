/*
 * Handles taps on the crafting canvas page's top-left bar. Each tapped item is dispatched by its
 * class ID to one of these: a help topic, undo or redo, deletion, a selection-mode toggle,
 * settings navigation, or a freshly built submenu. A submenu's items are enabled according to
 * whether the document has elements and whether help mode is on; on Mac Catalyst, saved and
 * updated state also count. After dispatch, the item becomes SelectedToolbarItem, or clears it
 * when it was already selected. On Mac Catalyst an "EnableTopMenu" message turns the top menu on
 * after each tap and off before navigating.
 */
#nullable enable
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using EmbroideryApp.Constants.Keys;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.Extensions;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Crafting;
using quasaBex.App.Shared.Crafting.Api.V2;
using quasaBex.App.Shared.Exceptions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.Crafting.Backend.Services.Dto;
using quasaBex.Crafting.Document.Commands;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        /// <summary>
        /// Returns null for Android phones and tablets and for iOS tablets, so they get no items;
        /// iOS phones and the other platforms get inactive Grouping, Insert and Add entries, each
        /// with a submenu.
        /// </summary>
        private ICollection<ToolbarItems>? FinalToolbarItemSource()
        {
            if ((DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)) && 
                (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet) || DeviceInfo.Platform.Equals(DevicePlatform.Android)))
            {
                return null;
            }

            return [
            new ToolbarItems { ItemIcon = FontIcons.Group, ItemClassID = MenuBtn_Group, IsActive = false, HasSubMenu = true, TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_grouping, "Grouping", null) },
            new ToolbarItems { ItemIcon = FontIcons.Insert_CCMS, ItemClassID = MenuBtn_InsertEmbroidery, IsActive = false, HasSubMenu = true, TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_insert, "Insert", null) },
            new ToolbarItems { ItemIcon = FontIcons.Add_element_CCMS, ItemClassID = MenuBtn_AddElement, IsActive = false, HasSubMenu = true, TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_add, "Add", null) },
            ];
        }

        /// <summary>
        /// Both settings entries are always enabled.
        /// </summary>
        private ICollection<SubMenuItem> SettingsSubMenu() =>
        [
            DefaultItem(LanguageKeys.settings_title, FontIcons.Settings, HelpView.ID.helpid_crafting_machine_canvas_toolbar_settings, ESubMenuItemID.settings).IsEnabled(true),
            DefaultItem(LanguageKeys.crafting_output_panel_manage_machines, FontIcons.Manage_machines, HelpView.ID.helpid_crafting_machine_header_manage_machines, ESubMenuItemID.manage_machines).IsEnabled(true),
        ];

        private ICollection<SubMenuItem> MakeSaveSubMenu()
        {
            // Besides feeding the enablement below, this stores the result in HasElementsFlag as a
            // side effect.
            var hasElements = HasElementsFlag = CraftingDocument.Elements.Any(); 

            // WinUI offers no Rename; Save and Save As are enabled when the document has elements
            // or help mode is on.
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                return
                [
                    DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
                    DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs, ESubMenuItemID.file_save_as).IsEnabled(hasElements || IsHelpModeActivated),
                ];
            }
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                var isUpdated = CheckUpdated();
                // isRenameEnabled is a field, so the value survives this call; e.g. a saved
                // document for which CheckUpdated returns true gets a disabled Rename.
                isRenameEnabled = (IsSavedFile || HasDocumentBeenSaved) && isUpdated == false;
                return
                [
                    DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
                    DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs, ESubMenuItemID.file_save_as).IsEnabled(hasElements || IsHelpModeActivated),
                    DefaultItem(LanguageKeys.common_label_rename, FontIcons.Rename, HelpView.ID.helpid_crafting_document_canvas_submenu_rename, ESubMenuItemID.file_rename).IsEnabled(isRenameEnabled || IsHelpModeActivated),
                ];
            }

            // Here Rename gets no IsEnabled call, so it keeps whatever state DefaultItem gives it.
            return 
            [
                DefaultItem(LanguageKeys.save, FontIcons.Save, HelpView.ID.helpid_crafting_document_canvas_submenu_save, ESubMenuItemID.file_save).IsEnabled(hasElements || IsHelpModeActivated),
                DefaultItem(LanguageKeys.save_design_save_as_label, FontIcons.Save_as, HelpView.ID.helpid_crafting_document_canvas_submenu_saveAs, ESubMenuItemID.file_save_as).IsEnabled(hasElements || IsHelpModeActivated),
                DefaultItem(LanguageKeys.common_label_rename, FontIcons.Rename, HelpView.ID.helpid_crafting_document_canvas_submenu_rename, ESubMenuItemID.file_rename),
            ];
        }

        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public ICommand TopLeftBarSelectedCommand => new Command<ToolbarItems>(OnTopLeftBarSelectedCommand);

        public ICommand ToolbarSelectedItemCommand => new Command<ToolbarItems>(OnToolbarSelectedItemCommand);

        private void OnTopLeftBarSelectedCommand(ToolbarItems item)
        {
            // SetActive writes the pushed state onto the button itself.
            Action<ToolbarItems, bool> SetActive = (ToolbarItems x, bool isPushedOn) => x.IsActive = isPushedOn;
            // HideSubMenu only nulls the local item; the selection step below then sets
            // SelectedToolbarItem to null whatever it held before.
            void HideSubMenu() => item = null!;

            // A null item or an unknown ID falls to the default branch, which clears the submenu.
            switch (item?.ItemClassID)
            {
                case "SettingsButton":
                    // In help mode most buttons show their help topic instead of acting, and item
                    // stays set, so the button still becomes selected.
                    if (IsHelpModeActivated) { OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_settings); break; }
                    // Desktop platforms go straight to settings; the others get a submenu offering
                    // settings and machine management.
                    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                    {
                        OnSettings();
                        HideSubMenu();
                        break;
                    }
                    SubMenuItemSource = SettingsSubMenu();
                    break;

                case "SelectionToggle":
                    if (IsHelpModeActivated) { OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_selction_toggle_button); break; }
                    // The flag is flipped first, so the button's active state mirrors the new
                    // selection mode.
                    IsMultipleSelection = !IsMultipleSelection;
                    SetActive(item, IsMultipleSelection);
                    HideSubMenu();
                    break;

                case TopLeftBarCID_UndoButton:
                    if (IsHelpModeActivated) { OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_undo_button); break; }
                    OnUndo();
                    HideSubMenu();
                    break;

                case TopLeftBarCID_RedoButton:
                    if (IsHelpModeActivated) { OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_redo_button); break; }
                    OnRedo();
                    HideSubMenu();
                    break;

                case "HelpButton":
                    // Help is not blocked by help mode, because this branch is what turns help
                    // mode on and off.
                    ActivateHelpButton(item, !IsHelpModeActivated);
                    HideSubMenu();
                    break;

                case "DeleteButton":
                    if (IsHelpModeActivated) { OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_toolbar_delete_button); break; }
                    OnDeleteSelected();
                    HideSubMenu();
                    break;

                case "SaveButton":
                    // Save is not gated by help mode; its submenu items stay enabled in help mode
                    // so their topics can be reached.
                    item.IsActive = true;
                    SubMenuItemSource = MakeSaveSubMenu();
                    break;
                default:
                    SubMenuItemSource = null;
                    break;
            }

            // Tapping the already selected item a second time deselects it.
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
                // The tuple (true, 1) re-enables the top menu once the tap has been handled.
                MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (true, 1));
            }
        }

        internal void OnSettings()
        {
            // Deactivate the introduction for future starts
            _preferences.Set("IsIntroductionVisible", false);
            // The returned task is not awaited, so OnSettings returns before navigation finishes;
            // the same holds for the two methods below.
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

        internal async Task NavigateToPageAsync(string pageName)
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                // The top menu is disabled on the main thread, and a 100 ms delay passes there
                // before navigation starts.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    MessagingCenter.Send<object, (bool, int)>(this, "EnableTopMenu", (false, 1));
                    await Task.Delay(100);
                });
            }
            await _navigation.NavigateAsync(pageName);
        }

        internal void OnUndo()
        {
            // PostApplyUndoRedo runs only when ApplyUndo reports success; a false result leaves
            // the view state untouched.
            if (CraftingDocument.ApplyUndo())
            {
                PostApplyUndoRedo();
            }
        }

        internal void OnRedo()
        {
            // As with undo, a failed redo skips the post-processing.
            if (CraftingDocument.ApplyRedo())
            {
                PostApplyUndoRedo();
            }
        }
    }
}
