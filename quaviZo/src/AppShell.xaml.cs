/*
 * Builds the Shell's desktop menu bar and rebuilds it after every navigation to suit the route now
 * shown. OnNavigated reads the route string and sets home, project, machine-canvas and module
 * flags. It then queues UpdateMenuVisibility on the main thread, which empties the bar with
 * ClearAllMenus and calls the Create methods that route needs; each of these adds a fresh
 * MenuBarItem and keeps it in a field. Items that carry a ClassId and a Clicked handler report
 * clicks as a MenuItemMessage through WeakReferenceMessenger, and items built with a binding path
 * take IsEnabled from a property on their binding context. Back-button presses are tracked across
 * OnBackButtonPressed, OnNavigating and OnNavigated, so the navigation interceptor learns when a
 * pop came from that button.
 */
using System.Threading.Tasks;
using quasaBex.App.Shared.MessageMenuItems;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.ViewModels;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Views;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.ViewModels;
using quaviZo.Services;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.ApplicationModel;
using quasaBex.Monitor.Views;
using quaviZo.Views;
using System.Text.Json;
using System.Threading;
namespace quaviZo
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Receives every completed navigation in OnNavigated, plus a HandlePopFromBackButton call
        /// for pops that the back button started.
        /// </summary>
        private readonly INavigationInterceptor _interceptor;
        /// <summary>
        /// Used for the settings and user-settings navigations, and to tell whether the stack is at
        /// its root when the back button is pressed.
        /// </summary>
        private readonly INavigationService _navigation;
        private MenuBarItem menuApplication;
        private MenuFlyoutItem menuItemSignOut;
        private readonly II18n _i18n;
        /// <summary>
        /// Each menu field holds the MenuBarItem most recently built by its Create method; a
        /// rebuild replaces it with a new instance rather than reusing the old one.
        /// </summary>
        private MenuBarItem fileMenu;
        private MenuBarItem editMenu;
        private MenuBarItem objectMenu;
        private MenuBarItem viewMenu;
        private MenuBarItem menuOutput;
        private MenuBarItem menuWindow;
        private MenuBarItem menuHelp;

        /// <summary>
        /// The order matters: the services are stored before InitializeComponent, and the messenger
        /// handler is registered last, so a sign-out message can only arrive once _navigation is
        /// set.
        /// </summary>
        public AppShell(INavigationInterceptor interceptor, INavigationService navigation , II18n i18)
        {
            _interceptor = interceptor;
            _navigation = navigation;
            _i18n = i18;
            InitializeComponent();
            ResetPreferences();

            // Register for global messages
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                // Every string message sent on the default messenger reaches this handler, but
                // only the exact text menuItemSignOut acts. The navigation task is discarded so
                // the handler returns at once. The weak-reference messenger does not keep the
                // shell alive through this registration.
                if (m == "menuItemSignOut")
                {
                    _= SignOutAsync();
                }
            });

        }



        /// <summary>
        /// Starts the same navigation as the menuItemSignOut message, without waiting for it to
        /// finish.
        /// </summary>
        private void MenuItemSignOut_Clicked(object sender, EventArgs e)
        {
            _= SignOutAsync();
        }

        /// <summary>
        /// Navigates to the route named UserSettingsPage; nameof gives the class name as the route
        /// string. Any exception from the navigation is caught and dropped, so a failure leaves the
        /// current page in place and nothing reaches the caller.
        /// </summary>
        private async System.Threading.Tasks.Task SignOutAsync()
        {
            try
            {
                await _navigation.NavigateAsync(nameof(UserSettingsPage));
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Writes false to four persisted preference keys each time the shell is built, so values
        /// stored in an earlier run do not carry into this one. The method is public, so other code
        /// can also call it.
        /// </summary>
        public void ResetPreferences() {
            Preferences.Set("HasElements", false);
            Preferences.Set("CanGroup", false);
            Preferences.Set("CanUngroup", false);
            Preferences.Set("CanDetach", false);
        }

        /// <summary>
        /// Builds the File menu and appends it to the bar. Only the three Insert items depend on
        /// isHomePage: they are enabled on the home page and send their ClassId through
        /// TopmenuFlyoutItemClicked. Home, Save and Save As are always disabled here and have no
        /// Clicked handler.
        /// </summary>
        private void CreateFileMenu(bool isHomePage)
        {
            // Appends a zero-width space, which does not show on screen but makes the title string
            // differ from the plain localized text; Edit, View and Help do the same, while Object
            // and Output do not.
            fileMenu = new MenuBarItem {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_file, "File", null) + "\u200B"
            };

            var menuHome = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_home, "Home", null) };

            // GetModifier gives Ctrl+H on Windows and Cmd+H on other platforms.
            KeyboardAccelerator homeKeyAccelerator = new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "H"
            };

            menuHome.KeyboardAccelerators.Add(homeKeyAccelerator);

            menuHome.IsEnabled = false;
            fileMenu.Add(menuHome);

            var insert = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_insert, "Insert", null) };

            var add = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_add, "Add", null) };

            var fromDevice = new MenuFlyoutItem { ClassId = "menuItemFromDevice", Text = _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_device, "From Device", null) };
            fromDevice.Clicked += TopmenuFlyoutItemClicked;

            var fromVault = new MenuFlyoutItem { ClassId = "menuItemFromVault", Text = _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_vault, "From Vault", null) };
            fromVault.Clicked += TopmenuFlyoutItemClicked;
            var fromLibrary = new MenuFlyoutItem { ClassId = "menuItemFromLibrary", Text = _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_library, "From Library", null) };
            fromLibrary.Clicked += TopmenuFlyoutItemClicked;

            fromDevice.IsEnabled = isHomePage;
            fromVault.IsEnabled = isHomePage;
            fromLibrary.IsEnabled = isHomePage;

            var save =  new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_save, "Save", null) };

            save.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "S"
            });

            var saveAs = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_save_as, "Save As", null) };

            // GetMultipleModifiers is Ctrl+Shift on every platform, so Save As stays Ctrl+Shift+s
            // even where Save is Cmd+S.
            saveAs.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "s"
            });
            saveAs.IsEnabled = false;


            

            insert.Add(fromDevice);
            insert.Add(fromVault);
            insert.Add(fromLibrary);

            save.IsEnabled = false;


            // The Add calls set the shown order: Home, a separator, the Insert submenu, a
            // separator, Save, then Save As.
            fileMenu.Add(new MenuFlyoutSeparator());
            fileMenu.Add(insert);
            fileMenu.Add(new MenuFlyoutSeparator());

            fileMenu.Add(save);

            fileMenu.Add(saveAs);

            MenuBarItems.Add(fileMenu);


        }

        

        /// <summary>
        /// Builds the Edit menu. Undo, Redo, the clipboard items, Duplicate and Delete are always
        /// disabled and have no handler. The move, select and box-select items are enabled only
        /// when isCraftingProjectPage is true, and each sends its ClassId on click, so a receiver
        /// tells them apart by ClassId alone.
        /// </summary>
        private void CreateEditMenu(bool isHomePage, bool isCraftingProjectPage) {

            editMenu = new MenuBarItem {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_edit, "Edit", null) + "\u200B"
            };

            var undo = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_undo, "Undo", null) };

            undo.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "Z"
            });

            undo.IsEnabled = false;
            editMenu.Add(undo);

            var redo = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_tooltip_redo, "Redo", null) };

            // Redo shares the key Z with Undo and differs only by the added Shift from
            // GetMultipleModifiers.
            redo.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "Z"
            });

            redo.IsEnabled = false;
            editMenu.Add(redo);
            editMenu.Add(new MenuFlyoutSeparator());

            var cut = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_cut, "Cut", null) };

            cut.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "X"
            });

            cut.IsEnabled = false;
            editMenu.Add(cut);


            var copy = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_copy, "Copy", null) };

            copy.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "C"
            });

            copy.IsEnabled = false;
            editMenu.Add(copy);

            var paste = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_paste, "Paste", null) };

            paste.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "V"
            });


            paste.IsEnabled = false;
            editMenu.Add(paste);

            var duplicate = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_lable_duplicate, "Duplicate", null) };

            duplicate.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "D"
            });

            
            duplicate.IsEnabled = false;
            editMenu.Add(duplicate);

            var delete = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_delete, "Delete", null) };

            // The key is the backspace character, so the shortcut is the platform modifier plus
            // Backspace.
            delete.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "\b"
            });

            delete.IsEnabled = false;
            editMenu.Add(delete);

            var moveUp = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.crafting_project_move_up, "Move Up", null), ClassId = "menuItemUp" };
            // The four move items use the arrow characters with no modifier, so the bare arrow key
            // is the shortcut.
            moveUp.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = KeyboardAcceleratorModifiers.None,
                Key = "↑"
            });
            moveUp.IsEnabled = isCraftingProjectPage ? true : false;
            moveUp.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveUp);



            var moveDown = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.crafting_project_move_down, "Move Down", null), ClassId = "menuItemDown" };
            moveDown.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = KeyboardAcceleratorModifiers.None,
                Key = "↓"
            });

            moveDown.IsEnabled = isCraftingProjectPage ? true : false;
            moveDown.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveDown);


            var moveRight = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.crafting_project_move_right, "Move Right", null), ClassId = "menuItemRight" };
            moveRight.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = KeyboardAcceleratorModifiers.None,
                Key = "→"
            });

            
            moveRight.IsEnabled = isCraftingProjectPage ? true : false;
            moveRight.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveRight);

            var moveLeft = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.crafting_project_move_left, "Move Left", null), ClassId = "menuItemLeft" };
            moveLeft.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = KeyboardAcceleratorModifiers.None,
                Key = "←"
            });
         
            
            moveLeft.IsEnabled = isCraftingProjectPage ? true : false;
            moveLeft.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(moveLeft);

            editMenu.Add(new MenuFlyoutSeparator());

            var multipleSelect = new MenuFlyoutItem { ClassId = "menuItemMultipleSelect", Text = _i18n.GetString2(LanguageKeys.common_tooltip_multiple_select, "Multiple Select", null) };

            multipleSelect.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "M"
            });

            multipleSelect.IsEnabled = isCraftingProjectPage ? true : false;
            multipleSelect.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(multipleSelect);

            var menuEditSelectAll = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_select_all, "Select All", null), ClassId = "menuItemSelectAll" };
            menuEditSelectAll.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "A"
            });

            
            menuEditSelectAll.IsEnabled = isCraftingProjectPage ? true : false;
            menuEditSelectAll.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(menuEditSelectAll);

  
            var menuEditSelectNone = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_select_none, "Select None", null), ClassId = "menuItemSelectNone" };
            // Select None and Select All both use A; Select None adds Shift through
            // GetMultipleModifiers.
            menuEditSelectNone.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "A"
            });

            
            menuEditSelectNone.IsEnabled = isCraftingProjectPage ? true : false;
            menuEditSelectNone.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(menuEditSelectNone);

            var boxSelect = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_select_box_select, "Box Select", null), ClassId = "menuItemBoxSelect" };

            boxSelect.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "B"
            });

        
            boxSelect.IsEnabled = isCraftingProjectPage ? true : false;
            boxSelect.Clicked += TopmenuFlyoutItemClicked;
            editMenu.Add(boxSelect);

          
            editMenu.Add(new MenuFlyoutSeparator());
             

            MenuBarItems.Add(editMenu);
        }

        /// <summary>
        /// Builds the Object menu. An item made with a binding path follows that property, such as
        /// CanGroup, CanAttach, HasSelection or CanAlignDesign. An item made without one is fixed
        /// disabled, as are the Add, Align and Arrange submenus.
        /// </summary>
        private void CreateObjectMenu(bool isHomePage) {

            objectMenu = new MenuBarItem {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_object, "Object", null)
            };
            MenuBarItems.Remove(objectMenu);
            var add = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_add, "Add", null) };

            // These five Add items have no binding path, so CreateMenuItem already leaves them
            // disabled; they stay disabled whatever the route.
            var lettering = CreateMenuItem("menuItemLettering", LanguageKeys.common_label_lettering, "Lettering");
            var sampleDesign = CreateMenuItem("menuItemSampleDesign", LanguageKeys.common_label_menu_group_item_sample_design, "Sample Design");
            var basicShape = CreateMenuItem("menuItemBasicShape", LanguageKeys.common_label_basic_shape, "Basic Shape");
            var verticalLine = CreateMenuItem("menuItemVerticalLine", LanguageKeys.common_label_menu_group_item_vertical_line, "Vertical Line");
            var horizontalLine = CreateMenuItem("menuItemHorizontalLine", LanguageKeys.common_label_menu_group_item_horizontal_line, "Horizontal Line");

            lettering.IsEnabled = false;
            sampleDesign.IsEnabled = false;
            basicShape.IsEnabled = false;
            verticalLine.IsEnabled = false;
            horizontalLine.IsEnabled = false;

            add.Add(lettering);
            add.Add(sampleDesign);
            add.Add(basicShape);
            add.Add(verticalLine);
            add.Add(horizontalLine);


            // When a binding path is passed, IsEnabled is bound to that property on the shell's
            // binding context, and the item is disabled until that property reads true; such an
            // item is not given an IsEnabled value below, which would hold it disabled.
            var group = CreateMenuItem("menuItemGroup", LanguageKeys.common_label_group, "Group", "CanGroup");

            var ungroup = CreateMenuItem("menuItemUnGroup", LanguageKeys.common_label_ungroup, "UnGroup", "CanUngroup");
            ungroup.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier()  ,
                Key = "U"
            });

            // Attach and Detach follow the CanAttach and CanDetachDesign properties of the binding
            // context, each independently of the other.
            var attach = CreateMenuItem("menuItemAttach", LanguageKeys.crafting_panel_edit_attach_title, "Attach", "CanAttach");
            var detach = CreateMenuItem("menuItemDetach", LanguageKeys.crafting_panel_edit_attach_detach, "Detach", "CanDetachDesign");
            var hide = CreateMenuItem("menuItemHide", LanguageKeys.common_label_menu_group_item_hide, "Hide", "HasSelection");
            var showAll = CreateMenuItem("menuItemShowAll", LanguageKeys.common_label_menu_group_item_show_all, "Show All");
            var lockItem = CreateMenuItem("menuItemLock", LanguageKeys.common_label_menu_group_item_lock, "Lock", "HasSelection");
            lockItem.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "L"
            });
            var unlockAll = CreateMenuItem("menuItemUnlockAll", LanguageKeys.common_label_menu_group_item_unlock_all, "Unlock All");
           
            // All eight align items bind to CanAlignDesign, so they are enabled and disabled
            // together.
            var align = new MenuFlyoutSubItem {Text= _i18n.GetString2(LanguageKeys.common_label_menu_group_item_align, "Align", null) };
            align.Add(CreateMenuItem("menuItemHzlAlnLeft", LanguageKeys.common_label_menu_group_item_horizontal_align_left, "Horizontal Align Left", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemHzlAlnCenter", LanguageKeys.common_label_menu_group_item_horizontal_align_center, "Horizontal Align Center", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemHzlAlnRight", LanguageKeys.common_label_menu_group_item_horizontal_align_right, "Horizontal Align Right", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemHzlDistribute", LanguageKeys.common_label_menu_group_item_horizontally_distribute, "Horizontally Distribute", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemVtlAlnTop", LanguageKeys.common_label_menu_group_item_vertical_align_top, "Vertical Align Top", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemVtlAlnCenter", LanguageKeys.common_label_menu_group_item_vertical_align_center, "Vertical Align Center", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemVtlAlnBottom", LanguageKeys.common_label_menu_group_item_vertical_align_bottom, "Vertical Align Bottom", "CanAlignDesign"));
            align.Add(CreateMenuItem("menuItemVtlDistribute", LanguageKeys.common_label_menu_group_item_vertically_distribute, "Vertically Distribute", "CanAlignDesign"));

            var arrange = new MenuFlyoutSubItem { Text=_i18n.GetString2(LanguageKeys.common_label_menu_group_item_arrange, "Arrange", null)};

            arrange.Add(CreateMenuItem("menuItemMoveToFront", LanguageKeys.common_label_menu_group_item_move_to_front, "Move to Front", "HasSelection"));
            arrange.Add(CreateMenuItem("menuItemMoveForward", LanguageKeys.common_label_menu_group_item_move_forward, "Move Forward", "HasSelection"));
            arrange.Add(CreateMenuItem("menuItemMoveBackward", LanguageKeys.common_label_menu_group_item_move_backward, "Move Backward", "HasSelection"));
            arrange.Add(CreateMenuItem("menuItemMoveToBack", LanguageKeys.common_label_menu_group_item_move_to_back, "Move to Back", "HasSelection"));

            var weld = CreateMenuItem("menuItemWeld", LanguageKeys.crafting_machine_toolbar_weld, "Weld", "CanWeldDesign");
            weld.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "W"
            });
            var makeHoles = CreateMenuItem("menuItemMakeHoles", LanguageKeys.crafting_machine_toolbar_make_holes, "Make Holes", "CanCombineDesign");
            var undoHoles = CreateMenuItem("menuItemUndoHoles", LanguageKeys.crafting_machine_toolbar_undo_holes, "Undo Holes", "CanUnCombineDesign");

            var addborder = CreateMenuItem("menuItemAddBorder", LanguageKeys.crafting_project_path_label_add_border, "Add Border", "HasSelection");

          

            objectMenu.Add(add);
            add.IsEnabled = false;
            showAll.IsEnabled = false;
            unlockAll.IsEnabled = false;
            // The Align and Arrange submenus are disabled here regardless of the bindings on their
            // child items.
            align.IsEnabled = false;
            arrange.IsEnabled = false;
            add.IsEnabled = false;
          


            // The Add calls set the shown order: Add, then group and attach items, visibility and
            // lock items, then Align, Arrange and the weld and hole items, and finally Add Border,
            // with separators between the groups.
            objectMenu.Add(new MenuFlyoutSeparator());
            objectMenu.Add(group);
            objectMenu.Add(ungroup);
            objectMenu.Add(attach);
            objectMenu.Add(detach);
            objectMenu.Add(new MenuFlyoutSeparator());
            objectMenu.Add(hide);
            objectMenu.Add(showAll);
            objectMenu.Add(lockItem);
            objectMenu.Add(unlockAll);
            objectMenu.Add(new MenuFlyoutSeparator());
            objectMenu.Add(align);
            objectMenu.Add(arrange);
            objectMenu.Add(weld);
            objectMenu.Add(makeHoles);
            objectMenu.Add(undoHoles);
            objectMenu.Add(new MenuFlyoutSeparator());
            objectMenu.Add(addborder);
            MenuBarItems.Add(objectMenu);

        }


        /// <summary>
        /// Builds the View menu with every entry disabled and no Clicked handler; isHomePage
        /// changes none of them. The Grid Size submenu lists 5 mm, 10 mm, 1/4 inch, 1/2 inch and 1
        /// inch in that order.
        /// </summary>
        private void CreateViewMenu(bool isHomePage) {

            viewMenu = new MenuBarItem {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_view, "View", null) + "\u200B"
            };

            var canvasColor = new MenuFlyoutItem { ClassId = "menuItemCanvasColor", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_canvas_color, "Canvas Color", null) };
            canvasColor.IsEnabled=false;
            var gridColor = new MenuFlyoutItem { ClassId = "menuItemGridColor", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_color, "Grid Color", null) };
            gridColor.IsEnabled=false;

            var gridSize = new MenuFlyoutSubItem {Text=_i18n.GetString2(LanguageKeys.common_label_menu_group_item_grid_size, "Grid Size", null) };
            var fivemm = new MenuFlyoutItem { ClassId = "menuItemFivemm", Text =_i18n.GetString2(LanguageKeys.common_label_menu_group_item_5_mm, "5 mm", null) };
            fivemm.IsEnabled=false;
            var tenmm = new MenuFlyoutItem { ClassId = "menuItemTenmm", Text =_i18n.GetString2(LanguageKeys.common_label_menu_group_item_10_mm, "10 mm", null) };
            tenmm.IsEnabled=false;
            var oneFourthInch = new MenuFlyoutItem { ClassId = "menuItemQuarterInch", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_quarter_inch, "1/4 inch", null) };
            oneFourthInch.IsEnabled=false;
            var halfInch = new MenuFlyoutItem { ClassId = "menuItemHalfInch", Text =_i18n.GetString2(LanguageKeys.common_label_menu_group_item_half_inch, "1/2 inch", null) };
            halfInch.IsEnabled=false;
            var oneInch = new MenuFlyoutItem { ClassId = "menuItemOneInch", Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_1_inch, "1 inch", null)  };
            oneInch.IsEnabled=false;
            gridSize.Add(fivemm);
            gridSize.Add(tenmm);
            gridSize.Add(oneFourthInch);
            gridSize.Add(halfInch);
            gridSize.Add(oneInch);

            
            var hideToolbox = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.crafting_project_view_panel_label_hide_ruler, "Hide Ruler", null) };
            hideToolbox.IsEnabled=false;
            hideToolbox.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "R"
            });

            var hideGrid = new MenuFlyoutItem { Text = "Hide Grid" } ;
            hideGrid.IsEnabled=false;

            hideGrid.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "G"
            });

            var zoomIn = new MenuFlyoutItem {Text=_i18n.GetString2(LanguageKeys.common_tooltip_zoom_in, "Zoom In", null) };
            zoomIn.IsEnabled=false;
            // Zoom In and Zoom Out use Ctrl+Shift on every platform; the two zoom-to entries use
            // the platform modifier with 9 and 0.
            zoomIn.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "+"
            });

            var zoomOut = new MenuFlyoutItem { Text =_i18n.GetString2(LanguageKeys.common_tooltip_zoom_out, "Zoom Out", null) };
            zoomOut.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetMultipleModifiers(),
                Key = "-"
            });

            zoomOut.IsEnabled=false;

            var zoomToCanvas = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_canvas, "Zoom to Canvas", null) };

            zoomToCanvas.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                Modifiers = GetModifier(),
                Key = "9"
            });

            zoomToCanvas.IsEnabled=false;

            var zoomToSelection = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.common_label_zoom_to_selection, "Zoom to Selection", null) };

            zoomToSelection.KeyboardAccelerators.Add(new KeyboardAccelerator
            {
                 Modifiers = GetModifier(),
                Key = "0"
            });
           
            zoomToSelection.IsEnabled=false;

            viewMenu.Add(canvasColor);
            viewMenu.Add(gridColor);
            viewMenu.Add(new MenuFlyoutSeparator());
            viewMenu.Add(gridSize);
            viewMenu.Add(new MenuFlyoutSeparator());
            viewMenu.Add(hideToolbox);
            viewMenu.Add(hideGrid);
            viewMenu.Add(new MenuFlyoutSeparator());
            viewMenu.Add(zoomIn);
            viewMenu.Add(zoomOut);
            viewMenu.Add(zoomToCanvas);
            viewMenu.Add(zoomToSelection);

            MenuBarItems.Add(viewMenu);


        }

        /// <summary>
        /// Builds the Output menu, with Send to Machine first and the Machine Settings submenu
        /// after it. Manage Machines and Setup Connection are enabled only on the home page and
        /// send their ClassId on click. Machine Information and Select Language are always
        /// disabled. Update Firmware and Send to Machine follow the IsMachineListAvailable and
        /// CanSendToMachine bindings.
        /// </summary>
        private void CreateOutputMenu(bool isHomePage)
        {
            menuOutput = new MenuBarItem { Text =_i18n.GetString2(LanguageKeys.common_label_menu_group_output, "Output", null) };
 
            var machinemenu = new MenuFlyoutSubItem { Text = _i18n.GetString2(LanguageKeys.emb_machine_settings, "Machine Settings", null) };
            var settingsMenu = new MenuFlyoutItem { ClassId = "menuItemManageMachines", Text = _i18n.GetString2(LanguageKeys.crafting_output_panel_manage_machines, "Manage Machines", null) };
            settingsMenu.IsEnabled = isHomePage;
            settingsMenu.Clicked += TopmenuFlyoutItemClicked;

            var connectionsetupmenu = new MenuFlyoutItem { ClassId = "menuItemSetupConnection", Text = _i18n.GetString2(LanguageKeys.crafting_output_panel_connection_setup, "Setup Connection", null) };
            connectionsetupmenu.IsEnabled = isHomePage;
            connectionsetupmenu.Clicked += TopmenuFlyoutItemClicked;

            //machine info
            var machineinfo = new MenuFlyoutItem { ClassId = "menuItemMachineInfo",Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_machine_information, "Machine Information", null) };
            machineinfo.IsEnabled = false;

            var MachineSettingsLanguagemenu = new MenuFlyoutItem {ClassId= "menuItemLanguage", Text = _i18n.GetString2(LanguageKeys.emb_select_language, "Select Language", null)};
            MachineSettingsLanguagemenu.IsEnabled=false;

            var MachineSettingsUpdateFirmwaremenu = new MenuFlyoutItem {ClassId= "menuItemUpdateFirmware", Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_update_firmware, "Update Firmware", null) };
            // The binding's fallback gives the starting value false until the binding supplies one;
            // an IsEnabled value set directly would hold the item disabled for good.
            MachineSettingsUpdateFirmwaremenu.SetBinding(MenuItem.IsEnabledProperty, new Microsoft.Maui.Controls.Binding("IsMachineListAvailable") { FallbackValue = false });

            var SendToMachineItemmenu = new MenuFlyoutItem { ClassId = "menuItemSendToMachine", Text = _i18n.GetString2(LanguageKeys.crafting_project_output_panel_button_send_to_machine, "Send to Machine", null) };
            SendToMachineItemmenu.SetBinding(MenuItem.IsEnabledProperty, new Microsoft.Maui.Controls.Binding("CanSendToMachine") { FallbackValue = false });

            machinemenu.Add(settingsMenu);
            machinemenu.Add(connectionsetupmenu);
            machinemenu.Add(machineinfo);
            machinemenu.Add(MachineSettingsUpdateFirmwaremenu);
            // The submenu order is Manage Machines, Setup Connection, Machine Information, Update
            // Firmware, then Select Language.
            machinemenu.Add(MachineSettingsLanguagemenu);

            menuOutput.Add(SendToMachineItemmenu);
            menuOutput.Add(machinemenu);
  
            MenuBarItems.Add(menuOutput);
        }

        /// <summary>
        /// Adds a Window menu heading with no items and keeps it in menuWindow so ClearAllMenus can
        /// find it.
        /// </summary>
        private void CreateWindowMenu()
        {
            menuWindow = new MenuBarItem { Text = "Window" };

            MenuBarItems.Add(menuWindow);

        }

        /// <summary>
        /// Builds the Help menu with one web-link item. isCraftingModule chooses the link and the
        /// handler: true uses HelpMenuClicked and false uses QuasaBexHelpMenuClicked. Both items
        /// share the ClassId menuItemVisitWeb, but each opens its link directly instead of sending
        /// a MenuItemMessage.
        /// </summary>
        private void CreateHelpMenu(bool isCraftingModule) {

            menuHelp = new MenuBarItem {
                Text = _i18n.GetString2(LanguageKeys.common_label_menu_group_help, "Help", null) + "\u200B"
            };

            if (isCraftingModule)
            {

                var helpsubmenu = new MenuFlyoutItem { ClassId = "menuItemVisitWeb", Text = "Visit www.sewbrand.example" };
                helpsubmenu.Clicked += HelpMenuClicked;

                menuHelp.Add(helpsubmenu);

                MenuBarItems.Add(menuHelp);
            }
            else {

                var helpMenu2 = new MenuFlyoutItem { ClassId = "menuItemVisitWeb", Text = "Visit www.craftsite.example" };
                helpMenu2.Clicked += QuasaBexHelpMenuClicked;

                menuHelp.Add(helpMenu2);

                MenuBarItems.Add(menuHelp);
            }
           
        }

        /// <summary>
        /// Opens the link through the MAUI Launcher. The returned task is not awaited, so the click
        /// handler returns before the launch completes.
        /// </summary>
        private void QuasaBexHelpMenuClicked(object sender, EventArgs e)
        {
            Launcher.Default.OpenAsync(new Uri("https://www.craftsite.example"));
        }

        /// <summary>
        /// Returns Ctrl on WinUI and Cmd on every other platform; used for the single-modifier
        /// shortcuts.
        /// </summary>
        private KeyboardAcceleratorModifiers GetModifier()
        {
            return DeviceInfo.Platform == DevicePlatform.WinUI ?
               KeyboardAcceleratorModifiers.Ctrl :
               KeyboardAcceleratorModifiers.Cmd;
        }

        /// <summary>
        /// Always returns Ctrl plus Shift with no platform check, so these shortcuts do not switch
        /// to Cmd on non-Windows platforms.
        /// </summary>
        private KeyboardAcceleratorModifiers GetMultipleModifiers()
        {
            return KeyboardAcceleratorModifiers.Ctrl | KeyboardAcceleratorModifiers.Shift;
        }

        /// <summary>
        /// Identifies the clicked item by comparing its displayed text with the localized From
        /// Device label, so a match needs the same GetString2 result that built the item. Only that
        /// case writes a console line.
        /// </summary>
        private void OnInsertSubMenuClicked(object sender, EventArgs e)
        {
            
                if (sender is MenuFlyoutItem item)
                {
                string localFile= _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_device, "From Device", null);
                string vaultFile = _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_vault, "From Vault", null);
                string libraryFile = _i18n.GetString2(LanguageKeys.common_toolbar_label_insert_from_library, "From Library", null);

                if (item.Text == localFile)
                    {
                        Console.WriteLine("From device");
                    }
            }
        }

        /// <summary>
        /// Uses the same launch pattern as QuasaBexHelpMenuClicked, for the link shown when the
        /// route is inside the crafting module.
        /// </summary>
        private void HelpMenuClicked(object sender, EventArgs e)
        {
            Launcher.Default.OpenAsync(new Uri("https://help.sewbrand.example/en-US/articles/our-crafting-and-cutting-family-112580"));
        }

        /// <summary>
        /// Starts OnSettings without awaiting it.
        /// </summary>
        private void MenuItemSettings_Clicked(object sender, EventArgs e)
        {
          _=  OnSettings();
        }

        /// <summary>
        /// Navigates to the SettingsPage route. Exceptions are caught and discarded, so a failed
        /// navigation leaves the current page shown.
        /// </summary>
        private async System.Threading.Tasks.Task OnSettings()
        {
            try
            {
                await _navigation.NavigateAsync(nameof(SettingsPage));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared handler for every item given a Clicked subscription in the Create methods. It
        /// forwards only the ClassId, so a receiver must act on ClassId and cannot see the item's
        /// text or enabled state.
        /// </summary>
        private void TopmenuFlyoutItemClicked(object sender, EventArgs e)
        {
            // Check if the sender is a MenuFlyoutItem
            if (sender is MenuFlyoutItem menuItem)
            {
                // Send a message with the ClassId of the clicked item
                WeakReferenceMessenger.Default.Send(new MenuItemMessage { ClassId = menuItem.ClassId });
            }
        }

        /// <summary>
        /// Creates a flyout item with the given ClassId and localized text, not yet in any menu and
        /// without a Clicked handler; the caller adds accelerators and places it. With a null or
        /// empty binding path the item is fixed disabled.
        /// </summary>
        private MenuFlyoutItem CreateMenuItem(string classId, LanguageKeys key, string hint, string bindingPath = null)
        {
            var menuItem = new MenuFlyoutItem
            {
                ClassId = classId,
                Text = _i18n.GetString2(key, hint, null)
            };

            // A bound item starts disabled through the binding's fallback: an IsEnabled value set
            // directly would hold the item at it, and the binding could never enable it.
            if (!string.IsNullOrEmpty(bindingPath))
            {
                menuItem.SetBinding(MenuItem.IsEnabledProperty, new Microsoft.Maui.Controls.Binding(bindingPath) { FallbackValue = false });
            }
            else
            {
                menuItem.IsEnabled = false;
            }
            return menuItem;
        }

        /// <summary>
        /// True only while OnBackButtonPressed is inside its call to the base method. OnNavigating
        /// copies it, so a navigation begun during that call is recorded as driven by the back
        /// button.
        /// </summary>
        bool _isInBackButtonPressed;
        protected override bool OnBackButtonPressed()
        {
            // At the root the press is reported as handled, so the shell does nothing further with
            // it and no navigation starts.
            if (_navigation.IsAtRoot)
                return true;
            try
            {
                _isInBackButtonPressed = true;

                // Checks whether the interceptor is also a navigation service; if it is not, no
                // stack dump is made.
                if (_interceptor is INavigationService navigationService)
                {
                    // Log the current stack state for debugging
                    navigationService.DebugNavigationStack();
                }

                return base.OnBackButtonPressed();
            }
            finally
            {
                // Resetting in finally means an exception from the base call cannot leave the flag
                // set and mark a later, unrelated navigation as a back-button pop.
                _isInBackButtonPressed = false;
            }
        }

        /// <summary>
        /// Set on every OnNavigating and read in OnNavigated; the next navigation overwrites it,
        /// since nothing clears it after use.
        /// </summary>
        bool _popNavigationIsFromBackButton = false;
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            _popNavigationIsFromBackButton = _isInBackButtonPressed;

            base.OnNavigating(args);
        }

        /// <summary>
        /// Declared async void because it overrides a void method, so its caller does not await the
        /// interceptor calls. The steps run in this order: flags from the route, a menu rebuild
        /// queued on the main thread, base handling, the back-button pop call, then OnNavigatedTo
        /// with the current page's binding context, or null when there is no current page.
        /// </summary>
        protected override async void OnNavigated(ShellNavigatedEventArgs args)
        {
            var navigationType = GetNavigationType(args.Source);
            var location = args.Current.Location.ToString();
            Console.WriteLine(location);
            bool isHomePage = false, isCraftingMachinePage = false, isCraftingProjectPage = false, isCraftingModule = false;

            // Both the route nested under SewnetHomePage and the direct route count as the crafting
            // module; only the exact home route counts as home.
            if (location.Contains("//DummyRootPage/SewnetHomePage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase) ||
                location.Contains("//DummyRootPage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase))
            {
                // Only an exact match counts as home. For example,
                // //DummyRootPage/SewnetHomePage/CraftingMachineHomePage gives true, but adding
                // /CraftingMachineVaultPage gives false even though the module flag stays true.
                isHomePage = location.Equals("//DummyRootPage/SewnetHomePage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase);
                isCraftingMachinePage = location.Contains("CraftingMachineCanvasPage", StringComparison.OrdinalIgnoreCase);
                // This is a substring test, so a segment containing CraftingProject at any depth
                // sets the flag.
                isCraftingProjectPage = location.Contains("CraftingProject", StringComparison.OrdinalIgnoreCase);
                isCraftingModule = true;
            }

            // The rebuild is queued rather than run inline, so it may happen after this method
            // moves on; it uses the flag values and location captured here.
            MainThread.BeginInvokeOnMainThread(() => UpdateMenuVisibility(isHomePage, isCraftingMachinePage, isCraftingProjectPage, location, isCraftingModule));

            base.OnNavigated(args);

            // Uses the flag copied in OnNavigating. A pop not started by the back button, or a
            // back-button navigation of another kind, skips this call.
            if ((_popNavigationIsFromBackButton) && (args.Source == ShellNavigationSource.Pop))
                await _interceptor.HandlePopFromBackButton();

            await _interceptor.OnNavigatedTo(CurrentPage?.BindingContext, navigationType);
        }

        

        /// <summary>
        /// Chooses which menus to build from the route. Inside the module, a location ending in
        /// CraftingMachineHomePage gets the full set with home items enabled. One containing
        /// CraftingProject gets the full set with project items enabled, and vault or library pages
        /// get the full set with both off. A route outside the module gets only Window and the
        /// non-crafting Help.
        /// </summary>
        private void UpdateMenuVisibility(bool isHomePage, bool isCraftingMachinePage, bool isCraftingProjectPage, string currentLocation,bool isCraftingModule)
        {
            ClearAllMenus();

            Console.WriteLine(currentLocation);

            if (isCraftingModule)
            {
                // EndsWith with only a string argument is case-sensitive and culture-sensitive,
                // unlike the OrdinalIgnoreCase tests around it, so the casing here must match
                // exactly.
                if (currentLocation.EndsWith("CraftingMachineHomePage"))
                {
                    CreateAllMenus(isHomePage: true, isCraftingProjectPage: isCraftingProjectPage);


                }
                else if (isCraftingProjectPage)
                {
                    CreateAllMenus(isHomePage: false , isCraftingProjectPage:  isCraftingProjectPage);
                }
                else if (currentLocation.EndsWith("SewnetHomePage"))
                {
                    CreateWindowMenu();
                    CreateHelpMenu(isCraftingModule:false);
                }
                else if (!isCraftingMachinePage
                         || currentLocation.Contains("CraftingMachineCanvasPage/", StringComparison.OrdinalIgnoreCase))
                {
                    // Reached when the location is not a machine canvas page, or goes deeper than
                    // one, with a slash after CraftingMachineCanvasPage. A location ending in
                    // CraftingMachineCanvasPage matches none of these branches, so the bar stays
                    // empty.
                    if (currentLocation.EndsWith("CraftingMachineVaultPage", StringComparison.OrdinalIgnoreCase)
                       || currentLocation.EndsWith("CraftingMachineLibraryPage", StringComparison.OrdinalIgnoreCase))
                    {
                        CreateAllMenus(isHomePage: false, isCraftingProjectPage: isCraftingProjectPage);
                    }
                    else if (!IsLastPageAfterSewnetHomeCraftingPage(currentLocation))
                    {
                        // When the segment right after SewnetHomePage/ is CraftingMachineHomePage
                        // and the page is neither vault nor library, nothing is created and the
                        // bar stays empty, as for
                        // //DummyRootPage/SewnetHomePage/CraftingMachineHomePage/OtherPage.
                        CreateWindowMenu();
                        CreateHelpMenu(isCraftingModule: false);


                    }
                }
            }
            else
            {
                CreateWindowMenu();
                CreateHelpMenu(isCraftingModule);
            }



         
        }


        /// <summary>
        /// Returns true when the segment right after the last SewnetHomePage/ is
        /// CraftingMachineHomePage, ignoring case and whatever follows. For example,
        /// //DummyRootPage/SewnetHomePage/CraftingMachineHomePage/X yields that segment and true,
        /// while //DummyRootPage/CraftingMachineHomePage/X has no SewnetHomePage/ and returns
        /// false.
        /// </summary>
        public bool IsLastPageAfterSewnetHomeCraftingPage(string currentLocation)
        {
            // Find the index of "SewnetHomePage/"
            int startIndex = currentLocation.LastIndexOf("SewnetHomePage/", StringComparison.OrdinalIgnoreCase);
            if (startIndex == -1) return false;

            // Adjust for the end of "SewnetHomePage/"
            int pageStart = startIndex + "SewnetHomePage/".Length;

            // Find the next '/' after pageName ends
            int endIndex = currentLocation.IndexOf('/', pageStart);

            // Extract the page name
            string lastSegment = endIndex == -1
                ? currentLocation.Substring(pageStart)
                : currentLocation.Substring(pageStart, endIndex - pageStart);

            return lastSegment.Equals("CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every rebuild starts from an empty bar. Each Create method adds a new MenuBarItem, so
        /// skipping this would stack duplicate menus on each navigation.
        /// </summary>
        private void ClearAllMenus()
        {
            // Clear all menu bar items
            MenuBarItems.Clear();

            // Remove each menu individually
            MenuBarItems.Remove(fileMenu);
            MenuBarItems.Remove(editMenu);
            MenuBarItems.Remove(objectMenu);
            MenuBarItems.Remove(viewMenu);
            MenuBarItems.Remove(menuOutput);
            MenuBarItems.Remove(menuWindow);
            MenuBarItems.Remove(menuHelp);
        }

        /// <summary>
        /// Builds the full bar in a fixed left-to-right order: File, Edit, Object, View, Output,
        /// Window, Help. Help always gets the crafting-module link here, whatever the caller's
        /// route.
        /// </summary>
        private void CreateAllMenus(bool isHomePage, bool isCraftingProjectPage)
        {
            CreateFileMenu(isHomePage);
            CreateEditMenu(isHomePage, isCraftingProjectPage);
            CreateObjectMenu(isHomePage);
            CreateViewMenu(isHomePage);
            CreateOutputMenu(isHomePage);
            CreateWindowMenu();
            CreateHelpMenu(true);
        }

        /// <summary>
        /// Maps the shell's navigation source to the interceptor's NavigationType. Push and insert
        /// become Push; pop, pop-to-root and remove become Pop; a change of shell item, section or
        /// content becomes Replace; any other source becomes None.
        /// </summary>
        private NavigationType GetNavigationType(ShellNavigationSource source)
        {
            return source switch
            {
                ShellNavigationSource.Push
                or ShellNavigationSource.Insert
                    => NavigationType.Push,

                ShellNavigationSource.Pop
                or ShellNavigationSource.PopToRoot
                or ShellNavigationSource.Remove
                    => NavigationType.Pop,

                ShellNavigationSource.ShellItemChanged
                or ShellNavigationSource.ShellSectionChanged
                or ShellNavigationSource.ShellContentChanged
                    => NavigationType.Replace,

                _ => NavigationType.None
            };
        }
    }
}
