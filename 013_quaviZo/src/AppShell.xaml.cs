/*
 * Builds the shell's desktop menu bar again on every navigation and turns menu clicks into
 * navigation calls or messenger messages. When a navigation completes, OnNavigated reads the route
 * string, queues UpdateMenuVisibility on the main thread, and passes the page's binding context to
 * the navigation interceptor. UpdateMenuVisibility empties MenuBarItems and then builds either the
 * full set of Create*Menu menus or only Window and Help, with item enabled states taken from the
 * route flags, from bindings to the binding context, or set to false. OnBackButtonPressed and
 * OnNavigating share two flags, so OnNavigated can tell whether a Pop came from the hardware back
 * button.
 */
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace quaviZo;

public partial class AppShell : Shell
{
    /// <summary>
    /// Receives each completed navigation in OnNavigated, and handles pops that began at the back
    /// button.
    /// </summary>
    private readonly INavigationInterceptor _interceptor;
    /// <summary>
    /// Used for the settings and sign-out page changes and, in OnBackButtonPressed, to block back
    /// at the root.
    /// </summary>
    private readonly INavigationService _navigation;
    private MenuBarItem menuApplication;
    private MenuFlyoutItem menuItemSignOut;
    private readonly II18n _i18n;
    /// <summary>
    /// True only while base.OnBackButtonPressed runs; OnNavigating copies it, so a navigation
    /// started in that window counts as back-button driven.
    /// </summary>
    private bool _isInBackButtonPressed = false;
    /// <summary>
    /// Set in OnNavigating and read in OnNavigated, which only calls HandlePopFromBackButton when
    /// it is true and the source is Pop.
    /// </summary>
    private bool _popNavigationIsFromBackButton;

    /// <summary>
    /// These fields hold the menus built most recently, so ClearAllMenus can remove them before new
    /// ones are created.
    /// </summary>
    private MenuBarItem fileMenu;
    private MenuBarItem editMenu;
    private MenuBarItem objectMenu;
    private MenuBarItem viewMenu;
    private MenuBarItem menuOutput;
    private MenuBarItem menuWindow;
    private MenuBarItem menuHelp;

