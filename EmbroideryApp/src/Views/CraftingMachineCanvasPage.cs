using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using DrawingTools;
using EmbroideryApp.Assistant;
using EmbroideryApp.Components;
using EmbroideryApp.Database.Entity;
using EmbroideryApp.Enums;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utilities;
using EmbroideryApp.ViewHelpers;
using EmbroideryApp.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;
using quasaBex.Crafting;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Geometry;
using quasaBex.Crafting.Graphics;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui.Controls.Compatibility;
using Svg.Skia;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using IDrawable = Microsoft.Maui.Graphics.IDrawable;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;
using Settings = EmbroideryApp.Views.Settings;

#if IOS
using UIKit;
#endif
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Input;
using Windows.System;
using VirtualKey = Windows.System.VirtualKey;
using VirtualKeyModifiers = Windows.System.VirtualKeyModifiers;
using SharpHook.Native;
#endif

namespace EmbroideryApp.Views;

public partial class CraftingMachineCanvasPage : ContentPage
{
    private void ConfigureTopMenu()
	{
		var platform = DeviceInfo.Platform;
		var windows = DevicePlatform.WinUI;

		InitializeKeyboardArrowEvents();

		#region File
		menuFile = new MenuBarItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_file, "File") + "\u200B"
		};

		menuItemHome = new MenuFlyoutItem
		{
			ClassId = "menuItemHome",
			Text = _i18n.GetString2(LanguageKeys.common_label_home, "Home"),
		};
		menuItemHome.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "H",
			}
		);
		menuItemHome.Clicked += TopmenuFlyoutItemClicked;

		menuItemInsert = new MenuFlyoutSubItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_insert, "Insert"),
		};

		menuItemFromDevice = new MenuFlyoutItem
		{
			ClassId = "menuItemFromDevice",
			Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_device, "From Device")
		};
		menuItemFromDevice.Clicked += TopmenuFlyoutItemClicked;

		menuItemFromVault = new MenuFlyoutItem
		{
			ClassId = "menuItemFromVault",
			Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_vault, "From Vault")
		};
		menuItemFromVault.Clicked += TopmenuFlyoutItemClicked;

		menuItemFromLibrary = new MenuFlyoutItem
		{
			ClassId = "menuItemFromLibrary",
			Text = _i18n.GetString2(LanguageKeys.crafting_project_home_panel_label_from_library, "From Library")
		};
		menuItemFromLibrary.Clicked += TopmenuFlyoutItemClicked;

		menuItemInsert.Add(menuItemFromDevice);
		menuItemInsert.Add(menuItemFromVault);
		menuItemInsert.Add(menuItemFromLibrary);

		menuItemSave = new MenuFlyoutItem
		{
			ClassId = "menuItemSave",
			Text = _i18n.GetString2(LanguageKeys.save, "Save")
		};
		menuItemSave.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "S",
			}
		);
		menuItemSave.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(CanvasHasElements)));
		menuItemSave.Clicked += TopmenuFlyoutItemClicked;

		menuItemSaveAs = new MenuFlyoutItem
		{
			ClassId = "menuItemSaveAs",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_save_as, "Save As..")
		};
		menuItemSaveAs.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = KeyboardAcceleratorModifiers.Cmd | KeyboardAcceleratorModifiers.Shift,
				Key = "s",
			}
		);
		menuItemSaveAs.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(CanvasHasElements)));
		menuItemSaveAs.Clicked += TopmenuFlyoutItemClicked;

		menuItemExit = new MenuFlyoutItem
		{
			ClassId = "menuItemExit",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_exit, "Exit"),
		};
		menuItemExit.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "Q",
			}
		);
		menuItemExit.Clicked += TopmenuFlyoutItemClicked;

		menuFile.Add(menuItemHome);
		menuFile.Add(new MenuFlyoutSeparator());
		menuFile.Add(menuItemInsert);
		menuFile.Add(new MenuFlyoutSeparator());
		menuFile.Add(menuItemSave);
		menuFile.Add(menuItemSaveAs);
		menuFile.Add(new MenuFlyoutSeparator());
		menuFile.Add(menuItemExit);
		#endregion

		#region Edit
		menuEdit = new MenuBarItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_edit, "Edit") + "\u200B"
		};

		menuItemUndo = new MenuFlyoutItem
		{
			ClassId = "menuItemUndo",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_undo, "Undo"),
		};
		menuItemUndo.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "Z",
			}
		);
		menuItemUndo.SetBinding(MenuItem.IsEnabledProperty, new Binding("CraftingDocument.UndoRedoManager.UndoAvailable"));
		menuItemUndo.Clicked += TopmenuFlyoutItemClicked;

		menuItemRedo = new MenuFlyoutItem
		{
			ClassId = "menuItemRedo",
			Text = _i18n.GetString2(LanguageKeys.common_tooltip_redo, "Redo"),
		};
		menuItemRedo.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier() | KeyboardAcceleratorModifiers.Shift,
				Key = "Z",
			}
		);
		menuItemRedo.SetBinding(MenuItem.IsEnabledProperty, new Binding("CraftingDocument.UndoRedoManager.RedoAvailable"));
		menuItemRedo.Clicked += TopmenuFlyoutItemClicked;

		menuItemCut = new MenuFlyoutItem
		{
			ClassId = "menuItemCut",
			Text = _i18n.GetString2(LanguageKeys.common_label_cut, "Cut"),
		};
		menuItemCut.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "X",
			}
		);
		menuItemCut.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemCut.Clicked += TopmenuFlyoutItemClicked;

		menuItemCopy = new MenuFlyoutItem
		{
			ClassId = "menuItemCopy",
			Text = _i18n.GetString2(LanguageKeys.common_label_copy, "Copy"),
		};
		menuItemCopy.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "C",
			}
		);
		menuItemCopy.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemCopy.Clicked += TopmenuFlyoutItemClicked;

		menuItemPaste = new MenuFlyoutItem
		{
			ClassId = "menuItemPaste",
			Text = _i18n.GetString2(LanguageKeys.common_label_paste, "Paste"),
		};
		menuItemPaste.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "V",
			}
		);
		menuItemPaste.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(CanPasteDesign)));
		menuItemPaste.Clicked += TopmenuFlyoutItemClicked;

		menuItemDuplicate = new MenuFlyoutItem
		{
			ClassId = "menuItemDuplicate",
			Text = _i18n.GetString2(LanguageKeys.common_lable_duplicate, "Duplicate"),
		};
		menuItemDuplicate.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "D",
			}
		);
		menuItemDuplicate.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemDuplicate.Clicked += TopmenuFlyoutItemClicked;

		menuItemDelete = new MenuFlyoutItem
		{
			ClassId = "menuItemDelete",
			Text = _i18n.GetString2(LanguageKeys.common_label_delete, "Delete"),
		};
		menuItemDelete.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = platform == windows ? "Delete":"\b"
			}
		);

		menuItemDelete.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Key = "Delete"
			}
		);
		
		menuItemDelete.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemDelete.Clicked += TopmenuFlyoutItemClicked;

		menuItemMultipleSelect = new MenuFlyoutItem
		{
			ClassId = "menuItemMultipleSelect",
			Text = _i18n.GetString2(LanguageKeys.common_tooltip_multiple_select, "Multiple Select"),
		};
		menuItemMultipleSelect.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetMultipleModifiers(),
				Key = "M",
			}
		);
		menuItemMultipleSelect.Clicked += TopmenuFlyoutItemClicked;

		menuItemSelectAll = new MenuFlyoutItem
		{
			ClassId = "menuItemSelectAll",
			Text = _i18n.GetString2(LanguageKeys.common_label_select_all, "Select All"),
		};
		menuItemSelectAll.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "A",
			}
		);
		menuItemSelectAll.Clicked += TopmenuFlyoutItemClicked;

		menuItemSelectNone = new MenuFlyoutItem
		{
			ClassId = "menuItemSelectNone",
			Text = _i18n.GetString2(LanguageKeys.common_label_select_none, "Select None"),
		};
        menuItemSelectNone.KeyboardAccelerators.Add(
            new KeyboardAccelerator
            {
                Modifiers = GetModifier() | KeyboardAcceleratorModifiers.Shift,
				Key = "A",
            }
        );
        menuItemSelectNone.Clicked += TopmenuFlyoutItemClicked;

		menuItemBoxSelect = new MenuFlyoutItem
		{
			ClassId = "menuItemBoxSelect",
			Text = _i18n.GetString2(LanguageKeys.common_label_select_box_select, "Box Select"),
		};
		menuItemBoxSelect.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "B",
			}
		);
		menuItemBoxSelect.Clicked += TopmenuFlyoutItemClicked;

        menuItemSettings = new MenuFlyoutItem
        {
            ClassId = "menuItemSettings",
            Text = _i18n.GetString2(LanguageKeys.settings_title, "Settings"),
        };
        menuItemSettings.KeyboardAccelerators.Add(
            new KeyboardAccelerator
            {
                Modifiers = GetModifier() | KeyboardAcceleratorModifiers.Shift,
                Key = "C",
            }
        );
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

		if (ViewModel.RightToolbarItemVisible)
		{
			menuItemMoveUp.IsEnabled = false;
			menuItemMoveDown.IsEnabled = false;
			menuItemMoveLeft.IsEnabled = false;
			menuItemMoveRight.IsEnabled = false;
		}

        menuEdit.Add(new MenuFlyoutSeparator());
        menuEdit.Add(menuItemSelectAll);
        menuEdit.Add(menuItemSelectNone);
        menuEdit.Add(menuItemBoxSelect);
        menuEdit.Add(new MenuFlyoutSeparator());
        #endregion

        #region Object

        menuObject = new MenuBarItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_object, "Object"),
		};

		menuSubItemAdd = new MenuFlyoutSubItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_add, "Add"),
		};

        menuItemLettering = new MenuFlyoutItem
        {
            ClassId = "menuItemLettering",
            Text = _i18n.GetString2(LanguageKeys.common_label_lettering, "Lettering"),
        };
        menuItemLettering.Clicked += TopmenuFlyoutItemClicked;

		menuItemSampleDesign = new MenuFlyoutItem
		{
			ClassId = "menuItemSampleDesign",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_sample_design, "Sample Design")
		};
		menuItemSampleDesign.Clicked += TopmenuFlyoutItemClicked;

        menuItemBasicShape = new MenuFlyoutItem
        {
            ClassId = "menuItemBasicShape",
            Text = _i18n.GetString2(LanguageKeys.common_label_basic_shape, "Basic Shape"),
        };
        menuItemBasicShape.Clicked += TopmenuFlyoutItemClicked;

        menuItemVerticalLine = new MenuFlyoutItem
		{
			ClassId = "menuItemVerticalLine",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_line, "Vertical Line"),
		};
		menuItemVerticalLine.Clicked += TopmenuFlyoutItemClicked;

		menuItemHorizontalLine = new MenuFlyoutItem
		{
			ClassId = "menuItemHorizontalLine",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_line, "Horizontal Line"),
		};
		menuItemHorizontalLine.Clicked += TopmenuFlyoutItemClicked;

        menuSubItemAdd.Add(menuItemLettering);
		menuSubItemAdd.Add(menuItemSampleDesign);
        menuSubItemAdd.Add(menuItemBasicShape);
        menuSubItemAdd.Add(menuItemVerticalLine);
		menuSubItemAdd.Add(menuItemHorizontalLine);


		// Group/Ungroup
		menuItemGroup = new MenuFlyoutItem
		{
			ClassId = "menuItemGroup",
			Text = _i18n.GetString2(LanguageKeys.common_label_group, "Group"),

		};

		menuItemGroup.IsEnabled = ViewModel.IsGroupEnabled;

		menuItemGroup.Clicked += TopmenuFlyoutItemClicked;


        menuItemUnGroup = new MenuFlyoutItem
        {
            ClassId = "menuItemUnGroup",
            Text = _i18n.GetString2(LanguageKeys.common_label_ungroup, "UnGroup"),
        };
        menuItemUnGroup.KeyboardAccelerators.Add(
            new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "U"
            }
        );
        menuItemUnGroup.IsEnabled = ViewModel.IsUngroupEnabled;
        menuItemUnGroup.Clicked += TopmenuFlyoutItemClicked;

        // Attach/Detach
        menuItemAttach = new MenuFlyoutItem
        {
            ClassId = "menuItemAttach",
            Text = _i18n.GetString2(LanguageKeys.crafting_project_multiple_selection_settings_label_attach, "Attach"),
        };
        menuItemAttach.IsEnabled = ViewModel.IsGroupEnabled;
        menuItemAttach.Clicked += TopmenuFlyoutItemClicked;

        menuItemDetach = new MenuFlyoutItem
        {
            ClassId = "menuItemDetach",
            Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_detach, "Detach"),
        };
        menuItemDetach.IsEnabled = ViewModel.IsDetachEnabled;
        menuItemDetach.Clicked += TopmenuFlyoutItemClicked;

		// Hide/Show all/Lock/UnlockAll
		menuItemHide = new MenuFlyoutItem
		{
			ClassId = "menuItemHide",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_hide, "Hide"),
		};
		menuItemHide.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemHide.Clicked += TopmenuFlyoutItemClicked;

		menuItemShowAll = new MenuFlyoutItem
		{
			ClassId = "menuItemShowAll",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_show_all, "Show All"),
		};
		menuItemShowAll.Clicked += TopmenuFlyoutItemClicked;

		menuItemLock = new MenuFlyoutItem
		{
			ClassId = "menuItemLock",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_lock, "Lock"),
		};
		menuItemLock.SetBinding(MenuItem.IsEnabledProperty, new Binding("HasSelection"));
		menuItemLock.Clicked += TopmenuFlyoutItemClicked;
		menuItemLock.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "L"
			}
		);

		menuItemUnlockAll = new MenuFlyoutItem
		{
			ClassId = "menuItemUnlockAll",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_unlock_all, "Unlock All"),
		};
		menuItemUnlockAll.Clicked += TopmenuFlyoutItemClicked;

		// Align
		menuSubItemAlign = new MenuFlyoutSubItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_align, "Align"),
		};

		menuItemHzlAlnLeft = new MenuFlyoutItem
		{
			ClassId = "menuItemHzlAlnLeft",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_left, "Horizontal Align Left"),
		};
		menuItemHzlAlnLeft.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemHzlAlnLeft.Clicked += TopmenuFlyoutItemClicked;

		menuItemHzlAlnCenter = new MenuFlyoutItem
		{
			ClassId = "menuItemHzlAlnCenter",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_center, "Horizontal Align Center"),
		};
		menuItemHzlAlnCenter.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemHzlAlnCenter.Clicked += TopmenuFlyoutItemClicked;

		menuItemHzlAlnRight = new MenuFlyoutItem
		{
			ClassId = "menuItemHzlAlnRight",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontal_align_right, "Horizontal Align Right"),
		};
		menuItemHzlAlnRight.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemHzlAlnRight.Clicked += TopmenuFlyoutItemClicked;

		menuItemHzlDistribute = new MenuFlyoutItem
		{
			ClassId = "menuItemHzlDistribute",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_horizontally_distribute, "Horizontally Distribute"),
		};
		menuItemHzlDistribute.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemHzlDistribute.Clicked += TopmenuFlyoutItemClicked;

		menuItemVtlAlnTop = new MenuFlyoutItem
		{
			ClassId = "menuItemVtlAlnTop",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_top, "Vertical Align Top"),
		};
		menuItemVtlAlnTop.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemVtlAlnTop.Clicked += TopmenuFlyoutItemClicked;
		menuItemVtlAlnTop.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "T"
			}
		);

		menuItemVtlAlnCenter = new MenuFlyoutItem
		{
			ClassId = "menuItemVtlAlnCenter",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_center, "Vertical Align Center"),
		};
		menuItemVtlAlnCenter.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemVtlAlnCenter.Clicked += TopmenuFlyoutItemClicked;

		menuItemVtlAlnBottom = new MenuFlyoutItem
		{
			ClassId = "menuItemVtlAlnBottom",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertical_align_bottom, "Vertical Align Bottom"),
		};
		menuItemVtlAlnBottom.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemVtlAlnBottom.Clicked += TopmenuFlyoutItemClicked;

		menuItemVtlDistribute = new MenuFlyoutItem
		{
			ClassId = "menuItemVtlDistribute",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_vertically_distribute, "Vertically Distribute"),
		};
		menuItemVtlDistribute.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanAlignDesign"));
		menuItemVtlDistribute.Clicked += TopmenuFlyoutItemClicked;

		menuSubItemAlign.Add(menuItemHzlAlnLeft);
		menuSubItemAlign.Add(menuItemHzlAlnCenter);
		menuSubItemAlign.Add(menuItemHzlAlnRight);
		menuSubItemAlign.Add(menuItemHzlDistribute);
		menuSubItemAlign.Add(menuItemVtlAlnTop);
		menuSubItemAlign.Add(menuItemVtlAlnCenter);
		menuSubItemAlign.Add(menuItemVtlAlnBottom);
		menuSubItemAlign.Add(menuItemVtlDistribute);

		menuSubItemArrange = new MenuFlyoutSubItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_arrange, "Arrange"),
		};

		// Arrange
		menuItemMoveToFront = new MenuFlyoutItem
		{
			ClassId = "menuItemMoveToFront",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_to_front, "Move to Front"),
		};
		menuItemMoveToFront.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanMoveForward"));
		menuItemMoveToFront.Clicked += TopmenuFlyoutItemClicked;
		menuItemMoveToFront.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "F"
			}
		);

		menuItemMoveForward = new MenuFlyoutItem
		{
			ClassId = "menuItemMoveForward",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_forward, "Move Forward"),
		};
		menuItemMoveForward.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanMoveForward"));
		menuItemMoveForward.Clicked += TopmenuFlyoutItemClicked;
		menuItemMoveForward.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "O"
			}
		);

		menuItemMoveBackward = new MenuFlyoutItem
		{
			ClassId = "menuItemMoveBackward",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_backward, "Move Backward"),
		};
		menuItemMoveBackward.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanMoveBackward"));
		menuItemMoveBackward.Clicked += TopmenuFlyoutItemClicked;

		menuItemMoveToBack = new MenuFlyoutItem
		{
			ClassId = "menuItemMoveToBack",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_move_to_back, "Move to Back"),
		};
		menuItemMoveToBack.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanMoveBackward"));
		menuItemMoveToBack.Clicked += TopmenuFlyoutItemClicked;
		menuItemMoveToBack.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "K"
			}
		);

		menuSubItemArrange.Add(menuItemMoveToFront);
		menuSubItemArrange.Add(menuItemMoveForward);
		menuSubItemArrange.Add(menuItemMoveBackward);
		menuSubItemArrange.Add(menuItemMoveToBack);

		menuItemWeld = new MenuFlyoutItem
		{
			ClassId = "menuItemWeld",
			Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_weld, "Weld"),

		};
		menuItemWeld.IsEnabled = ViewModel.IsWeldEnabled;

		menuItemWeld.Clicked += TopmenuFlyoutItemClicked;
		menuItemWeld.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "W"
			}
		);

		menuItemMakeHoles = new MenuFlyoutItem
		{
			ClassId = "menuItemMakeHoles",
			Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_make_holes, "Make Holes"),
		};
		menuItemMakeHoles.IsEnabled = ViewModel.IsMakeHolesEnabled;
		menuItemMakeHoles.Clicked += TopmenuFlyoutItemClicked;

		menuItemUndoHoles = new MenuFlyoutItem
		{
			ClassId = "menuItemUndoHoles",
			Text = _i18n.GetString2(LanguageKeys.crafting_machine_toolbar_undo_holes, "Undo Holes"),
		};
		menuItemUndoHoles.Clicked += TopmenuFlyoutItemClicked;
		menuItemUndoHoles.IsEnabled = ViewModel.IsBreakoutHolesEnabled;

		menuItemAddBorder = new MenuFlyoutItem
		{
			ClassId = "menuItemAddBorder",
			Text = _i18n.GetString2(LanguageKeys.crafting_panel_edit_attach_add_border, "Add Border"),
		};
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
		#endregion

		#region View
		menuView = new MenuBarItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_view, "View") + "\u200B"
		};

		menuItemCanvasColor = new MenuFlyoutItem
		{
			ClassId = "menuItemCanvasColor",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_canvas_color, "Canvas Color"),

		};
		menuItemCanvasColor.Clicked += TopmenuFlyoutItemClicked;

		menuItemGridColor = new MenuFlyoutItem
		{
			ClassId = "menuItemGridColor",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_color, "Grid Color"),
		};
		menuItemGridColor.Clicked += TopmenuFlyoutItemClicked;

		menuSubItemGridSize = new MenuFlyoutSubItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_size, "Grid Size"),
		};
		menuItemFivemm = new MenuFlyoutItem
		{
			ClassId = "menuItemFivemm",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_5_mm, "5 mm")
		};
		menuItemFivemm.Clicked += TopmenuFlyoutItemClicked;

		menuItemTenmm = new MenuFlyoutItem
		{
			ClassId = "menuItemTenmm",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_10_mm, "10 mm")
		};
		menuItemTenmm.Clicked += TopmenuFlyoutItemClicked;

		menuItemQuarterInch = new MenuFlyoutItem
		{
			ClassId = "menuItemQuarterInch",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_quarter_inch, "1/4 inch")
		};
		menuItemQuarterInch.Clicked += TopmenuFlyoutItemClicked;

		menuItemHalfInch = new MenuFlyoutItem
		{
			ClassId = "menuItemHalfInch",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_half_inch, "1/2 inch")
		};
		menuItemHalfInch.Clicked += TopmenuFlyoutItemClicked;

		menuItemOneInch = new MenuFlyoutItem
		{
			ClassId = "menuItemOneInch",
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_1_inch, "1 inch")
		};
		menuItemOneInch.Clicked += TopmenuFlyoutItemClicked;

		menuSubItemGridSize.Add(menuItemFivemm);
		menuSubItemGridSize.Add(menuItemTenmm);
		menuSubItemGridSize.Add(menuItemQuarterInch);
		menuSubItemGridSize.Add(menuItemHalfInch);
		menuSubItemGridSize.Add(menuItemOneInch);

		menuItemHideRuler = new MenuFlyoutItem
		{
			ClassId = "menuItemHideRuler",
		};

		menuItemHideRuler.SetBinding(MenuItem.TextProperty, new Binding(nameof(HideRulerText)));
		menuItemHideRuler.Clicked += TopmenuFlyoutItemClicked;
		menuItemHideRuler.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "R"
			}
		);
		menuItemHideGrid = new MenuFlyoutItem
		{
			ClassId = "menuItemHideGrid",
		};
		menuItemHideGrid.SetBinding(MenuItem.TextProperty, new Binding(nameof(HideGridText)));
		menuItemHideGrid.Clicked += TopmenuFlyoutItemClicked;
		menuItemHideGrid.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "G"
			}
		);

		menuItemZoomIn = new MenuFlyoutItem
		{
			ClassId = "menuItemZoomIn",
			Text = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_in, "Zoom In"),
		};
		menuItemZoomIn.Clicked += TopmenuFlyoutItemClicked;
		menuItemZoomIn.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = platform == windows? GetModifier():GetMultipleModifiers(),
				Key = platform == windows ? "Add" : "+",
			}
		);
		menuItemZoomIn.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "187"
			}
		);
		menuItemZoomOut = new MenuFlyoutItem
		{
			ClassId = "menuItemZoomOut",
			Text = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_out, "Zoom Out"),
		};
		menuItemZoomOut.Clicked += TopmenuFlyoutItemClicked;
		menuItemZoomOut.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = platform == windows ? GetModifier() : GetMultipleModifiers(),
				Key = platform == windows ? "Subtract" : "-",
			}
		);
		menuItemZoomOut.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "189"
			}
		);

		menuItemZoomToCanvas = new MenuFlyoutItem
		{
			ClassId = "menuItemZoomToCanvas",
			Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_canvas, "Zoom to Canvas"),
		};
		menuItemZoomToCanvas.Clicked += TopmenuFlyoutItemClicked;
		menuItemZoomToCanvas.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "9"
			}
		);
		menuItemZoomToSelection = new MenuFlyoutItem
		{
			ClassId = "menuItemZoomToSelection",
			Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_selection, "Zoom to Selection"),
		};
		menuItemZoomToSelection.SetBinding(MenuItem.IsEnabledProperty, new Binding("CanvasHasElements"));
		menuItemZoomToSelection.Clicked += TopmenuFlyoutItemClicked;
		menuItemZoomToSelection.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "0"
			}
		);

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
		#endregion

		#region Output
		menuOutput = new MenuBarItem
		{
			Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_output, "Output"),
		};

        menuSubItemOutput = new MenuFlyoutSubItem
        {
            Text = _i18n.GetString2(LanguageKeys.emb_machine_settings, "Machine Settings"),
        };

        menuItemManageMachines = new MenuFlyoutItem
        {
            ClassId = "menuItemManageMachines",
            Text = _i18n.GetString2(LanguageKeys.crafting_output_panel_manage_machines, "Manage Machines"),
        };
        menuItemManageMachines.Clicked += TopmenuFlyoutItemClicked;

        menuItemSetupConnection = new MenuFlyoutItem
        {
            ClassId = "menuItemSetupConnection",
            Text = _i18n.GetString2(LanguageKeys.crafting_new_connection_setup_connection, "Setup connection"),
        };
        menuItemSetupConnection.Clicked += TopmenuFlyoutItemClicked;

        menuItemMachineInfo = new MenuFlyoutItem
        {
            ClassId = "menuItemMachineInfo",
            Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_machine_information, "Machine Information"),
        };
        menuItemMachineInfo.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(IsMachineListAvailabe)));
        menuItemMachineInfo.Clicked += TopmenuFlyoutItemClicked;
		menuItemMachineInfo.KeyboardAccelerators.Add(
			new KeyboardAccelerator
			{
				Modifiers = GetModifier(),
				Key = "I"
			}
		);
        menuItemLanguageSettings = new MenuFlyoutItem
        {
            ClassId = "menuItemLanguage",
            Text = "Select Language",
        };
        menuItemLanguageSettings.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(IsMachineListAvailabe)));
        menuItemLanguageSettings.Clicked += TopmenuFlyoutItemClicked;

        menuItemUpdateFirmware = new MenuFlyoutItem
        {
            ClassId = "menuItemUpdateFirmware",
            Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_update_firmware, "Update FirmWare"),
        };
        menuItemUpdateFirmware.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(IsMachineListAvailabe)));
        menuItemUpdateFirmware.Clicked += TopmenuFlyoutItemClicked;

        menuSubItemOutput.Add(menuItemManageMachines);
        menuSubItemOutput.Add(menuItemSetupConnection);
        menuSubItemOutput.Add(menuItemMachineInfo);
        menuSubItemOutput.Add(menuItemUpdateFirmware);
		menuSubItemOutput.Add(menuItemLanguageSettings);

        Preferences.Get("HasElements", false);

		menuItemSendToMachine = new MenuFlyoutItem
		{
			ClassId = "menuItemSendToMachine",
			Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_button_send_to_machine, "Send to Machine"),

		};
		// Only the binding sets IsEnabled: a value assigned directly would hold the item at it.
		menuItemSendToMachine.SetBinding(MenuItem.IsEnabledProperty, new Binding(nameof(CanSendtoMachine)));
		menuItemSendToMachine.Clicked += TopmenuFlyoutItemClicked;

		menuOutput.Add(menuItemSendToMachine);
		menuOutput.Add(menuSubItemOutput);

        #endregion

        #region Window
        menuWindow = new MenuBarItem
        {
            Text = "Window",
        };

        #endregion

        #region Help
        menuHelp = new MenuBarItem
        {
            Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_help, "Help") + "\u200B"
        };

        menuItemVisitWeb = new MenuFlyoutItem
        {
            ClassId = "menuItemVisitWeb",
            Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_visit_quasabex_com, "Visit www.sewingbrand.example"),
        };
        menuItemVisitWeb.Clicked += TopmenuFlyoutItemClicked;


        menuItemCheckFoUpdates = new MenuFlyoutItem
        {
            ClassId = "menuItemCheckFoUpdates",
            Text = _i18n.GetString2(LanguageKeys.crafting_about_check_for_updates, "Check for updates"),
        };
        menuItemCheckFoUpdates.Clicked += TopmenuFlyoutItemClicked;

        menuHelp.Add(menuItemVisitWeb);
        menuHelp.Add(new MenuFlyoutSeparator());
        menuHelp.Add(menuItemCheckFoUpdates);

        #endregion
    }
}
