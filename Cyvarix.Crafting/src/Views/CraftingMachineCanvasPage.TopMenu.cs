using System;
using Microsoft.Maui.Controls;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
#if WINDOWS
using Windows.System.Diagnostics;
#endif
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics;
using System.IO;
using System;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Controls;
using System.Windows.Input;
using SkiaSharp;

namespace Cyvarix.Crafting.Views
{
	public partial class CraftingMachineCanvasPage
	{
		/// <summary>
		/// Builds the desktop menu bar. Every entry is wired to TopmenuFlyoutItemClicked, so each
		/// one's ClassId is how the handler tells entries apart; ClassIds must stay unique and
		/// match what the handler expects. Bindings with no explicit source resolve against the
		/// binding context the items inherit once the bar is attached to the page.
		/// </summary>
		private void ConfigureTopMenu()
		{
			// Read once and used for platform-specific shortcuts (Delete, Zoom In, Zoom Out),
			// where the key names differ between WinUI and the other desktop targets.
			var systemPlatform = DeviceInfo.Platform; 
			// Arrow-key handling is set up before any menu entry is created.
			InitializeKeyboardArrowEvents();
			//menuFile
			menuFile = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_file, @"File") + @"​"};
			// Home uses the standard modifier with "H". Other shortcuts use GetModifier() too, so
			// the modifier key is platform dependent in one place.
			menuItemHome = new MenuFlyoutItem { ClassId = @"menuItemHome", Text = _i18n.GetString2(LanguageKeys.common_label_home, @"Home") };
			menuItemHome.KeyboardAccelerators.Add(new KeyboardAccelerator
        {
            Modifiers = GetModifier(),
            Key = "H"
        });
			menuItemHome.Clicked += TopmenuFlyoutItemClicked;
			// The Insert submenu has no ClassId and no handler of its own. Only its three children
			// raise clicks.
			menuItemInsert = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_insert, @"Insert") };
			menuItemFromDevice = new MenuFlyoutItem { ClassId = @"menuItemFromDevice", Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_device, @"From Device") };
			menuItemFromDevice.Clicked += TopmenuFlyoutItemClicked;
			menuItemFromVault = new MenuFlyoutItem { ClassId = @"menuItemFromVault", Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_vault, @"From Vault") };
			menuItemFromVault.Clicked += TopmenuFlyoutItemClicked;
			menuItemFromLibrary = new MenuFlyoutItem { ClassId = @"menuItemFromLibrary", Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_library, @"From Library") };
			menuItemFromLibrary.Clicked += TopmenuFlyoutItemClicked;
			menuItemInsert.Add(menuItemFromDevice);
			menuItemInsert.Add(menuItemFromVault);
			menuItemInsert.Add(menuItemFromLibrary);
			menuItemSave = new MenuFlyoutItem { ClassId = @"menuItemSave", Text = _i18n.GetString2(LanguageKeys.save, @"Save") };
			menuItemSave.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"S"
			});
			// Save and Save As are enabled only while the canvas has elements, so an empty design
			// cannot be saved from the menu.
			menuItemSave.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanvasHasElements"));
			menuItemSave.Clicked += TopmenuFlyoutItemClicked;
			menuItemSaveAs = new MenuFlyoutItem { ClassId = @"menuItemSaveAs", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_save_as, @"Save As..") };
			menuItemSaveAs.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = KeyboardAcceleratorModifiers.Cmd | KeyboardAcceleratorModifiers.Shift,
				Key = @"s"
			});
			menuItemSaveAs.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanvasHasElements"));
			menuItemSaveAs.Clicked += TopmenuFlyoutItemClicked;
			menuItemExit = new MenuFlyoutItem { ClassId = @"menuItemExit", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_exit, @"Exit") };
			menuItemExit.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"Q"
			});
			menuItemExit.Clicked += TopmenuFlyoutItemClicked;
			menuFile.Add(menuItemHome);
			menuFile.Add(new MenuFlyoutSeparator());
			menuFile.Add(menuItemInsert);
			menuFile.Add(new MenuFlyoutSeparator());
			menuFile.Add(menuItemSave);
			menuFile.Add(menuItemSaveAs);
			menuFile.Add(new MenuFlyoutSeparator());
			menuFile.Add(menuItemExit);
			//menuEdit
			menuEdit = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_edit, @"Edit") + @"​"};
			menuItemUndo = new MenuFlyoutItem { ClassId = @"menuItemUndo", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_undo, @"Undo") };
			menuItemUndo.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"Z"
			});
			// The path goes through CraftingDocument and UndoRedoManager. If either is null, the
			// binding yields no value and the entry keeps its default enabled state.
			menuItemUndo.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CraftingDocument.UndoRedoManager.UndoAvailable"));
			menuItemUndo.Clicked += TopmenuFlyoutItemClicked;
			menuItemRedo = new MenuFlyoutItem { ClassId = @"menuItemRedo", Text = _i18n.GetString2(LanguageKeys.common_tooltip_redo, @"Redo") };
			menuItemRedo.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = KeyboardAcceleratorModifiers.Shift | GetModifier(),
				Key = @"Z"
			});
			menuItemRedo.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CraftingDocument.UndoRedoManager.RedoAvailable"));
			menuItemRedo.Clicked += TopmenuFlyoutItemClicked;
			menuItemCut = new MenuFlyoutItem { ClassId = @"menuItemCut", Text = _i18n.GetString2(LanguageKeys.common_label_cut, @"Cut") };
			menuItemCut.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"X"
			});
			menuItemCut.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemCut.Clicked += TopmenuFlyoutItemClicked;
			menuItemCopy = new MenuFlyoutItem { ClassId = @"menuItemCopy", Text = _i18n.GetString2(LanguageKeys.common_label_copy, @"Copy") };
			menuItemCopy.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"C"
			});
			menuItemCopy.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemCopy.Clicked += TopmenuFlyoutItemClicked;
			menuItemPaste = new MenuFlyoutItem { ClassId = @"menuItemPaste", Text = _i18n.GetString2(LanguageKeys.common_label_paste, @"Paste") };
			menuItemPaste.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"V"
			});
			// Paste depends on CanPasteDesign, not HasSelection: pasting needs something to paste,
			// not a current selection.
			menuItemPaste.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanPasteDesign"));
			menuItemPaste.Clicked += TopmenuFlyoutItemClicked;
			menuItemDuplicate = new MenuFlyoutItem { ClassId = @"menuItemDuplicate", Text = _i18n.GetString2(LanguageKeys.common_lable_duplicate, @"Duplicate") };
			menuItemDuplicate.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"D"
			});
			menuItemDuplicate.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemDuplicate.Clicked += TopmenuFlyoutItemClicked;
			menuItemDelete = new MenuFlyoutItem { ClassId = @"menuItemDelete", Text = _i18n.GetString2(LanguageKeys.common_label_delete, @"Delete") };
			// The enabled binding below applies to both shortcuts, so neither deletes when
			// HasSelection is false.
			menuItemDelete.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = (systemPlatform == DevicePlatform.WinUI) ? @"Delete" : "\u0008"
			});
			// A second, unmodified Delete shortcut, so the plain key also deletes. Any of the
			// accelerators in this collection triggers the same Clicked handler.
			menuItemDelete.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Key = "Delete"
			});
			menuItemDelete.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemDelete.Clicked += TopmenuFlyoutItemClicked;
			menuItemMultipleSelect = new MenuFlyoutItem { ClassId = @"menuItemMultipleSelect", Text = _i18n.GetString2(LanguageKeys.common_tooltip_multiple_select, @"Multiple Select") };
			menuItemMultipleSelect.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetMultipleModifiers(),
				Key = @"M"
			});
			menuItemMultipleSelect.Clicked += TopmenuFlyoutItemClicked;
			menuItemSelectAll = new MenuFlyoutItem { ClassId = @"menuItemSelectAll", Text = _i18n.GetString2(LanguageKeys.common_label_select_all, @"Select All") };
			menuItemSelectAll.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"A"
			});
			menuItemSelectAll.Clicked += TopmenuFlyoutItemClicked;
			menuItemSelectNone = new MenuFlyoutItem { ClassId = @"menuItemSelectNone", Text = _i18n.GetString2(LanguageKeys.common_label_select_none, @"Select None") };
			menuItemSelectNone.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier() | KeyboardAcceleratorModifiers.Shift,
				Key = @"A"
			});
			menuItemSelectNone.Clicked += TopmenuFlyoutItemClicked;
			menuItemBoxSelect = new MenuFlyoutItem { ClassId = @"menuItemBoxSelect", Text = _i18n.GetString2(LanguageKeys.common_label_select_box_select, @"Box Select") };
			menuItemBoxSelect.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"B"
			});
			menuItemBoxSelect.Clicked += TopmenuFlyoutItemClicked;
			menuItemSettings = new MenuFlyoutItem { ClassId = @"menuItemSettings", Text = _i18n.GetString2(LanguageKeys.settings_title, @"Settings") };
			menuItemSettings.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = KeyboardAcceleratorModifiers.Shift | GetModifier(),
				Key = @"C"
			});
			menuItemSettings.Clicked += TopmenuFlyoutItemClicked;
			menuEdit.Add(menuItemUndo);
			menuEdit.Add(menuItemRedo);
			menuEdit.Add(new MenuFlyoutSeparator());
			menuEdit.Add(menuItemCut);
			menuEdit.Add(menuItemCopy);
			menuEdit.Add(menuItemPaste);
			menuEdit.Add(menuItemDuplicate);
			menuEdit.Add(menuItemDelete);
			menuEdit.Add(menuItemMoveUp);
			menuEdit.Add(menuItemMoveDown);
			menuEdit.Add(menuItemMoveLeft);
			menuEdit.Add(menuItemMoveRight);
			// These four items are not created in this method and must already exist before this
			// point, or the Add calls above receive null. When the right toolbar is visible they
			// start disabled; nothing in this method re-enables them.
			if(ViewModel.RightToolbarItemVisible) {
				menuItemMoveUp.IsEnabled = false;
				menuItemMoveDown.IsEnabled = false;
				menuItemMoveLeft.IsEnabled = false;
				menuItemMoveRight.IsEnabled = false;
			}
			menuEdit.Add(new MenuFlyoutSeparator());
			menuEdit.Add(menuItemSelectAll);
			menuEdit.Add(menuItemSelectNone);
			// Settings is created and wired here but is not added to the Edit menu. It has a
			// shortcut and a handler and no place in this menu.
			menuEdit.Add(menuItemBoxSelect);
			menuEdit.Add(new MenuFlyoutSeparator());
			//menuObject
			menuObject = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_object, @"Object") };
			// The Add submenu holds its children's handlers. The submenu itself raises no click.
			menuSubItemAdd = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_add, @"Add") };
			menuItemLettering = new MenuFlyoutItem { ClassId = @"menuItemLettering", Text = _i18n.GetString2(LanguageKeys.common_label_lettering, @"Lettering") };
			menuItemLettering.Clicked += TopmenuFlyoutItemClicked;
			menuItemSampleDesign = new MenuFlyoutItem { ClassId = @"menuItemSampleDesign", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_sample_design, @"Sample Design") };
			menuItemSampleDesign.Clicked += TopmenuFlyoutItemClicked;
			menuItemBasicShape = new MenuFlyoutItem { ClassId = @"menuItemBasicShape", Text = _i18n.GetString2(LanguageKeys.common_label_basic_shape, @"Basic Shape") };
			menuItemBasicShape.Clicked += TopmenuFlyoutItemClicked;
			menuItemVerticalLine = new MenuFlyoutItem { ClassId = @"menuItemVerticalLine", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_line, @"Vertical Line") };
			menuItemVerticalLine.Clicked += TopmenuFlyoutItemClicked;
			menuItemHorizontalLine = new MenuFlyoutItem { ClassId = @"menuItemHorizontalLine", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_line, @"Horizontal Line") };
			menuItemHorizontalLine.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemAdd.Add(menuItemLettering);
			menuSubItemAdd.Add(menuItemSampleDesign);
			menuSubItemAdd.Add(menuItemBasicShape);
			menuSubItemAdd.Add(menuItemVerticalLine);
			menuSubItemAdd.Add(menuItemHorizontalLine);
			menuItemGroup = new MenuFlyoutItem { ClassId = @"menuItemGroup", Text = _i18n.GetString2(LanguageKeys.common_label_group, @"Group") };
            // Set once from the view model rather than bound. These entries show the state at
            // build time and change only when something assigns IsEnabled again. The same applies
            // to UnGroup, Attach, Detach, Weld, Make Holes, Undo Holes and Add Border.
            menuItemGroup.IsEnabled = ViewModel.IsGroupEnabled;
			menuItemGroup.Clicked += TopmenuFlyoutItemClicked;
			menuItemUnGroup = new MenuFlyoutItem { ClassId = @"menuItemUnGroup", Text = _i18n.GetString2(LanguageKeys.common_label_ungroup, @"UnGroup") };
			menuItemUnGroup.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"U"
			});
            menuItemUnGroup.IsEnabled = ViewModel.IsUngroupEnabled;
			menuItemUnGroup.Clicked += TopmenuFlyoutItemClicked;
			menuItemAttach = new MenuFlyoutItem { ClassId = @"menuItemAttach", Text = _i18n.GetString2(LanguageKeys.crafting_project_multiple_selection_settings_label_attach, @"Attach") };
			// Attach shares Group's condition (IsGroupEnabled), not a separate attach flag.
			menuItemAttach.IsEnabled = ViewModel.IsGroupEnabled;
			menuItemAttach.Clicked += TopmenuFlyoutItemClicked;
			menuItemDetach = new MenuFlyoutItem { ClassId = @"menuItemDetach", Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_detach, @"Detach") };
			menuItemDetach.IsEnabled = ViewModel.IsDetachEnabled;
			menuItemDetach.Clicked += TopmenuFlyoutItemClicked;
			menuItemHide = new MenuFlyoutItem { ClassId = @"menuItemHide", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_hide, @"Hide") };
			menuItemHide.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemHide.Clicked += TopmenuFlyoutItemClicked;
			menuItemShowAll = new MenuFlyoutItem { ClassId = @"menuItemShowAll", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_show_all, @"Show All") };
			menuItemShowAll.Clicked += TopmenuFlyoutItemClicked;
			menuItemLock = new MenuFlyoutItem { ClassId = @"menuItemLock", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_lock, @"Lock") };
			menuItemLock.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"HasSelection"));
			menuItemLock.Clicked += TopmenuFlyoutItemClicked;
			// The shortcut is added after the handler. Accelerators and Clicked are independent,
			// so the order is arbitrary.
			menuItemLock.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"L"
			});
			menuItemUnlockAll = new MenuFlyoutItem { ClassId = @"menuItemUnlockAll", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_unlock_all, @"Unlock All") };
			menuItemUnlockAll.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemAlign = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_align, @"Align") };
			menuItemHzlAlnLeft = new MenuFlyoutItem { ClassId = @"menuItemHzlAlnLeft", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_left, @"Horizontal Align Left") };
			// Every Align and Distribute entry shares CanAlignDesign, so the whole submenu is
			// enabled or disabled together.
			menuItemHzlAlnLeft.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemHzlAlnLeft.Clicked += TopmenuFlyoutItemClicked;
			menuItemHzlAlnCenter = new MenuFlyoutItem { ClassId = @"menuItemHzlAlnCenter", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_center, @"Horizontal Align Center") };
			menuItemHzlAlnCenter.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemHzlAlnCenter.Clicked += TopmenuFlyoutItemClicked;
			menuItemHzlAlnRight = new MenuFlyoutItem { ClassId = @"menuItemHzlAlnRight", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_right, @"Horizontal Align Right") };
			menuItemHzlAlnRight.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemHzlAlnRight.Clicked += TopmenuFlyoutItemClicked;
			menuItemHzlDistribute = new MenuFlyoutItem { ClassId = @"menuItemHzlDistribute", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontally_distribute, @"Horizontally Distribute") };
			menuItemHzlDistribute.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemHzlDistribute.Clicked += TopmenuFlyoutItemClicked;
			menuItemVtlAlnTop = new MenuFlyoutItem { ClassId = @"menuItemVtlAlnTop", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_top, @"Vertical Align Top") };
			menuItemVtlAlnTop.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemVtlAlnTop.Clicked += TopmenuFlyoutItemClicked;
			menuItemVtlAlnTop.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"T"
			});
			menuItemVtlAlnCenter = new MenuFlyoutItem { ClassId = @"menuItemVtlAlnCenter", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_center, @"Vertical Align Center") };
			menuItemVtlAlnCenter.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemVtlAlnCenter.Clicked += TopmenuFlyoutItemClicked;
			menuItemVtlAlnBottom = new MenuFlyoutItem { ClassId = @"menuItemVtlAlnBottom", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_bottom, @"Vertical Align Bottom") };
			menuItemVtlAlnBottom.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemVtlAlnBottom.Clicked += TopmenuFlyoutItemClicked;
			menuItemVtlDistribute = new MenuFlyoutItem { ClassId = @"menuItemVtlDistribute", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertically_distribute, @"Vertically Distribute") };
			menuItemVtlDistribute.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanAlignDesign"));
			menuItemVtlDistribute.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemAlign.Add(menuItemHzlAlnLeft);
			menuSubItemAlign.Add(menuItemHzlAlnCenter);
			menuSubItemAlign.Add(menuItemHzlAlnRight);
			menuSubItemAlign.Add(menuItemHzlDistribute);
			menuSubItemAlign.Add(menuItemVtlAlnTop);
			menuSubItemAlign.Add(menuItemVtlAlnCenter);
			menuSubItemAlign.Add(menuItemVtlAlnBottom);
			menuSubItemAlign.Add(menuItemVtlDistribute);
			menuSubItemArrange = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_arrange, @"Arrange") };
			menuItemMoveToFront = new MenuFlyoutItem { ClassId = @"menuItemMoveToFront", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_to_front, @"Move to Front") };
			// Move to Front and Move Forward share CanMoveForward. Move Backward and Move to Back
			// share CanMoveBackward.
			menuItemMoveToFront.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanMoveForward"));
			menuItemMoveToFront.Clicked += TopmenuFlyoutItemClicked;
			menuItemMoveToFront.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"F"
			});
			menuItemMoveForward = new MenuFlyoutItem { ClassId = @"menuItemMoveForward", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_forward, @"Move Forward") };
			menuItemMoveForward.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanMoveForward"));
			menuItemMoveForward.Clicked += TopmenuFlyoutItemClicked;
			menuItemMoveForward.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"O"
			});
			menuItemMoveBackward = new MenuFlyoutItem { ClassId = @"menuItemMoveBackward", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_backward, @"Move Backward") };
			menuItemMoveBackward.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanMoveBackward"));
			menuItemMoveBackward.Clicked += TopmenuFlyoutItemClicked;
			menuItemMoveToBack = new MenuFlyoutItem { ClassId = @"menuItemMoveToBack", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_to_back, @"Move to Back") };
			menuItemMoveToBack.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanMoveBackward"));
			menuItemMoveToBack.Clicked += TopmenuFlyoutItemClicked;
			menuItemMoveToBack.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"K"
			});
			menuSubItemArrange.Add(menuItemMoveToFront);
			menuSubItemArrange.Add(menuItemMoveForward);
			menuSubItemArrange.Add(menuItemMoveBackward);
			menuSubItemArrange.Add(menuItemMoveToBack);
			menuItemWeld = new MenuFlyoutItem { ClassId = @"menuItemWeld", Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_weld, @"Weld") };
            menuItemWeld.IsEnabled = ViewModel.IsWeldEnabled;
			menuItemWeld.Clicked += TopmenuFlyoutItemClicked;
			menuItemWeld.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"W"
			});
			menuItemMakeHoles = new MenuFlyoutItem { ClassId = @"menuItemMakeHoles", Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_make_holes, @"Make Holes") };
            menuItemMakeHoles.IsEnabled = ViewModel.IsMakeHolesEnabled;
			menuItemMakeHoles.Clicked += TopmenuFlyoutItemClicked;
			menuItemUndoHoles = new MenuFlyoutItem { ClassId = @"menuItemUndoHoles", Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_undo_holes, @"Undo Holes") };
			menuItemUndoHoles.Clicked += TopmenuFlyoutItemClicked;
            // Assigned after the handler is attached. The order makes no difference; the value
            // comes from IsBreakoutHolesEnabled.
            menuItemUndoHoles.IsEnabled = ViewModel.IsBreakoutHolesEnabled;
			menuItemAddBorder = new MenuFlyoutItem { ClassId = @"menuItemAddBorder", Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_add_border, @"Add Border") };
			// A method call, evaluated once here while the bar is built.
			menuItemAddBorder.IsEnabled = ViewModel.IsAddBorderAvailableTopMenu();
			menuItemAddBorder.Clicked += TopmenuFlyoutItemClicked;
			menuObject.Add(menuSubItemAdd);
			menuObject.Add(new MenuFlyoutSeparator());
			menuObject.Add(menuItemGroup);
			menuObject.Add(menuItemUnGroup);
			menuObject.Add(menuItemAttach);
			menuObject.Add(menuItemDetach);
			menuObject.Add(new MenuFlyoutSeparator());
			menuObject.Add(menuItemHide);
			menuObject.Add(menuItemShowAll);
			menuObject.Add(menuItemLock);
			menuObject.Add(menuItemUnlockAll);
			menuObject.Add(new MenuFlyoutSeparator());
			menuObject.Add(menuSubItemAlign);
			menuObject.Add(menuSubItemArrange);
			menuObject.Add(menuItemWeld);
			menuObject.Add(menuItemMakeHoles);
			menuObject.Add(menuItemUndoHoles);
			menuObject.Add(new MenuFlyoutSeparator());
			menuObject.Add(menuItemAddBorder);
			//menuView
			menuView = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_view, @"View") + @"​"};
			menuItemCanvasColor = new MenuFlyoutItem { ClassId = @"menuItemCanvasColor", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_canvas_color, @"Canvas Color") };
			menuItemCanvasColor.Clicked += TopmenuFlyoutItemClicked;
			menuItemGridColor = new MenuFlyoutItem { ClassId = @"menuItemGridColor", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_color, @"Grid Color") };
			menuItemGridColor.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemGridSize = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_size, @"Grid Size") };
			// Grid sizes are separate entries told apart only by ClassId. The handler maps each
			// one to its size.
			menuItemFivemm = new MenuFlyoutItem { ClassId = @"menuItemFivemm", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_5_mm, @"5 mm") };
			menuItemFivemm.Clicked += TopmenuFlyoutItemClicked;
			menuItemTenmm = new MenuFlyoutItem { ClassId = @"menuItemTenmm", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_10_mm, @"10 mm") };
			menuItemTenmm.Clicked += TopmenuFlyoutItemClicked;
			menuItemQuarterInch = new MenuFlyoutItem { ClassId = @"menuItemQuarterInch", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_quarter_inch, @"1/4 inch") };
			menuItemQuarterInch.Clicked += TopmenuFlyoutItemClicked;
			menuItemHalfInch = new MenuFlyoutItem { ClassId = @"menuItemHalfInch", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_half_inch, @"1/2 inch") };
			menuItemHalfInch.Clicked += TopmenuFlyoutItemClicked;
			menuItemOneInch = new MenuFlyoutItem { ClassId = @"menuItemOneInch", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_1_inch, @"1 inch") };
			menuItemOneInch.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemGridSize.Add(menuItemFivemm);
			menuSubItemGridSize.Add(menuItemTenmm);
			menuSubItemGridSize.Add(menuItemQuarterInch);
			menuSubItemGridSize.Add(menuItemHalfInch);
			menuSubItemGridSize.Add(menuItemOneInch);
			menuItemHideRuler = new MenuFlyoutItem { ClassId = @"menuItemHideRuler" };
            // There is no fixed Text. The label comes from HideRulerText, so one entry can read as
            // hide or show depending on the page's state.
            menuItemHideRuler.SetBinding(MenuItem.TextProperty, new Binding("HideRulerText"));
			menuItemHideRuler.Clicked += TopmenuFlyoutItemClicked;
			menuItemHideRuler.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"R"
			});
			menuItemHideGrid = new MenuFlyoutItem { ClassId = @"menuItemHideGrid" };
            // Same pattern as the ruler entry: the label follows HideGridText.
            menuItemHideGrid.SetBinding(MenuItem.TextProperty, new Binding("HideGridText"));
			menuItemHideGrid.Clicked += TopmenuFlyoutItemClicked;
			menuItemHideGrid.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"G"
			});
			menuItemZoomIn = new MenuFlyoutItem { ClassId = @"menuItemZoomIn", Text = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_in, @"Zoom In") };
			menuItemZoomIn.Clicked += TopmenuFlyoutItemClicked;
			menuItemZoomIn.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = (systemPlatform == DevicePlatform.WinUI) ? GetModifier() : GetMultipleModifiers(),
				Key = (systemPlatform == DevicePlatform.WinUI) ? "Add" : "+"
			});
			// A second Zoom In shortcut, a raw key code with the standard modifier, so the
			// main-keyboard key also works on every platform.
			menuItemZoomIn.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "187"
			});
			menuItemZoomOut = new MenuFlyoutItem { ClassId = @"menuItemZoomOut", Text = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_out, @"Zoom Out") };
			menuItemZoomOut.Clicked += TopmenuFlyoutItemClicked;
			menuItemZoomOut.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = (systemPlatform == DevicePlatform.WinUI) ? GetModifier() : GetMultipleModifiers(),
				Key = (systemPlatform == DevicePlatform.WinUI) ? "Subtract" : "-"
			});

			// A second Zoom Out shortcut as a raw key code, paired with Zoom In's.
			menuItemZoomOut.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "189"
			});
			menuItemZoomToCanvas = new MenuFlyoutItem { ClassId = @"menuItemZoomToCanvas", Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_canvas, @"Zoom to Canvas") };
			menuItemZoomToCanvas.Clicked += TopmenuFlyoutItemClicked;
			// Zoom to Canvas and Zoom to Selection use the digit keys "9" and "0" with the
			// standard modifier.
			menuItemZoomToCanvas.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "9"
			});
			menuItemZoomToSelection = new MenuFlyoutItem { ClassId = @"menuItemZoomToSelection", Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_selection, @"Zoom to Selection") };
			// Enabled from CanvasHasElements, not HasSelection, so it can be chosen while nothing
			// is selected.
			menuItemZoomToSelection.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanvasHasElements"));
			menuItemZoomToSelection.Clicked += TopmenuFlyoutItemClicked;
			menuItemZoomToSelection.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "0"
			});
			menuView.Add(menuItemCanvasColor);
			menuView.Add(menuItemGridColor);
			menuView.Add(new MenuFlyoutSeparator());
			menuView.Add(menuSubItemGridSize);
			menuView.Add(new MenuFlyoutSeparator());
			menuView.Add(menuItemHideRuler);
			menuView.Add(menuItemHideGrid);
			menuView.Add(new MenuFlyoutSeparator());
			menuView.Add(menuItemZoomIn);
			menuView.Add(menuItemZoomOut);
			menuView.Add(menuItemZoomToCanvas);
			menuView.Add(menuItemZoomToSelection);
			//menuOutput
			menuOutput = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_output, @"Output") };
			// The submenu's label comes from the machine-settings key, not an output key.
			menuSubItemOutput = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.emb_machine_settings, @"Machine Settings") };
			menuItemManageMachines = new MenuFlyoutItem { ClassId = @"menuItemManageMachines", Text = _i18n.GetString2(LanguageKeys.crafting_output_panel_manage_machines, @"Manage Machines") };
			menuItemManageMachines.Clicked += TopmenuFlyoutItemClicked;
			menuItemSetupConnection = new MenuFlyoutItem { ClassId = @"menuItemSetupConnection", Text = _i18n.GetString2(LanguageKeys.crafting_new_connection_setup_connection, @"Setup connection") };
			menuItemSetupConnection.Clicked += TopmenuFlyoutItemClicked;
			menuItemMachineInfo = new MenuFlyoutItem { ClassId = @"menuItemMachineInfo", Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_machine_information, @"Machine Information") };
			// Machine Information, Select Language and Update Firmware all depend on
			// IsMachineListAvailabe, spelled as written in the bound property.
			menuItemMachineInfo.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"IsMachineListAvailabe"));
			menuItemMachineInfo.Clicked += TopmenuFlyoutItemClicked;
			menuItemMachineInfo.KeyboardAccelerators.Add(new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = @"I"
			});
			// The ClassId is "menuItemLanguage", not the field name. The click handler has to
			// match this exact string.
			menuItemLanguageSettings = new MenuFlyoutItem { ClassId = @"menuItemLanguage", Text = _i18n.GetString2(LanguageKeys.crafting_firmware_ug_select_language, @"Select Language") };
			menuItemLanguageSettings.SetBinding(MenuItem.IsEnabledProperty, new Binding("IsMachineListAvailabe"));
			menuItemLanguageSettings.Clicked += TopmenuFlyoutItemClicked;
			menuItemUpdateFirmware = new MenuFlyoutItem { ClassId = @"menuItemUpdateFirmware", Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_update_firmware, @"Update FirmWare") };
			menuItemUpdateFirmware.SetBinding(MenuItem.IsEnabledProperty, new Binding("IsMachineListAvailabe"));
			menuItemUpdateFirmware.Clicked += TopmenuFlyoutItemClicked;
			// Reads the stored "HasElements" preference; false is the default when no value has
			// been saved.
			var hasElement = Preferences.Get("HasElements", false);
			menuItemSendToMachine = new MenuFlyoutItem { ClassId = @"menuItemSendToMachine", Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_button_send_to_machine, @"Send to Machine") };
			// Only the binding sets IsEnabled: a value assigned directly would hold the entry at it
			// and the binding could no longer change it. The entry is enabled while there is a
			// machine, the start button is enabled and the design has elements.
			menuItemSendToMachine.SetBinding(MenuItem.IsEnabledProperty, new Binding(@"CanSendtoMachine"));
			menuItemSendToMachine.Clicked += TopmenuFlyoutItemClicked;
			menuSubItemOutput.Add(menuItemManageMachines);
			menuSubItemOutput.Add(menuItemSetupConnection);
			menuSubItemOutput.Add(menuItemMachineInfo);
			menuSubItemOutput.Add(menuItemUpdateFirmware);
			menuSubItemOutput.Add(menuItemLanguageSettings);
			// Send to Machine goes directly on the Output menu, ahead of the machine-settings
			// submenu.
			menuOutput.Add(menuItemSendToMachine);
			menuOutput.Add(menuSubItemOutput);
			//menuWindow
			menuWindow = new MenuBarItem { Text = @"Window" };
			//menuHelp
			menuHelp = new MenuBarItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_help, @"Help") + @"​"};
			// The label falls back to the literal text when the language key has no translation.
			menuItemVisitWeb = new MenuFlyoutItem { ClassId = @"menuItemVisitWeb", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_visit_quasabex_com, @"Visit www.vendor-site.example") };
			menuItemVisitWeb.Clicked += TopmenuFlyoutItemClicked;
			// The ClassId string "menuItemCheckFoUpdates" is spelled as the field is, and the
			// handler has to match it exactly.
			menuItemCheckFoUpdates = new MenuFlyoutItem { ClassId = @"menuItemCheckFoUpdates", Text = _i18n.GetString2(LanguageKeys.crafting_about_check_for_updates, @"Check for updates") };
			menuItemCheckFoUpdates.Clicked += TopmenuFlyoutItemClicked;
			menuHelp.Add(menuItemVisitWeb);
			menuHelp.Add(new MenuFlyoutSeparator());
			menuHelp.Add(menuItemCheckFoUpdates);
		}
	}
}
