/*
 * Builds the macOS main menu bar as a tree of NSMenu objects for the canvas editor, reading a
 * CraftingMachineCanvasPageViewModel snapshot to decide which items get handlers. BuildMenu
 * resolves the localization service from the Prism container once, then calls one private
 * Create...Menu method per top-level menu in a fixed order. Most handlers do not touch the canvas
 * themselves: they go through MenuItemActivated, which publishes an AppMenuItem value on the Prism
 * RightClickEvent for the subscriber to act on. A few items act locally instead: About, quit and
 * exit, window minimize and zoom, the launch item, the help fallback, and sign-out, which posts a
 * MessagingCenter message. Enabled state comes from view-model flags read once at build time, so
 * the caller has to rebuild the menu whenever those flags change.
 */
using System;
using AppKit;
using EmbroideryApp.Helpers;
using Foundation;
using Prism.Events;
using Prism.Ioc;
using Xamarin.Forms;
using ObjCRuntime;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels;
using EmbroideryApp.macOs;
using EmbroideryApp.Services;
using Prism;
using Prism.Events;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.macOS
{
    /// <summary>
    /// Everything here is static except HandleSignOutMenuItem. CreateAppMenu creates an instance
    /// only so the sign-out closure has an object to call that method on, and that instance becomes
    /// the message sender.
    /// </summary>
    public class MenuBuilder
    {
        public static event Action HomeMenuItemSelected;

        /// <summary>
        /// Returns a new main menu on every call and keeps no reference to it, so the caller
        /// installs the result. vwModel may be null: the menus are still built with the same
        /// labels, but nearly every item is left without a handler. currentPage and loginStatus
        /// affect only the application menu's sign-out item; currentPage is also passed to the
        /// window menu, whose shown code does not read it.
        /// </summary>
        public static NSMenu BuildMenu(CraftingMachineCanvasPageViewModel vwModel, string currentPage, int loginStatus)
        {
            // Resolved once here and passed to every builder. Each label is fetched as
            // GetString2(key, English default, null), so wording changes belong in the language
            // resources and in these default strings together.
            var i18n = PrismApplicationBase.Current.Container.Resolve<II18n>();

            // The order of AddItem calls below is the left-to-right order of the menu bar: App,
            // File, Edit, Object, View, Output, Window, Help. AppKit treats the first item of the
            // main menu as the application menu and shows the application name there, whatever
            // that menu's title is.
            var menu = new NSMenu();

            var appMenu = CreateAppMenu(i18n, vwModel, currentPage, loginStatus);
            // The application menu is attached twice, once through the Submenu initializer and
            // again through SetSubmenu. The other top-level items rely on SetSubmenu alone.
            var appMenuItem = new NSMenuItem() { Submenu = appMenu };
            menu.AddItem(appMenuItem);
            menu.SetSubmenu(appMenu, appMenuItem);

            var fileMenu = CreateFileMenu(i18n, vwModel);
            // Top-level items get no title of their own. The menu bar shows the title of the
            // NSMenu attached to them, so the string passed to each submenu's constructor is what
            // the user sees.
            var fileMenuItem = new NSMenuItem();
            menu.AddItem(fileMenuItem);
            menu.SetSubmenu(fileMenu, fileMenuItem);

            var editMenu = CreateEditMenu(i18n, vwModel);
            var editMenuItem = new NSMenuItem();
            menu.AddItem(editMenuItem);
            menu.SetSubmenu(editMenu, editMenuItem);

            var objectMenu = CreateObjectMenu(i18n, vwModel);
            var objectMenuItem = new NSMenuItem();
            menu.AddItem(objectMenuItem);
            menu.SetSubmenu(objectMenu, objectMenuItem);

            var viewMenu = CreateViewMenu(i18n, vwModel);
            var viewMenuItem = new NSMenuItem();
            menu.AddItem(viewMenuItem);
            menu.SetSubmenu(viewMenu, viewMenuItem);

            var outputMenu = CreateOutputMenu(i18n, vwModel);
            var outputMenuItem = new NSMenuItem();
            menu.AddItem(outputMenuItem);
            menu.SetSubmenu(outputMenu, outputMenuItem);

            // Only the window menu gets currentPage, and only the application menu gets
            // loginStatus.
            var windowMenu = CreateWindowMenu(i18n, vwModel, currentPage);
            var windowMenuItem = new NSMenuItem();
            menu.AddItem(windowMenuItem);
            menu.SetSubmenu(windowMenu, windowMenuItem);

            var helpMenu = CreateHelpMenu(i18n, vwModel);
            var helpMenuItem = new NSMenuItem();
            menu.AddItem(helpMenuItem);
            menu.SetSubmenu(helpMenu, helpMenuItem);


            return menu;
        }

        /// <summary>
        /// Builds the application menu. Its labels are literal English and do not go through i18n.
        /// vwModel is accepted but never read, so About and Quit work even when there is no canvas
        /// view model.
        /// </summary>
        private static NSMenu CreateAppMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel, String currentPage, int loginStatus)
        {
            var appMenu = new NSMenu();

            var aboutMenuItem = new NSMenuItem("About");

            aboutMenuItem.Activated += (sender, e) =>
                {
                    // Opens the about window through its shared controller. No event is published.
                    AboutWindowController.SharedInstance.ShowWindow();
                };
            appMenu.AddItem(aboutMenuItem);


            // Both conditions must hold. For example, loginStatus 1 on page "home" adds Sign out.
            // Either loginStatus 0, or loginStatus 1 on any other page, leaves only About, the
            // separator and Quit.
            if (loginStatus == 1 && currentPage == "home")
            {
                var signOutMenuItem = new NSMenuItem("Sign out");
                // HandleSignOutMenuItem is an instance method, so the closure captures this fresh
                // instance. The instance lives as long as the menu item's handler.
                MenuBuilder menuBuilder = new MenuBuilder();
                signOutMenuItem.Activated += (sender, e) =>
                {
                    menuBuilder.HandleSignOutMenuItem();
                };
                appMenu.AddItem(signOutMenuItem);
            }



            appMenu.AddItem(NSMenuItem.SeparatorItem);

            var quitMenuItem = new NSMenuItem("Quit quasaBex");
            // A lowercase key equivalent with the default modifier mask gives Command+Q.
            quitMenuItem.KeyEquivalent = "q";
            quitMenuItem.Activated += (sender, e) =>
            {
                // The sender is the menu item, cast to NSObject for Terminate. AppKit then
                // consults the application delegate before the process quits.
                NSApplication.SharedApplication.Terminate((NSObject)sender);
            };
            appMenu.AddItem(quitMenuItem);
            return appMenu;
        }

        /// <summary>
        /// Builds the File menu. Home, Insert, Save, Save As and Exit publish or act only when a
        /// view model is present. Save and Save As also require the canvas to report elements.
        /// </summary>
        private static NSMenu CreateFileMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            var fileMenu = new NSMenu(i18n.GetString2(LanguageKeys.File, "File", null));

            // Gives Command+H.
            var homeMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Home, "Home", null));
            homeMenuItem.KeyEquivalent = "h";
            // This gate is the pattern used throughout the builders: a handler is attached only
            // when its condition holds. An item without an Activated handler has no action, so
            // AppKit's automatic menu enabling greys it out, and both clicks and the key
            // equivalent do nothing.
            if (vwModel != null)
            {
                homeMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Home, sender, e);
            }
            fileMenu.AddItem(homeMenuItem);

            fileMenu.AddItem(NSMenuItem.SeparatorItem);

            var insertMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Insert, "Insert...", null));
            if (vwModel != null)
            {
                insertMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Insert, sender, e);
            }
            fileMenu.AddItem(insertMenuItem);

            fileMenu.AddItem(NSMenuItem.SeparatorItem);

            // Three source choices, tagged 1 to 3. The tag is read only by the loop below to
            // choose which AppMenuItem each entry publishes. The submenu is hung under the Insert
            // item, not under an item of its own.
            var openMenu = new NSMenu();
            openMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.OpenFromDevice, "From Device", null)) { Tag = 1 });
            openMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.OpenFromVault, "From Vault", null)) { Tag = 2 });
            openMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.OpenFromLibrary, "From Library", null)) { Tag = 3 });


            if (vwModel != null)
            {
                // Tag 1 publishes OpenFromDevice and tag 2 publishes OpenFromVault. Every other
                // tag falls into the else branch and publishes OpenFromLibrary, which covers tag
                // 3.
                foreach (var subMenuItem in openMenu.Items)
                {
                    if (subMenuItem != null)
                    {
                        // Each closure captures a fixed enum value rather than the loop variable,
                        // so every entry publishes its own value no matter when it is clicked.
                        var menuItem = subMenuItem;
                        if (menuItem.Tag == 1)
                        {
                            menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.OpenFromDevice, sender, e);
                        }
                        else if (menuItem.Tag == 2)
                        {
                            menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.OpenFromVault, sender, e);
                        }
                        else
                        {
                            menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.OpenFromLibrary, sender, e);
                        }
                    }
                }

                fileMenu.SetSubmenu(openMenu, insertMenuItem);
            }

            // This attachment runs whether or not there is a view model. The Insert item therefore
            // shows the source submenu even when none of its entries has a handler.
            fileMenu.SetSubmenu(openMenu, insertMenuItem);

            var saveMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Save, "Save", null));
            // Command+S.
            saveMenuItem.KeyEquivalent = "s";
            // hasElements is read only here, when the menu is built. If a canvas that was empty
            // gains elements, Save stays disabled until BuildMenu is called again.
            if (vwModel != null && vwModel.hasElements)
            {
                saveMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Save, sender, e);
            }
            fileMenu.AddItem(saveMenuItem);

            var saveAsMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.SaveAs, "Save As...", null));
            // An uppercase key equivalent implies Shift, so this is Command+Shift+S, distinct from
            // Save's Command+S.
            saveAsMenuItem.KeyEquivalent = "S";
            if (vwModel != null && vwModel.hasElements)
            {
                saveAsMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SaveAs, sender, e);
            }
            fileMenu.AddItem(saveAsMenuItem);

            fileMenu.AddItem(NSMenuItem.SeparatorItem);

            var exitMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Exit, "Exit", null));
            // Also Command+Q, the same key equivalent as the application menu's Quit item.
            exitMenuItem.KeyEquivalent = "q";
            if (vwModel != null)
            {
                // Exit terminates the application directly, with the shared application as sender.
                // It publishes no AppMenuItem, so subscribers get no chance to act first.
                exitMenuItem.Activated += (sender, e) => NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);


            }
            fileMenu.AddItem(exitMenuItem);
            return fileMenu;
        }

        /// <summary>
        /// Builds the Edit menu. Each item's enablement comes from a separate view-model flag:
        /// UndoIsAvailable, RedoIsAvailable, HasSelection or CanPaste. Select All, Select None, Box
        /// Select and Settings need only a view model.
        /// </summary>
        private static NSMenu CreateEditMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            var editMenu = new NSMenu(i18n.GetString2(LanguageKeys.Edit, "Edit", null));

            var undoMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Undo, "Undo", null));
            undoMenuItem.KeyEquivalent = "z";
            // Undo and Redo are gated separately. With UndoIsAvailable true and RedoIsAvailable
            // false, only Undo gets a handler.
            if (vwModel != null && vwModel.UndoIsAvailable)
            {
                undoMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Undo, sender, e);
            }
            editMenu.AddItem(undoMenuItem);


            var redoMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Redo, "Redo", null));
            // Command+Shift+Z, because the key equivalent is uppercase.
            redoMenuItem.KeyEquivalent = "Z";
            if (vwModel != null && vwModel.RedoIsAvailable)
            {
                redoMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Redo, sender, e);
            }
            editMenu.AddItem(redoMenuItem);

            editMenu.AddItem(NSMenuItem.SeparatorItem);

            var cutMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Cut, "Cut", null));
            cutMenuItem.KeyEquivalent = "x";
            // Cut, Copy, Duplicate and Delete all share the HasSelection gate. An empty selection
            // disables all four together.
            if (vwModel != null && vwModel.HasSelection)
            {
                cutMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Cut, sender, e);
            }
            editMenu.AddItem(cutMenuItem);


            var copyMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Copy, "Copy", null));
            copyMenuItem.KeyEquivalent = "c";
            if (vwModel != null && vwModel.HasSelection)
            {
                copyMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Copy, sender, e);
            }
            editMenu.AddItem(copyMenuItem);

            var pasteMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Paste, "Paste", null));
            pasteMenuItem.KeyEquivalent = "v";
            // Paste uses CanPaste rather than HasSelection, so it can be enabled with nothing
            // selected.
            if (vwModel != null && vwModel.CanPaste)
            {
                pasteMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Paste, sender, e);
            }
            editMenu.AddItem(pasteMenuItem);


            var duplicateMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Duplicate, "Duplicate", null));
            duplicateMenuItem.KeyEquivalent = "d";
            if (vwModel != null && vwModel.HasSelection)
            {
                duplicateMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Duplicate, sender, e);
            }
            editMenu.AddItem(duplicateMenuItem);

            var deleteMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Delete, "Delete", null));
            // The backspace character as key equivalent binds Command+Delete.
            deleteMenuItem.KeyEquivalent = "\b";
            if (vwModel != null && vwModel.HasSelection)
            {
                deleteMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Delete, sender, e);
            }
            editMenu.AddItem(deleteMenuItem);

            editMenu.AddItem(NSMenuItem.SeparatorItem);

            var selectAllMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.SelectAll, "Select All", null));
            selectAllMenuItem.KeyEquivalent = "a";
            // No selection check here: Select All, Select None and Box Select are enabled whenever
            // a view model exists, even on an empty canvas.
            if (vwModel != null)
            {
                selectAllMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SelectAll, sender, e);
            }
            editMenu.AddItem(selectAllMenuItem);



            var selectNoneMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.SelectNone, "Select None", null));
            // Command+Shift+A, the uppercase counterpart of Select All's Command+A.
            selectNoneMenuItem.KeyEquivalent = "A";
            if (vwModel != null)
            {
                selectNoneMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SelectNone, sender, e);
            }
            editMenu.AddItem(selectNoneMenuItem);

            var boxSelectMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.BoxSelect, "Box Select", null));
            boxSelectMenuItem.KeyEquivalent = "b";
            if (vwModel != null)
            {
                boxSelectMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.BoxSelect, sender, e);
            }
            editMenu.AddItem(boxSelectMenuItem);

            editMenu.AddItem(NSMenuItem.SeparatorItem);

            var settingsMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Settings, "Settings", null));
            // Command+comma.
            settingsMenuItem.KeyEquivalent = ",";
            if (vwModel != null)
            {
                settingsMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Settings, sender, e);
            }
            editMenu.AddItem(settingsMenuItem);

            return editMenu;
        }

        /// <summary>
        /// Builds the Object menu. It has an Add submenu, grouping and visibility items, Align and
        /// Arrange submenus, and shape operations. Each handler gate reads a different view-model
        /// flag, so the same selection can leave some items enabled and others disabled.
        /// </summary>
        private static NSMenu CreateObjectMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            var objectMenu = new NSMenu(i18n.GetString2(LanguageKeys.Object, "Object", null));

            // The Add submenu is linked through the Submenu initializer before its entries exist.
            // Entries added afterwards still appear, because the item holds the menu object
            // itself.
            var addMenu = new NSMenu();
            var addMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Add, "Add", null)) { Submenu = addMenu };

            addMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.Text, "Lettering", null)) { Tag = 1 });
            addMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.SampleDesign, "Sample Design", null)) { Tag = 2 });
            addMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.BasicShape, "Basic Shape", null)) { Tag = 3 });
            addMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.VerticalLine, "Vertical Line", null)) { Tag = 4 });
            addMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.HorizontalLine, "Horizontal Line", null)) { Tag = 5 });

            // Add entries need only a view model, not a selection.
            if (vwModel != null)
            {
                foreach (var subMenuItem in addMenu.Items)
                {
                    if (subMenuItem != null)
                    {
                        var menuItem = subMenuItem;
                        // Tags 1 to 5 map in order to Text, SampleDesign, BasicShape, VerticalLine
                        // and HorizontalLine. A tag outside that range matches no case and leaves
                        // the entry without a handler.
                        switch (menuItem.Tag)
                        {
                            case 1:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Text, sender, e);
                                break;
                            case 2:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SampleDesign, sender, e);
                                break;
                            case 3:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.BasicShape, sender, e);
                                break;
                            case 4:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.VerticalLine, sender, e);
                                break;
                            case 5:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HorizontalLine, sender, e);
                                break;
                        }
                    }
                }
            }
            objectMenu.AddItem(addMenuItem);

            objectMenu.AddItem(NSMenuItem.SeparatorItem);

            var groupMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Group, "Group", null));
            // Group and Ungroup are gated by CanGroup and CanUngroup, not by HasSelection. Only
            // Ungroup has a key equivalent, Command+U.
            if (vwModel != null && vwModel.CanGroup)
            {
                groupMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Group, sender, e);
            }
            objectMenu.AddItem(groupMenuItem);

            var ungroupMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Ungroup, "Ungroup", null));
            ungroupMenuItem.KeyEquivalent = "u";
            if (vwModel != null && vwModel.CanUngroup)
            {
                ungroupMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Ungroup, sender, e);
            }
            objectMenu.AddItem(ungroupMenuItem);


            var attachMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Attach, "Attach", null));
            // Attach and Detach each have their own flag, so either can be enabled without the
            // other.
            if (vwModel != null && vwModel.CanAttach)
            {
                attachMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Attach, sender, e);
            }
            objectMenu.AddItem(attachMenuItem);


            var detachMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Detach, "Detach", null));
            if (vwModel != null && vwModel.CanDetach)
            {
                detachMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Detach, sender, e);
            }
            objectMenu.AddItem(detachMenuItem);

            objectMenu.AddItem(NSMenuItem.SeparatorItem);

            var hideMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Hide, "Hide", null));
            // Hide needs a selection, but Show All does not, so hidden objects can be revealed
            // with nothing selected.
            if (vwModel != null && vwModel.HasSelection)
            {
                hideMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Hide, sender, e);
            }
            objectMenu.AddItem(hideMenuItem);

            var showAllMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ShowAll, "Show All", null));
            if (vwModel != null)
            {
                showAllMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ShowAll, sender, e);
            }
            objectMenu.AddItem(showAllMenuItem);

            var lockMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Lock, "Lock", null));
            // Command+L. Lock needs a selection, and Unlock All below does not.
            lockMenuItem.KeyEquivalent = "l";
            if (vwModel != null && vwModel.HasSelection)
            {
                lockMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Lock, sender, e);
            }
            objectMenu.AddItem(lockMenuItem);

            var unlockAllMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.UnlockAll, "Unlock All", null));
            if (vwModel != null)
            {
                unlockAllMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.UnlockAll, sender, e);
            }
            objectMenu.AddItem(unlockAllMenuItem);

            objectMenu.AddItem(NSMenuItem.SeparatorItem);

            // Eight align and distribute entries, tagged 1 to 8. Horizontal entries come first,
            // then vertical. The parent label carries a trailing space, which is displayed as part
            // of the title.
            var alignMenu = new NSMenu();
            var alignMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Algin, "Align ", null))
            {
                Submenu = alignMenu
            };

            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.LeftAlgin, "Horizontal Align Left", null))
            {
                Tag = 1,
            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.CenterAlgin, "Horizontal Align Center", null))
            {
                Tag = 2,

            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.RightAlgin, "Horizontal Align Right", null))
            {
                Tag = 3,
            });

            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.HorizontalDistribute, "Horizontally Distribute", null))
            {
                Tag = 4,
            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.TopAlgin, "Vertical Align Top", null))
            {
                KeyEquivalent = "t",
                Tag = 5,
            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.MiddleAlgin, "Vertical Align Center", null))
            {
                Tag = 6,
            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.BottomAlgin, "Vertical Align Bottom", null))
            {
                Tag = 7,
            });
            alignMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.VerticalDistribute, "Vertically Distribute", null))
            {
                Tag = 8,
            });

            // Entries get handlers only when there is a view model, CanAlign is true and
            // HasSelection is true. For example, with CanAlign true and HasSelection false, the
            // loop runs but wires none of the eight entries.
            if (vwModel != null)
            {
                if (vwModel.CanAlign)
                {
                    foreach (var subMenuItem in alignMenu.Items)
                    {
                        if (subMenuItem != null)
                        {
                            var menuItem = subMenuItem;
                            if (vwModel.HasSelection)
                            {
                                // Tag 1 maps to LeftAlgin and so on through tag 8,
                                // VerticalDistribute. Any other tag gets no handler.
                                switch (menuItem.Tag)
                                {
                                    case 1:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.LeftAlgin, sender, e);
                                        break;
                                    case 2:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.CenterAlgin, sender, e);
                                        break;
                                    case 3:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.RightAlgin, sender, e);
                                        break;
                                    case 4:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HorizontalDistribute, sender, e);
                                        break;
                                    case 5:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.TopAlgin, sender, e);
                                        break;
                                    case 6:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MiddleAlgin, sender, e);
                                        break;
                                    case 7:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.BottomAlgin, sender, e);
                                        break;
                                    case 8:
                                        menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.VerticalDistribute, sender, e);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            objectMenu.AddItem(alignMenuItem);

            // Four layering entries, tagged 1 to 4. Move to Front, Move Forward and Move to Back
            // have Command+F, Command+O and Command+K. Move Backward has no shortcut.
            var arrangeMenu = new NSMenu();
            var arrangenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Arrange, "Arrange ", null)) { Submenu = arrangeMenu };

            arrangeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.MoveToFront, "Move to Front", null))
            {
                KeyEquivalent = "f",
                Tag = 1,
            });
            arrangeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.MoveForward, "Move Forward", null))
            {
                KeyEquivalent = "o",
                Tag = 2,
            });
            arrangeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.MoveBackward, "Move Backward", null))
            {
                Tag = 3,
            });
            arrangeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.MoveToBack, "Move to Back", null))
            {
                KeyEquivalent = "k",
                Tag = 4,
            });

            if (vwModel != null)
            {
                // Arrange entries need only a selection. Unlike Align, there is no separate
                // capability flag.
                if (vwModel.HasSelection)
                {
                    foreach (var subMenuItem in arrangeMenu.Items)
                    {
                        if (subMenuItem != null)
                        {
                            var menuItem = subMenuItem;
                            switch (menuItem.Tag)
                            {
                                case 1:
                                    menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MoveToFront, sender, e);
                                    break;
                                case 2:
                                    menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MoveForward, sender, e);
                                    break;
                                case 3:
                                    menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MoveBackward, sender, e);
                                    break;
                                case 4:
                                    menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MoveToBack, sender, e);
                                    break;
                            }
                        }
                    }
                }
            }

            objectMenu.AddItem(arrangenuItem);

            var weldMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Weld, "Weld", null))
            {
                KeyEquivalent = "w",
            };
            // Weld is gated by canWeld, not HasSelection. Its key equivalent is Command+W.
            if (vwModel != null && vwModel.canWeld)
            {
                weldMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.Weld, sender, e);
            }
            objectMenu.AddItem(weldMenuItem);

            var makeHodlesMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.MakeHoles, "Make Holes", null));
            // Make Holes, Undo Holes and Add Border share the HasSelection gate, so they are
            // enabled or disabled together.
            if (vwModel != null && vwModel.HasSelection)
            {
                makeHodlesMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MakeHoles, sender, e);
            }
            objectMenu.AddItem(makeHodlesMenuItem);

            var undoHolesMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.UndoHoles, "Undo Holes", null));
            if (vwModel != null && vwModel.HasSelection)
            {
                undoHolesMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.UndoHoles, sender, e);
            }
            objectMenu.AddItem(undoHolesMenuItem);

            objectMenu.AddItem(NSMenuItem.SeparatorItem);

            var addBorderMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.AddBorder, "Add Border", null));
            if (vwModel != null && vwModel.HasSelection)
            {
                addBorderMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.AddBorder, sender, e);
            }
            objectMenu.AddItem(addBorderMenuItem);

            return objectMenu;
        }

        /// <summary>
        /// Builds the View menu. It holds the color pickers, grid size, ruler and grid visibility,
        /// and zoom items. The ruler and grid labels are chosen from the current view-model state
        /// when the menu is built.
        /// </summary>
        private static NSMenu CreateViewMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            // A space is appended to the localized title and becomes part of the menu-bar title.
            var viewMenu = new NSMenu(i18n.GetString2(LanguageKeys.View, "View", null) + " ");

            var canvasColorMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.CanvasColor, "Canvas Color", null));
            if (vwModel != null)
            {
                canvasColorMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.CanvasColor, sender, e);
            }
            viewMenu.AddItem(canvasColorMenuItem);

            var gridColorMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.GridColor, "Grid Color", null));
            if (vwModel != null)
            {
                gridColorMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridColor, sender, e);
            }
            viewMenu.AddItem(gridColorMenuItem);

            viewMenu.AddItem(NSMenuItem.SeparatorItem);

            var gridSizeMenu = new NSMenu();
            // The Grid Size parent item is added inline, and its five entries are appended to
            // gridSizeMenu afterwards.
            viewMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.GridSize, "Grid Size", null)) { Submenu = gridSizeMenu });

            // Tags 1 to 5 are matched in the switch below to GridSize5mm, GridSize10mm,
            // GridSize4inch, GridSize2inch and GridSize1inch. The label and the enum name do not
            // follow the same naming pattern, so the tag is what links them.
            gridSizeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.Size5mm, "5mm", null)) { Tag = 1 });
            gridSizeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.Size10mm, "10mm", null)) { Tag = 2 });
            gridSizeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.Size4inch, "¼ inch", null)) { Tag = 3 });
            gridSizeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.Size2inch, "½ inch", null)) { Tag = 4 });
            gridSizeMenu.AddItem(new NSMenuItem(i18n.GetString2(LanguageKeys.SizeInch, "1 inch", null)) { Tag = 5 });

            

            // Grid sizes need only a view model. No entry shows which size is current.
            if (vwModel != null)
            {
                foreach (var subMenuItem in gridSizeMenu.Items)
                {
                    if (subMenuItem != null)
                    {
                        var menuItem = subMenuItem;

                        switch (menuItem.Tag)
                        {
                            case 1:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridSize5mm, sender, e);
                                break;
                            case 2:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridSize10mm, sender, e);
                                break;
                            case 3:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridSize4inch, sender, e);
                                break;
                            case 4:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridSize2inch, sender, e);
                                break;
                            case 5:
                                menuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.GridSize1inch, sender, e);
                                break;
                        }
                    }
                }
            }

            viewMenu.AddItem(NSMenuItem.SeparatorItem);


            // The label reflects the ruler's state at build time. A visible ruler shows Hide
            // Ruler; a hidden ruler or a null view model shows Display Ruler. Both branches keep
            // Command+R and publish the same HideRuler value, so the receiver gets that value for
            // either label.
            if (vwModel != null && vwModel.IsRulerVisible)
            {
                var rulerMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.HideRuler, "Hide Ruler", null));
                rulerMenuItem.KeyEquivalent = "r";
                if (vwModel != null)
                {
                    rulerMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HideRuler, sender, e);
                }
                viewMenu.AddItem(rulerMenuItem);
            }
            else
            {
                var rulerMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.DisplayRuler, "Display Ruler", null));
                rulerMenuItem.KeyEquivalent = "r";
                if (vwModel != null)
                {
                    rulerMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HideRuler, sender, e);
                }
                viewMenu.AddItem(rulerMenuItem);
            }

            // Follows the same scheme as the ruler, with Command+G. Both the Hide Grid and Display
            // Grid labels publish HideGrid.
            if (vwModel != null && vwModel.IsGridVisible)
            {
                var gridMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.HideGrid, "Hide Grid", null));
                gridMenuItem.KeyEquivalent = "g";
                if (vwModel != null)
                {
                    gridMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HideGrid, sender, e);
                }
                viewMenu.AddItem(gridMenuItem);
            }
            else
            {
                var gridMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.DisplayGrid, "Display Grid", null));
                gridMenuItem.KeyEquivalent = "g";
                if (vwModel != null)
                {
                    gridMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.HideGrid, sender, e);
                }
                viewMenu.AddItem(gridMenuItem);
            }

            viewMenu.AddItem(NSMenuItem.SeparatorItem);

            var zoomInMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ZoomIn, "Zoom In", null));
            // Command+Plus and Command+Minus. Zoom to Canvas and Zoom to Selection use Command+9
            // and Command+0.
            zoomInMenuItem.KeyEquivalent = "+";
            if (vwModel != null)
            {
                zoomInMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ZoomIn, sender, e);
            }
            viewMenu.AddItem(zoomInMenuItem);

            var zoomOutMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ZoomOut, "Zoom Out", null));
            zoomOutMenuItem.KeyEquivalent = "-";
            if (vwModel != null)
            {
                zoomOutMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ZoomOut, sender, e);
            }
            viewMenu.AddItem(zoomOutMenuItem);

            var zoomToCanvasMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ZoomToCanvas, "Zoom to Canvas", null));
            zoomToCanvasMenuItem.KeyEquivalent = "9";
            if (vwModel != null)
            {
                zoomToCanvasMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ZoomToCanvas, sender, e);
            }
            viewMenu.AddItem(zoomToCanvasMenuItem);

            var zoomToSelectionMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ZoomToSelection, "Zoom to Selection", null));
            zoomToSelectionMenuItem.KeyEquivalent = "0";
            // Zoom to Selection is gated only on the view model, not on HasSelection.
            if (vwModel != null)
            {
                zoomToSelectionMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ZoomToSelection, sender, e);
            }
            viewMenu.AddItem(zoomToSelectionMenuItem);

            return viewMenu;
        }

        /// <summary>
        /// Builds the Output menu. Machine management and connection setup need only a view model.
        /// Machine information and firmware update also need a non-empty machine list. Send to
        /// Machine additionally needs StartButtonEnabled.
        /// </summary>
        private static NSMenu CreateOutputMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            var outputMenu = new NSMenu(i18n.GetString2(LanguageKeys.Output, "Output", null));

            var manageMachineMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.ManageMachineTitle, "Manage Machines", null));
            if (vwModel != null)
            {
                manageMachineMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.ManageMachine, sender, e);
            }
            outputMenu.AddItem(manageMachineMenuItem);

            var connectionMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.SetupNewConnection, "Setup Connection", null));
            if (vwModel != null)
            {
                connectionMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SetupNewConnection, sender, e);
            }
            outputMenu.AddItem(connectionMenuItem);

            var machineInfoMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.MachineInformation, "Machine Information", null));
            // Command+I.
            machineInfoMenuItem.KeyEquivalent = "i";
            // CraftingMachinesListIsEmpty is inverted here. With no machines known, Machine
            // Information and Update Firmware stay disabled even though Manage Machines is
            // enabled.
            if (vwModel != null && !vwModel.CraftingMachinesListIsEmpty)
            {
                machineInfoMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.MachineInformation, sender, e);
            }

            outputMenu.AddItem(machineInfoMenuItem);

            var firmwareUpdateMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.FirmWareUpdate, "Update Firmware", null));
            if (vwModel != null && !vwModel.CraftingMachinesListIsEmpty)
            {
                firmwareUpdateMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.FirmwareUpdate, sender, e);
            }
            outputMenu.AddItem(firmwareUpdateMenuItem);

            outputMenu.AddItem(NSMenuItem.SeparatorItem);

            var sendToMachineMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.SendToMachine, "Send to Machine", null));
            // All three conditions must hold. For example, StartButtonEnabled true with an empty
            // machine list leaves Send to Machine disabled.
            if (vwModel != null && vwModel.StartButtonEnabled && !vwModel.CraftingMachinesListIsEmpty)
            {
                sendToMachineMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.SendToMachine, sender, e);
            }
            outputMenu.AddItem(sendToMachineMenuItem);

            return outputMenu;
        }

        /// <summary>
        /// Builds the Window menu. Minimize and Zoom work through standard AppKit selectors rather
        /// than Activated handlers. The last item launches the application by process name. Neither
        /// vwModel nor currentPage is read.
        /// </summary>
        private static NSMenu CreateWindowMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel, String currentPage)
        {
            var windowMenu = new NSMenu(i18n.GetString2(LanguageKeys.Window, "Window", null));

            var minimizeMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Minimize, "Minimize", null));
            minimizeMenuItem.KeyEquivalent = "m";
            // Setting Action without a target sends performMiniaturize: along the responder chain.
            // AppKit enables the item only when the key window, or another responder, handles that
            // selector. Command+M.
            minimizeMenuItem.Action = new Selector("performMiniaturize:");
            windowMenu.AddItem(minimizeMenuItem);

            var zoomMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.Zoom, "Zoom", null));
            // performZoom: is sent the same way, toggling the key window between its standard size
            // and its user size.
            zoomMenuItem.Action = new Selector("performZoom:");
            windowMenu.AddItem(zoomMenuItem);

            windowMenu.AddItem(NSMenuItem.SeparatorItem);

            var quasabexMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.QuasaBexWindow, "quasaBex", null));
            quasabexMenuItem.Activated += (sender, e) =>
            {
                // Attached unconditionally. It asks NSWorkspace to launch an application named
                // after the current process, NSProcessInfo's ProcessName.
                NSWorkspace.SharedWorkspace.LaunchApplication(NSProcessInfo.ProcessInfo.ProcessName);
            };
            windowMenu.AddItem(quasabexMenuItem);

            return windowMenu;
        }

        /// <summary>
        /// Builds the Help menu with one item. With a view model, the item publishes quasaBexHelp
        /// for the subscriber to handle. Without one, it opens the help page itself.
        /// </summary>
        private static NSMenu CreateHelpMenu(II18n i18n, CraftingMachineCanvasPageViewModel vwModel)
        {
            // The Help title carries a trailing space, as the View title does.
            var helpMenu = new NSMenu(i18n.GetString2(LanguageKeys.Help, "Help", null) + " ");

            var helpMenuItem = new NSMenuItem(i18n.GetString2(LanguageKeys.VisitSinger, "Visit www.vendor.example", null));
            if (vwModel != null)
            {
                helpMenuItem.Activated += (sender, e) => MenuItemActivated(AppMenuItem.quasaBexHelp, sender, e);
            }
            else {
                MenuBuilder menuBuilder = new MenuBuilder();
                helpMenuItem.Activated += (sender, e) => {
                    // Without a view model there is no subscriber to route through, so the help
                    // page is opened in the default browser through NSWorkspace.
                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.vendor.example/pages/help"));
                };            
            }

            helpMenu.AddItem(helpMenuItem);

            return helpMenu;
        }

        /// <summary>
        /// The shared route for almost every item handler: it publishes the chosen AppMenuItem on
        /// the Prism RightClickEvent. The sender and event arguments are not forwarded, so
        /// subscribers see only the enum value.
        /// </summary>
        private static void MenuItemActivated(AppMenuItem menuItem, object sender, EventArgs e)
        {
            // The aggregator is resolved from the Prism container on each activation rather than
            // cached when the menu is built.
            var eventAggregator = PrismApplicationBase.Current.Container.Resolve <IEventAggregator >();

            // Without an aggregator, the click is dropped silently: nothing is published and no
            // error is shown.
            if (eventAggregator == null)
            {
                return;
            }
            // Publish delivers to the subscribers registered on RightClickEvent at that moment. If
            // none are registered, the click has no effect.
            eventAggregator.GetEvent<RightClickEvent>().Publish(menuItem);
           
        }


         /// <summary>
         /// Called only from the sign-out item's closure, on the instance created in CreateAppMenu.
         /// </summary>
         void HandleSignOutMenuItem()
        {
            try
            {
                // The cast makes this MessagingCenter.Send<object, string> with an empty string
                // argument. Only subscribers registered for "SignoutAction" with sender type
                // object and argument type string receive it.
                MessagingCenter.Send(this as object, "SignoutAction", "");
            }
            catch (Exception ex)
            {
                // A failure while sending is written to the console and swallowed, so the menu
                // click neither throws nor reports anything to the user.
                Console.WriteLine("An error occurred while sending the message: " + ex.Message);
            }
           
        }
    }
}