    public AppShell(INavigationInterceptor interceptor, INavigationService navigation, II18n i18)
    {
        _interceptor = interceptor;
        _navigation = navigation;
        _i18n = i18;

        // InitializeComponent runs first so the XAML-defined shell exists before preferences are
        // reset and the messenger is registered.
        InitializeComponent();

        // The four flags start at false on each shell construction, whatever an earlier session
        // stored.
        ResetPreferences();

        // The shell is the recipient of every string message; only the exact text
        // "menuItemSignOut" has an effect, and any other string is ignored.
        WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
        {
            if (message == "menuItemSignOut")
            {
                // The returned task is not awaited, so the try/catch inside SignOutAsync is what
                // contains navigation errors.
                SignOutAsync();
            }
        }
        );
    }

    void MenuItemSignOut_Clicked(System.Object? sender, System.EventArgs e)
    {
        SignOutAsync();
    }

    /// <summary>
    /// Sign-out goes to the user settings page; any exception from NavigateAsync is caught and
    /// dropped, so the click then has no visible effect.
    /// </summary>
    async Task SignOutAsync()
    {
        try
        {
            await _navigation.NavigateAsync("UserSettingsPage");
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Writes false to four keys in the platform Preferences store; it does not touch the menus or
    /// bindings.
    /// </summary>
    public void ResetPreferences()
    {
        Preferences.Set("HasElements", false);
        Preferences.Set("CanGroup", false);
        Preferences.Set("CanUngroup", false);
        Preferences.Set("CanDetach", false);
    }

    /// <summary>
    /// Builds the File menu and appends it to the bar. Only the Insert entries can be enabled (on
    /// the home page) and they report their ClassId through TopmenuFlyoutItemClicked; Home, Save
    /// and Save As are built disabled.
    /// </summary>
    private void CreateFileMenu(bool isHomePage)
    {
        // A zero-width space is appended, so the title looks like the translation but is not equal
        // to it as a string.
        fileMenu = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.File, "File") + "\u200B"
        };

        // The localized Home entry carries the primary-modifier+H accelerator but is created
        // disabled.
        var menuItemNew = new MenuFlyoutItem { Text = _i18n.GetString2(LanguageKeys.Home, "Home") };
        menuItemNew.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "H" });
        ((MenuFlyoutItem)menuItemNew).IsEnabled = false;
        fileMenu.Add(menuItemNew);

        // Holds the three source items and is added to the File menu between two separators.
        var uploadSubMenu = new MenuFlyoutSubItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Insert, "Insert")
        };

        var insertSubMenu = new MenuFlyoutSubItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Add, "Add")
        };

        // The ClassId is what subscribers receive in the MenuItemMessage, so it must stay in step
        // with the handlers that match on it.
        var menuItemFromDevice = new MenuFlyoutItem
        {
            ClassId = "menuItemFromDevice",
            Text = _i18n.GetString2(LanguageKeys.FromDevice, "From Device")
        };
        menuItemFromDevice.Clicked += TopmenuFlyoutItemClicked;

        var menuItemFromVault = new MenuFlyoutItem
        {
            ClassId = "menuItemFromVault",
            Text = _i18n.GetString2(LanguageKeys.FromVault, "From Vault")
        };
        menuItemFromVault.Clicked += TopmenuFlyoutItemClicked;

        var menuItemFromLibrary = new MenuFlyoutItem
        {
            ClassId = "menuItemFromLibrary",
            Text = _i18n.GetString2(LanguageKeys.FromLibrary, "From Library")
        };
        menuItemFromLibrary.Clicked += TopmenuFlyoutItemClicked;

        // For example, navigating to the crafting home route gives isHomePage true and all three
        // items are clickable; on a project page all three are disabled.
        menuItemFromDevice.IsEnabled = isHomePage;
        menuItemFromVault.IsEnabled = isHomePage;
        menuItemFromLibrary.IsEnabled = isHomePage;

        var menuItemSave = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Save, "Save")
        };
        menuItemSave.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "S" });

        var menuItemSaveAs = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SaveAs, "Save As")
        };
        // Save As uses the Shift+Cmd pair from GetMultipleModifiers with the key "s".
        menuItemSaveAs.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "s" });
        menuItemSaveAs.IsEnabled = false;

        uploadSubMenu.Add(menuItemFromDevice);
        uploadSubMenu.Add(menuItemFromVault);
        uploadSubMenu.Add(menuItemFromLibrary);

        ((MenuFlyoutItem)menuItemSave).IsEnabled = false;

        fileMenu.Add(new MenuFlyoutSeparator());

        fileMenu.Add(uploadSubMenu);

        fileMenu.Add(new MenuFlyoutSeparator());

        fileMenu.Add(menuItemSave);
        fileMenu.Add(menuItemSaveAs);

        this.MenuBarItems.Add(fileMenu);
    }
    /// <summary>
    /// Builds the Edit menu. Undo through Delete are always disabled; the move and selection items
    /// are enabled only on a crafting project page and send their ClassId through
    /// TopmenuFlyoutItemClicked.
    /// </summary>
    private void CreateEditMenu(bool isHomePage, bool isCraftingProjectPage)
    {
        editMenu = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Edit, "Edit") + "\u200B"
        };

        var menuItemUndo = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Undo, "Undo")
        };
        menuItemUndo.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "Z" });
        ((MenuFlyoutItem)menuItemUndo).IsEnabled = false;

        var menuItemRedo = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Redo, "Redo")
        };
        menuItemRedo.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "Z" });
        ((MenuFlyoutItem)menuItemRedo).IsEnabled = false;

        var menuItemCut = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Cut, "Cut")
        };
        menuItemCut.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "X" });
        ((MenuFlyoutItem)menuItemCut).IsEnabled = false;

        var menuItemCopy = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Copy, "Copy")
        };
        menuItemCopy.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "C" });
        ((MenuFlyoutItem)menuItemCopy).IsEnabled = false;

        var menuItemPaste = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Paste, "Paste")
        };
        menuItemPaste.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "V" });
        ((MenuFlyoutItem)menuItemPaste).IsEnabled = false;

        var menuItemDuplicate = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Duplicate, "Duplicate")
        };
        menuItemDuplicate.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "D" });
        ((MenuFlyoutItem)menuItemDuplicate).IsEnabled = false;

        var menuItemDelete = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Delete, "Delete")
        };
        // The key is the backspace character, combined with the primary modifier.
        menuItemDelete.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "\b" });
        ((MenuFlyoutItem)menuItemDelete).IsEnabled = false;

        var menuItemUp = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MoveUp, "Move Up"),
            ClassId = "menuItemUp"
        };
        // The arrow accelerators use no modifier and the arrow glyph as the key string.
        menuItemUp.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = KeyboardAcceleratorModifiers.None, Key = "↑" });
        // Same as assigning isCraftingProjectPage directly; each of the eight move and select
        // items follows this one flag.
        menuItemUp.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemUp.Clicked += TopmenuFlyoutItemClicked;

        var menuItemDown = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MoveDown, "Move Down"),
            ClassId = "menuItemDown"
        };
        menuItemDown.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = KeyboardAcceleratorModifiers.None, Key = "↓" });
        menuItemDown.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemDown.Clicked += TopmenuFlyoutItemClicked;

        var menuItemRight = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MoveRight, "Move Right"),
            ClassId = "menuItemRight"
        };
        menuItemRight.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = KeyboardAcceleratorModifiers.None, Key = "→" });
        menuItemRight.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemRight.Clicked += TopmenuFlyoutItemClicked;

        var menuItemLeft = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MoveLeft, "Move Left"),
            ClassId = "menuItemLeft"
        };
        menuItemLeft.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = KeyboardAcceleratorModifiers.None, Key = "←" });
        menuItemLeft.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemLeft.Clicked += TopmenuFlyoutItemClicked;

        var menuItemMultipleSelect = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MultipleSelect, "Multiple Select"),
            ClassId = "menuItemMultipleSelect"
        };
        menuItemMultipleSelect.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "M" });
        menuItemMultipleSelect.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemMultipleSelect.Clicked += TopmenuFlyoutItemClicked;

        var menuItemSelectAll = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SelectAll, "Select All"),
            ClassId = "menuItemSelectAll"
        };
        menuItemSelectAll.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "A" });
        menuItemSelectAll.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemSelectAll.Clicked += TopmenuFlyoutItemClicked;

        var menuItemSelectNone = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SelectNone, "Select None"),
            ClassId = "menuItemSelectNone"
        };
        menuItemSelectNone.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "A" });
        menuItemSelectNone.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemSelectNone.Clicked += TopmenuFlyoutItemClicked;

        var menuItemBoxSelect = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.BoxSelect, "Box Select"),
            ClassId = "menuItemBoxSelect"
        };
        menuItemBoxSelect.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "B" });
        menuItemBoxSelect.IsEnabled = (isCraftingProjectPage) ? true : false;
        menuItemBoxSelect.Clicked += TopmenuFlyoutItemClicked;

        // Order here is the on-screen order: history, clipboard and move items, then selection
        // items, each block closed by a separator.
        editMenu.Add(menuItemUndo);
        editMenu.Add(menuItemRedo);
        editMenu.Add(new MenuFlyoutSeparator());
        editMenu.Add(menuItemCut);
        editMenu.Add(menuItemCopy);
        editMenu.Add(menuItemPaste);
        editMenu.Add(menuItemDuplicate);
        editMenu.Add(menuItemDelete);
        editMenu.Add(menuItemUp);
        editMenu.Add(menuItemDown);
        editMenu.Add(menuItemRight);
        editMenu.Add(menuItemLeft);
        editMenu.Add(new MenuFlyoutSeparator());
        editMenu.Add(menuItemMultipleSelect);
        editMenu.Add(menuItemSelectAll);
        editMenu.Add(menuItemSelectNone);
        editMenu.Add(menuItemBoxSelect);
        editMenu.Add(new MenuFlyoutSeparator());

        this.MenuBarItems.Add(editMenu);
    }

    /// <summary>
    /// Builds the Object menu. Most items come from CreateMenuItem, so their enabled state follows
    /// a binding-context property such as HasSelection or CanAlignDesign; items without a path, and
    /// the whole Add submenu, stay disabled.
    /// </summary>
    private void CreateObjectMenu(bool isHomePage)
    {
        objectMenu = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Object, "Object")
        };

        // The objectMenu just created is not yet in MenuBarItems at this point, so this Remove
        // leaves the bar as it was.
        this.MenuBarItems.Remove(objectMenu);

        var addItemMenu = new MenuFlyoutSubItem
        {
            Text = _i18n.GetString2(LanguageKeys.Add, "Add")
        };
        // No binding path is passed, so CreateMenuItem disables these five Add entries.
        var menuItemLettering = CreateMenuItem("menuItemLettering", LanguageKeys.Lettering, "Lettering");
        var menuItemSampleDesign = CreateMenuItem("menuItemSampleDesign", LanguageKeys.SampleDesign, "Sample Design");
        var menuItemBasicShape = CreateMenuItem("menuItemBasicShape", LanguageKeys.BasicShape, "Basic Shape");
        var menuItemVerticalLine = CreateMenuItem("menuItemVerticalLine", LanguageKeys.VerticalLine, "Vertical Line");
        var menuItemHorizontalLine = CreateMenuItem("menuItemHorizontalLine", LanguageKeys.HorizontalLine, "Horizontal Line");

        // Disables the five Add entries a second time, matching what CreateMenuItem already did.
        menuItemLettering.IsEnabled = false;
        menuItemSampleDesign.IsEnabled = false;
        menuItemBasicShape.IsEnabled = false;
        menuItemVerticalLine.IsEnabled = false;
        menuItemHorizontalLine.IsEnabled = false;

        addItemMenu.Add(menuItemLettering);
        addItemMenu.Add(menuItemSampleDesign);
        addItemMenu.Add(menuItemBasicShape);
        addItemMenu.Add(menuItemVerticalLine);
        addItemMenu.Add(menuItemHorizontalLine);

        // Group and UnGroup bind IsEnabled to the CanGroup and CanUngroup properties of the
        // shell's binding context.
        var menuItemGroup = CreateMenuItem("menuItemGroup", LanguageKeys.Group, "Group", "CanGroup");
        var menuItemUnGroup = CreateMenuItem("menuItemUnGroup", LanguageKeys.UnGroup, "UnGroup", "CanUngroup");
        menuItemUnGroup.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "U" });

        var menuItemAttach = CreateMenuItem("menuItemAttach", LanguageKeys.Attach, "Attach", "CanAttach");
        var menuItemDetach = CreateMenuItem("menuItemDetach", LanguageKeys.Detach, "Detach", "CanDetachDesign");
        var menuItemHide = CreateMenuItem("menuItemHide", LanguageKeys.Hide, "Hide", "HasSelection");
        var menuItemShowAll = CreateMenuItem("menuItemShowAll", LanguageKeys.ShowAll, "Show All");

        var menuItemLock = CreateMenuItem("menuItemLock", LanguageKeys.Lock, "Lock", "HasSelection");
        menuItemLock.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "L" });

        var menuItemUnlockAll = CreateMenuItem("menuItemUnlockAll", LanguageKeys.UnlockAll, "Unlock All");

        // All eight Align children bind to CanAlignDesign, but the submenu itself is set disabled
        // below.
        var menuItemAlign = new MenuFlyoutSubItem
        {
            Text = _i18n.GetString2(LanguageKeys.Align, "Align")
        };
        menuItemAlign.Add(CreateMenuItem("menuItemHzlAlnLeft", LanguageKeys.HorizontalAlignLeft, "Horizontal Align Left", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemHzlAlnCenter", LanguageKeys.HorizontalAlignCenter, "Horizontal Align Center", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemHzlAlnRight", LanguageKeys.HorizontalAlignRight, "Horizontal Align Right", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemHzlDistribute", LanguageKeys.HorizontallyDistribute, "Horizontally Distribute", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemVtlAlnTop", LanguageKeys.VerticalAlignTop, "Vertical Align Top", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemVtlAlnCenter", LanguageKeys.VerticalAlignCenter, "Vertical Align Center", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemVtlAlnBottom", LanguageKeys.VerticalAlignBottom, "Vertical Align Bottom", "CanAlignDesign"));
        menuItemAlign.Add(CreateMenuItem("menuItemVtlDistribute", LanguageKeys.VerticallyDistribute, "Vertically Distribute", "CanAlignDesign"));

        var menuItemArrange = new MenuFlyoutSubItem
        {
            Text = _i18n.GetString2(LanguageKeys.Arrange, "Arrange")
        };
        menuItemArrange.Add(CreateMenuItem("menuItemMoveToFront", LanguageKeys.MovetoFront, "Move to Front", "HasSelection"));
        menuItemArrange.Add(CreateMenuItem("menuItemMoveForward", LanguageKeys.MoveForward, "Move Forward", "HasSelection"));
        menuItemArrange.Add(CreateMenuItem("menuItemMoveBackward", LanguageKeys.MoveBackward, "Move Backward", "HasSelection"));
        menuItemArrange.Add(CreateMenuItem("menuItemMoveToBack", LanguageKeys.MovetoBack, "Move to Back", "HasSelection"));

        var menuItemWeld = CreateMenuItem("menuItemWeld", LanguageKeys.Weld, "Weld", "CanWeldDesign");
        menuItemWeld.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "W" });
        var menuItemMakeHoles = CreateMenuItem("menuItemMakeHoles", LanguageKeys.MakeHoles, "Make Holes", "CanCombineDesign");
        var menuItemUndoHoles = CreateMenuItem("menuItemUndoHoles", LanguageKeys.UndoHoles, "Undo Holes", "CanUnCombineDesign");
        var menuItemAddBorder = CreateMenuItem("menuItemAddBorder", LanguageKeys.AddBorder, "Add Border", "HasSelection");

        // MenuFlyoutSubItem derives from MenuFlyoutItem, so these casts only reach the IsEnabled
        // property; the Add submenu is disabled twice here.
        objectMenu.Add(addItemMenu);
        ((MenuFlyoutItem)addItemMenu).IsEnabled = false;
        ((MenuFlyoutItem)menuItemShowAll).IsEnabled = false;
        ((MenuFlyoutItem)menuItemUnlockAll).IsEnabled = false;
        ((MenuFlyoutItem)menuItemAlign).IsEnabled = false;
        ((MenuFlyoutItem)addItemMenu).IsEnabled = false;


        objectMenu.Add(new MenuFlyoutSeparator());
        objectMenu.Add(menuItemGroup);
        objectMenu.Add(menuItemUnGroup);
        objectMenu.Add(menuItemAttach);
        objectMenu.Add(menuItemDetach);
        objectMenu.Add(new MenuFlyoutSeparator());
        objectMenu.Add(menuItemHide);
        objectMenu.Add(menuItemShowAll);
        objectMenu.Add(menuItemLock);
        objectMenu.Add(menuItemUnlockAll);
        objectMenu.Add(new MenuFlyoutSeparator());
        objectMenu.Add(menuItemAlign);
        objectMenu.Add(menuItemArrange);
        objectMenu.Add(menuItemWeld);
        objectMenu.Add(menuItemMakeHoles);
        objectMenu.Add(menuItemUndoHoles);
        objectMenu.Add(new MenuFlyoutSeparator());
        objectMenu.Add(menuItemAddBorder);

        this.MenuBarItems.Add(objectMenu);
    }

    /// <summary>
    /// Builds the View menu with the grid-size submenu, ruler and grid toggles and zoom commands;
    /// every item is created disabled and none has a Clicked handler.
    /// </summary>
    private void CreateViewMenu(bool isHomePage)
    {
        viewMenu = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.View, "View") + "\u200B"
        };

        // The grid and canvas items carry ClassIds but raise no message here, as no handler is
        // attached.
        var menuItemCanvasColor = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.CanvasColor, "Canvas Color"),
            ClassId = "menuItemCanvasColor"
        };
        menuItemCanvasColor.IsEnabled = false;

        var menuItemGridColor = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.GridColor, "Grid Color"),
            ClassId = "menuItemGridColor"
        };
        menuItemGridColor.IsEnabled = false;

        var gridSizeSubMenu = new MenuFlyoutSubItem()
        {
            Text = _i18n.GetString2(LanguageKeys.GridSize, "Grid Size")
        };

        var menuItemFivemm = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Fivemm, "5 mm"),
            ClassId = "menuItemFivemm"
        };
        menuItemFivemm.IsEnabled = false;

        var menuItemTenmm = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.Tenmm, "10 mm"),
            ClassId = "menuItemTenmm"
        };
        menuItemTenmm.IsEnabled = false;

        var menuItemQuarterInch = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.QuarterInch, "1/4 inch"),
            ClassId = "menuItemQuarterInch"
        };
        menuItemQuarterInch.IsEnabled = false;

        var menuItemHalfInch = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.HalfInch, "1/2 inch"),
            ClassId = "menuItemHalfInch"
        };
        menuItemHalfInch.IsEnabled = false;

        var menuItemOneInch = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.OneInch, "1 inch"),
            ClassId = "menuItemOneInch"
        };
        menuItemOneInch.IsEnabled = false;

        gridSizeSubMenu.Add(menuItemFivemm);
        gridSizeSubMenu.Add(menuItemTenmm);
        gridSizeSubMenu.Add(menuItemQuarterInch);
        gridSizeSubMenu.Add(menuItemHalfInch);
        gridSizeSubMenu.Add(menuItemOneInch);

        var menuItemHideRuler = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.HideRuler, "Hide Ruler")
        };
        menuItemHideRuler.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "R" });
        menuItemHideRuler.IsEnabled = false;

        // This title is a fixed English string, not a localized one.
        var menuItemHideGrid = new MenuFlyoutItem
        {
            Text = "Hide Grid"
        };
        menuItemHideGrid.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "G" });
        menuItemHideGrid.IsEnabled = false;

        var menuItemZoomIn = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.ZoomIn, "Zoom In")
        };
        menuItemZoomIn.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "+" });
        menuItemZoomIn.IsEnabled = false;

        var menuItemZoomOut = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.ZoomOut, "Zoom Out")
        };
        menuItemZoomOut.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetMultipleModifiers(), Key = "-" });
        menuItemZoomOut.IsEnabled = false;

        var menuItemZoomToCanvas = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.ZoomToCanvas, "Zoom to Canvas")
        };
        menuItemZoomToCanvas.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "9" });
        menuItemZoomToCanvas.IsEnabled = false;

        var menuItemZoomToSelection = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.ZoomtoSelection, "Zoom to Selection")
        };
        menuItemZoomToSelection.KeyboardAccelerators.Add(new KeyboardAccelerator { Modifiers = GetModifier(), Key = "0" });
        menuItemZoomToSelection.IsEnabled = false;

        viewMenu.Add(menuItemCanvasColor);
        viewMenu.Add(menuItemGridColor);
        viewMenu.Add(new MenuFlyoutSeparator());
        viewMenu.Add(gridSizeSubMenu);
        viewMenu.Add(new MenuFlyoutSeparator());
        viewMenu.Add(menuItemHideRuler);
        viewMenu.Add(menuItemHideGrid);
        viewMenu.Add(new MenuFlyoutSeparator());
        viewMenu.Add(menuItemZoomIn);
        viewMenu.Add(menuItemZoomOut);
        viewMenu.Add(menuItemZoomToCanvas);
        viewMenu.Add(menuItemZoomToSelection);

        this.MenuBarItems.Add(viewMenu);
    }

    /// <summary>
    /// Builds the Output menu: Send to Machine plus a Machine Settings submenu. Manage Machines and
    /// Setup Connection are enabled only on the home page and send their ClassId; the others are
    /// disabled or bound.
    /// </summary>
    private void CreateOutputMenu(bool isHomePage)
    {
        menuOutput = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Output, "Output")
        };

        var menuItemMachineSettings = new MenuFlyoutSubItem
        {
            Text = _i18n.GetString2(LanguageKeys.Machine_Settings, "Machine Settings")
        };

        var menuItemManageMachines = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.ManageMachines, "Manage Machines"),
            ClassId = "menuItemManageMachines"
        };
        // With isHomePage false, both machine-management entries show but cannot be clicked.
        menuItemManageMachines.IsEnabled = isHomePage;
        menuItemManageMachines.Clicked += TopmenuFlyoutItemClicked;

        var menuItemSetupConnection = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SetupConnection, "Setup Connection"),
            ClassId = "menuItemSetupConnection"
        };
        menuItemSetupConnection.IsEnabled = isHomePage;
        menuItemSetupConnection.Clicked += TopmenuFlyoutItemClicked;

        var menuItemMachineInfo = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.MachineInformation, "Machine Information"),
            ClassId = "menuItemMachineInfo"
        };
        // Machine Information and Select Language are always disabled.
        menuItemMachineInfo.IsEnabled = false;

        var menuItemLanguage = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SelectLanguage, "Select Language"),
            ClassId = "menuItemLanguage"
        };
        menuItemLanguage.IsEnabled = false;

        var menuItemUpdateFirmware = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.UpdateFirmware, "Update Firmware"),
            ClassId = "menuItemUpdateFirmware"
        };
        // Enabled state here comes from the binding context properties IsMachineListAvailable and
        // CanSendToMachine; the bindings' fallback keeps them disabled until then (an IsEnabled
        // value set directly would hold them disabled for good).
        menuItemUpdateFirmware.SetBinding(MenuFlyoutItem.IsEnabledProperty, new Binding("IsMachineListAvailable") { FallbackValue = false });

        var sendToMachineFileMenu = new MenuFlyoutItem
        {
            Text = _i18n.GetString2(LanguageKeys.SendToMachine, "Send to Machine"),
            ClassId = "menuItemSendToMachine"
        };
        // Send to Machine follows CanSendToMachine on the binding context and is disabled until
        // that resolves.
        sendToMachineFileMenu.SetBinding(MenuFlyoutItem.IsEnabledProperty, new Binding("CanSendToMachine") { FallbackValue = false });

        menuItemMachineSettings.Add(menuItemManageMachines);
        menuItemMachineSettings.Add(menuItemSetupConnection);
        menuItemMachineSettings.Add(menuItemMachineInfo);
        menuItemMachineSettings.Add(menuItemUpdateFirmware);
        menuItemMachineSettings.Add(menuItemLanguage);

        // Send to Machine sits at the top level, ahead of the settings submenu.
        menuOutput.Add(sendToMachineFileMenu);
        menuOutput.Add(menuItemMachineSettings);

        this.MenuBarItems.Add(menuOutput);
    }

    /// <summary>
    /// Adds a top-level Window entry with a fixed English title and no items.
    /// </summary>
    private void CreateWindowMenu()
    {
        menuWindow = new MenuBarItem()
        {
            Text = "Window"
        };

        this.MenuBarItems.Add(menuWindow);
    }

    /// <summary>
    /// Adds a Help menu whose single "visit" item opens one of two web pages, picked by
    /// isCraftingModule; both branches share the ClassId "menuItemVisitWeb".
    /// </summary>
    private void CreateHelpMenu(bool isCraftingModule)
    {
        menuHelp = new MenuBarItem()
        {
            Text = _i18n.GetString2(LanguageKeys.Help, "Help") + "\u200B"
        };

        // CreateAllMenus always passes true; only the non-crafting branch of UpdateMenuVisibility
        // passes false.
        if (isCraftingModule)
        {
            var menuItemVisitWeb = new MenuFlyoutItem
            {
                Text = "Visit www.crafting-vendor.example",
                ClassId = "menuItemVisitWeb"
            };
            menuItemVisitWeb.Clicked += HelpMenuClicked;
            menuHelp.Add(menuItemVisitWeb);
            this.MenuBarItems.Add(menuHelp);
        }
        else
        {
            var menuItemVisitWeb = new MenuFlyoutItem
            {
                Text = "Visit www.sewing-portal.example",
                ClassId = "menuItemVisitWeb"
            };
            menuItemVisitWeb.Clicked += QuasaBexHelpMenuClicked;
            menuHelp.Add(menuItemVisitWeb);
            this.MenuBarItems.Add(menuHelp);
        }
    }

    /// <summary>
    /// Opens the help page of the non-crafting branch with the platform launcher; the returned task
    /// is not awaited.
    /// </summary>
    private void QuasaBexHelpMenuClicked(System.Object? sender, System.EventArgs e)
    {
        Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://www.sewing-portal.example");
    }

    /// <summary>
    /// Ctrl on Windows and Cmd on every other platform.
    /// </summary>
    private KeyboardAcceleratorModifiers GetModifier()
    {
        return DeviceInfo.Platform == DevicePlatform.WinUI ? KeyboardAcceleratorModifiers.Ctrl : KeyboardAcceleratorModifiers.Cmd;
    }
    /// <summary>
    /// Returns Shift together with Cmd on every platform.
    /// </summary>
    private KeyboardAcceleratorModifiers GetMultipleModifiers()
    {
        return KeyboardAcceleratorModifiers.Shift | KeyboardAcceleratorModifiers.Cmd;
    }
    /// <summary>
    /// Matches on the localized "From Device" text rather than ClassId, so it only works with the
    /// same translation that built the item.
    /// </summary>
    private void OnInsertSubMenuClicked(object sender, EventArgs e)
    {
        if (sender is MenuFlyoutItem selectedItem)
        {
            string fromDevice = _i18n.GetString2(LanguageKeys.FromDevice, "From Device");

            string menuItemText = selectedItem.Text;

            if (menuItemText == fromDevice)
            {
                Console.WriteLine("From device");
            }
        }
    }

    /// <summary>
    /// Opens the crafting help article with the platform launcher without awaiting the result.
    /// </summary>
    private void HelpMenuClicked(object sender, EventArgs e)
    {
        Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://help.crafting-vendor.example/en-US/articles/our-crafting-and-cutting-family-112580");
    }

    /// <summary>
    /// Starts OnSettings without awaiting it; OnSettings catches its own exceptions.
    /// </summary>
    void MenuItemSettings_Clicked(object sender, EventArgs e)
    {
        OnSettings();
    }

    /// <summary>
    /// Navigates to SettingsPage; a failing navigation is caught and dropped.
    /// </summary>
    private async Task OnSettings()
    {
        try
        {
            await _navigation.NavigateAsync("SettingsPage");
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Turns a click into a MenuItemMessage that carries only the item's ClassId; whichever
    /// recipients are registered for that message type act on it.
    /// </summary>
    private void TopmenuFlyoutItemClicked(object sender, EventArgs e)
    {
        if (sender is MenuFlyoutItem selectedItem)
        {
            WeakReferenceMessenger.Default.Send(new MenuItemMessage
            {
                ClassId = selectedItem.ClassId
            });
        }
    }

    /// <summary>
    /// Creates a localized item with a ClassId. A non-empty bindingPath binds IsEnabled to that
    /// property of the binding context; otherwise the item is fixed disabled. No Clicked handler is
    /// attached in either case.
    /// </summary>
    private MenuFlyoutItem CreateMenuItem(string classId, LanguageKeys key, string hint, string bindingPath = null)
    {
        var menuItem = new MenuFlyoutItem
        {
            ClassId = classId,
            Text = _i18n.GetString2(key, hint)
        };

        // A bound item starts disabled through the binding's fallback: an IsEnabled value set
        // directly would hold the item at it, and the binding could never enable it.
        if (!string.IsNullOrEmpty(bindingPath))
        {
            // For example, "HasSelection" enables Hide when the context's HasSelection is true; if
            // the property is missing, the fallback keeps the item disabled.
            menuItem.SetBinding(MenuFlyoutItem.IsEnabledProperty, new Binding(bindingPath) { FallbackValue = false });
        }
        else
        {
            menuItem.IsEnabled = false;
        }
        return menuItem;
    }

    /// <summary>
    /// At the root, returning true consumes the back press so the shell does not leave the app or
    /// pop further.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (_navigation.IsAtRoot)
        {
            return true; // Block back at root
        }

        try
        {
            // Set before the base call so a navigation raised within it sees the flag through
            // OnNavigating.
            _isInBackButtonPressed = true;

            (_interceptor as INavigationService)?.DebugNavigationStack();

            // Allow physical back button navigation
            return base.OnBackButtonPressed();
        }
        finally
        {
            // Cleared in finally so a later programmatic navigation is never mistaken for a
            // back-button pop, even if the base call throws.
            _isInBackButtonPressed = false;
        }
    }

    /// <summary>
    /// Captures the back-button flag at the start of each navigation, since by the time OnNavigated
    /// runs, OnBackButtonPressed has already cleared it.
    /// </summary>
    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        _popNavigationIsFromBackButton = _isInBackButtonPressed;

        base.OnNavigating(args);
    }

    /// <summary>
    /// async void override: menu rebuilding is queued, then the base runs, then the interceptor
    /// calls are awaited in order, a back-button pop first and OnNavigatedTo last.
    /// </summary>
    protected override async void OnNavigated(ShellNavigatedEventArgs args)
    {
        NavigationType navigationType = GetNavigationType(args.Source);
        var currentLocation = args.Current.Location.ToString();
        Console.WriteLine(currentLocation);
        bool isHomePage = false;
        bool isCraftingMachinePage = false;
        bool isCraftingProjectPage = false;
        bool isCraftingModule = false;

        // Only routes under the crafting home, directly or under the sewing home, count as the
        // crafting module; every other route leaves all four flags false.
        if (currentLocation.Contains("//DummyRootPage/SewnetHomePage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase) ||
            currentLocation.Contains("//DummyRootPage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase))
        {
            // Home means an exact match of the full nested route. For example,
            // "//DummyRootPage/CraftingMachineHomePage" is in the module but is not home.
            isHomePage = currentLocation.Equals("//DummyRootPage/SewnetHomePage/CraftingMachineHomePage", StringComparison.OrdinalIgnoreCase);
            isCraftingMachinePage = currentLocation.Contains("CraftingMachineCanvasPage", StringComparison.OrdinalIgnoreCase);
            // Substring match: any route segment containing "CraftingProject" sets this flag.
            isCraftingProjectPage = currentLocation.Contains("CraftingProject", StringComparison.OrdinalIgnoreCase);
            isCraftingModule = true;
        }

        // The rebuild is posted to the main-thread queue, so it may run after the awaits below
        // have started.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateMenuVisibility(isHomePage, isCraftingMachinePage, isCraftingProjectPage, currentLocation, isCraftingModule);
        });

        base.OnNavigated(args);

        // Only a Pop whose navigation began during OnBackButtonPressed gets the extra back-button
        // handling.
        if (_popNavigationIsFromBackButton && args.Source == ShellNavigationSource.Pop)
        {
            await _interceptor.HandlePopFromBackButton();
        }

        // The interceptor receives the visible page's binding context, or null when there is no
        // current page, along with the mapped direction.
        await _interceptor.OnNavigatedTo(CurrentPage?.BindingContext, navigationType);
    }

    /// <summary>
    /// Empties the bar, then chooses: in the crafting module, full menus on home, project, vault or
    /// library routes, and none elsewhere; outside the module, only Window and Help.
    /// </summary>
    private void UpdateMenuVisibility(bool isHomePage, bool isCraftingMachinePage, bool isCraftingProjectPage, string currentLocation, bool isCraftingModule)
    {
        ClearAllMenus();

        if (isCraftingModule)
        {
            if (isHomePage)
            {
                // Home is the only case that passes true, which enables the insert and
                // machine-management items.
                CreateAllMenus(true, isCraftingProjectPage);
            }
            else if (isCraftingProjectPage)
            {
                CreateAllMenus(false, isCraftingProjectPage);
            }
            else if ((!isCraftingMachinePage || currentLocation.Contains("CraftingMachineCanvasPage/", StringComparison.OrdinalIgnoreCase)) &&
                     (currentLocation.EndsWith("CraftingMachineVaultPage", StringComparison.OrdinalIgnoreCase) ||
                      currentLocation.EndsWith("CraftingMachineLibraryPage", StringComparison.OrdinalIgnoreCase)))
            {
                // For example, ".../CraftingMachineCanvasPage/CraftingMachineVaultPage" contains
                // the canvas segment with a slash and ends with the vault page, so it gets menus;
                // ".../CraftingMachineCanvasPage" alone gets an empty bar.
                CreateAllMenus(false, isCraftingProjectPage);
            }
        }
        else
        {
            // Outside the crafting module, the bar holds only Window and the non-crafting Help
            // item.
            CreateWindowMenu();
            CreateHelpMenu(isCraftingModule);
        }
    }

    /// <summary>
    /// Clear already empties the collection, so the Remove calls that follow find nothing; the
    /// fields still point to the old menu objects until they are rebuilt.
    /// </summary>
    private void ClearAllMenus()
    {
        this.MenuBarItems.Clear();
        this.MenuBarItems.Remove(fileMenu);
        this.MenuBarItems.Remove(editMenu);
        this.MenuBarItems.Remove(objectMenu);
        this.MenuBarItems.Remove(viewMenu);
        this.MenuBarItems.Remove(menuOutput);
        this.MenuBarItems.Remove(menuWindow);
        this.MenuBarItems.Remove(menuHelp);
    }

    /// <summary>
    /// The order of calls is the left-to-right order of the menu bar; Help always uses the crafting
    /// variant here.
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
    /// Push and Insert map to Forward; Pop, PopToRoot and Remove to Back; shell item, section or
    /// content changes to Modal; any other source to Other.
    /// </summary>
    private NavigationType GetNavigationType(ShellNavigationSource source)
    {
        return source switch
        {
            ShellNavigationSource.Push or ShellNavigationSource.Insert => NavigationType.Forward,
            ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot or ShellNavigationSource.Remove => NavigationType.Back,
            ShellNavigationSource.ShellItemChanged or ShellNavigationSource.ShellSectionChanged or ShellNavigationSource.ShellContentChanged => NavigationType.Modal,
            _ => NavigationType.Other,
        };
    }
}
