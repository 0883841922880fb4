/*
 * Acts as the macOS application delegate for a Prism-based Xamarin.Forms app: it creates the main
 * window, registers Mac implementations of shared services and controls quitting. On launch it
 * initialises the plugins, loads App and installs the logged-out menu. After that it rebuilds the
 * main menu whenever an "EnableTopMenu" message arrives with a login status. Local event monitors
 * turn Command+scroll over an active canvas into zoom commands, and arrow keys into published
 * RightClickEvent actions. ApplicationShouldTerminate asks the quit-confirmation service whether a
 * cut job is running or the canvas is unsaved, and shows a modal alert to decide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using EmbroideryApp.Helpers;
using EmbroideryApp.macOs.CustomControls;
using EmbroideryApp.macOs.Renderers;
using EmbroideryApp.macOs.Services;
using EmbroideryApp.macOS;
using EmbroideryApp.Models.MenuItemModel;
using EmbroideryApp.Resources.Localization;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels;
using Foundation;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Services;
using Security;
using UserNotifications;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs
{
    [Register("AppDelegate")]
    public class AppDelegate : FormsApplicationDelegate, IPlatformInitializer, IUNUserNotificationCenterDelegate
    {
        /// <summary>
        /// The only window this delegate creates. MainWindow returns it, and the reopen and quit
        /// paths bring it forward.
        /// </summary>
        private NSWindow window;

        public AppDelegate()
        {
            var formSize = new CGRect(x: 200, y: 1000, width: 1024, height: 768);
            var styleMask = NSWindowStyle.Titled | NSWindowStyle.Resizable | NSWindowStyle.Miniaturizable | NSWindowStyle.Closable;
            window = new NSWindow(formSize, styleMask, NSBackingStore.Buffered, false);
            window.Title = "Xamarin.Forms on Mac!";
            window.TitleVisibility = NSWindowTitleVisibility.Hidden;

            Xamarin.Essentials.DisplayInfo displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

            double screenHeight = displayInfo.Height;
            double screenWidth = displayInfo.Width;

            // The minimum size is 1024×768 only when the display exceeds that in both directions;
            // otherwise it is 80% of the display. For example, 1280×720 fails the height test and
            // gives a 1024×576 minimum.
            if (screenWidth > 1024 && screenHeight > 768)
            {
                window.MinSize = new CGSize(width: 1024, height: 768);
            }
            else
            {
                window.MinSize = new CGSize(width: screenWidth * 0.8, height: screenHeight * 0.8);
            }

        }

        public override NSWindow MainWindow
        {
            get { return window; }
        }


        public override void DidFinishLaunching(NSNotification notification)
        {
            ColorPicker.macOS.ColorPickerEffectsMacOS.Init();
            // The plugin and Forms initialisation calls come before LoadApplication constructs
            // App, and base.DidFinishLaunching runs after App is loaded.
            Forms.Init();
            Rg.Plugins.Popup.Popup.Init();
            CreateAccessGroupInKeychain();
            LoadApplication(new App(this));
            base.DidFinishLaunching(notification);

            // On a logged-in status it builds the canvas menu, bound to the resolved canvas view
            // model only when isEnabled is true. Any other status builds the login menu as
            // NotLoggedIn.
            MessagingCenter.Subscribe<Object, (bool isEnabled, int loginStatus)>(this, "EnableTopMenu", (sender, args) =>
            {
                var isEnabled = args.isEnabled;
                var loginStatus = args.loginStatus;
                if (loginStatus == (int)LoginStatus.LoggedIn)
                {
                    // Only the logged-in branch hops to the main thread before resolving the view
                    // model and swapping the menu. The other branch replaces the menu on the
                    // thread that sent the message.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewModels.CraftingMachineCanvasPageViewModel vwModel = App.Container?.Resolve<ViewModels.CraftingMachineCanvasPageViewModel>();
                        var menu = isEnabled ? EmbroideryApp.macOS.MenuBuilder.BuildMenu(vwModel, "canvas", loginStatus) : EmbroideryApp.macOS.MenuBuilder.BuildMenu(null, "canvas", loginStatus);
                        NSApplication.SharedApplication.MainMenu = menu;
                    });
                }
                else
                {
                    var menu = EmbroideryApp.macOS.MenuBuilder.BuildMenu(null, "login", (int)LoginStatus.NotLoggedIn);
                    NSApplication.SharedApplication.MainMenu = menu;
                }

            });

            // Installs the logged-out menu at launch, before any EnableTopMenu message can arrive.
            var menu = EmbroideryApp.macOS.MenuBuilder.BuildMenu(null, "login", (int)LoginStatus.NotLoggedIn);
            NSApplication.SharedApplication.MainMenu = menu;

            ActivateMouseClick();
            // A second KeyDown monitor, alongside the one from ActivateMouseClick. Any monitor
            // that returns null swallows the event.
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, KeyEvent);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IAnalytics, Services.Analytics>();
            containerRegistry.RegisterSingleton<IRemoteConfig, RemoteConfigStatic>();
            containerRegistry.RegisterSingleton<ILibSodium, LibSodiumMac>();
            containerRegistry.RegisterSingleton<IZeroconf, Zeroconf_Mac>();
            containerRegistry.RegisterSingleton<IMomentoUsbFactory, MomentoUsbFactoryMac>();
            containerRegistry.RegisterSingleton<IAppFileService, AppFileServiceMac>();
            containerRegistry.RegisterSingleton<IWindowsToolbarTitleService, MacTitleService>();
            // Resolved now, before the override is registered, so that MacDialogService wraps the
            // previously registered dialog service and not itself.
            var prismDialog = PrismApplicationBase.Current.Container.Resolve<IPageDialogService>();
            containerRegistry.RegisterSingleton<IPageDialogService>(() =>
             {
                 return (IPageDialogService)new MacDialogService(prismDialog);
             });
            containerRegistry.RegisterSingleton<IWindowPointerListenerService, RightClickRenderer>();
        }

        public override void WillTerminate(Foundation.NSNotification notification)
        {

        }
        /// <summary>
        /// Closing the last window keeps the app running. ApplicationShouldHandleReopen then shows
        /// the window again when the Dock icon is clicked.
        /// </summary>
        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {

            return false;
        }

        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            if (!hasVisibleWindows)
            {
                window.MakeKeyAndOrderFront(this);
            }
            return true;
        }

        /// <summary>
        /// Runs a modal warning alert with two buttons and maps the pressed button to a terminate
        /// reply. With showSaveOption, Save cancels the quit: it marks the app as brought back from
        /// the Dock, shows the window and sends "AppResumed". Don't Save marks the exit as skipping
        /// autosave, sends "AppResumed" and quits now. Without showSaveOption, Yes quits now and No
        /// cancels and shows the window.
        /// </summary>
        public NSApplicationTerminateReply ShowConfirmationDialog(string title, string message, bool showSaveOption, II18n i18n)
        {

            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = title,
                InformativeText = message
            };

            if (showSaveOption)
            {
                alert.AddButton(i18n.GetString2(LanguageKeys.Save, "Save"));
                alert.AddButton(i18n.GetString2(LanguageKeys.DontSave, "Don't Save"));
            }
            else
            {
                alert.AddButton(i18n.GetString2(LanguageKeys.Yes, "Yes"));
                alert.AddButton(i18n.GetString2(LanguageKeys.No, "No"));
            }

            // Button codes follow AddButton order, so the first added button returns
            // NSAlertButtonReturn.First. Any response other than the two buttons falls through to
            // Cancel.
            long response = (long)alert.RunModal();

            switch (response)
            {
                case (long)NSAlertButtonReturn.First:
                    if (showSaveOption)
                    {
                        DependencyService.Get<IQuitConfirmationServiceMac>().BringToFrontFromDock = true;
                        window.MakeKeyAndOrderFront(this);
                        MessagingCenter.Send<Object>(this, "AppResumed");
                        return NSApplicationTerminateReply.Cancel; // Cancel termination
                    }
                    else
                    {


                        return NSApplicationTerminateReply.Now; // Allow termination
                    }

                case (long)NSAlertButtonReturn.Second:
                    if (showSaveOption)
                    {
                        DependencyService.Get<IQuitConfirmationServiceMac>().AppExitWithoutAutoSave = true;
                        MessagingCenter.Send<Object>(this, "AppResumed");

                        return NSApplicationTerminateReply.Now; // Allow termination
                    }
                    else
                    {
                        window.MakeKeyAndOrderFront(this);
                        return NSApplicationTerminateReply.Cancel; // Cancel termination
                    }
            }

            return NSApplicationTerminateReply.Cancel; // Cancel termination by default
        }
        /// <summary>
        /// A print-and-cut job in progress takes precedence over unsaved changes. With neither, the
        /// app quits immediately.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            var quitConfimation = DependencyService.Get<IQuitConfirmationServiceMac>();
            var i18n = PrismApplicationBase.Current.Container.Resolve<II18n>();
            if (quitConfimation.IsPrintAndCutInProgress)
            {
                return ShowConfirmationDialog(i18n.GetString2(LanguageKeys.Warning, "Warning"), i18n.GetString2(LanguageKeys.CuttingInProgress, "Your project is currently in progress."), false, i18n);
            }
            else if (quitConfimation != null && quitConfimation.HasUnsavedChanges)
            {
                return ShowConfirmationDialog(i18n.GetString2(LanguageKeys.UnsavedCanvas, "Unsaved Canvas"), i18n.GetString2(LanguageKeys.UnsavedCanvasText, "Do you want to save the canvas before quitting the app?"), true, i18n);
            }
            return NSApplicationTerminateReply.Now; // Allow termination by default
        }

        /// <summary>
        /// Runs on every launch before App is loaded, adding a generic-password record tagged with
        /// the bundle identifier and an access group.
        /// </summary>
        private void CreateAccessGroupInKeychain()
        {
            var record = new SecRecord(SecKind.GenericPassword)
            {
                Account = "quasaBex",
                Service = NSBundle.MainBundle.BundleIdentifier,
                AccessGroup = "YOUR_TEAM_ID.com.jallera.design"
            };
            SecKeyChain.Add(record);
        }

        /// <summary>
        /// Only Command+scroll is intercepted, and only while the canvas area is active. A positive
        /// deltaY sends ZoomIn, a negative one sends ZoomOut, and even a zero-delta scroll is
        /// swallowed. Every other key or scroll event is returned unchanged.
        /// </summary>
        private void ActivateMouseClick()
        {
            // With this method we can get the mouse events install the local event monitor
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown | NSEventMask.ScrollWheel, delegate (NSEvent theEvent)
            {
                if (ShortcutKeys.CanvasAreaActivated())
                {
                    if (((long)theEvent.ModifierFlags & (long)NSEventModifierMask.CommandKeyMask) != 0 && theEvent.Type == NSEventType.ScrollWheel)
                    {
                        var deltaY = (float)theEvent.ScrollingDeltaY;
                        if (deltaY > 0)
                        {
                            ShortcutKeys.ShotCutKeyAction(0, AppMenuItem.ZoomIn);
                            return null;
                        }
                        else if (deltaY < 0)
                        {
                            ShortcutKeys.ShotCutKeyAction(0, AppMenuItem.ZoomOut);
                            return null;
                        }
                        return null;
                    }

                }
                return theEvent;
            });
        }

        /// <summary>
        /// Maps the four arrow key codes to arrow menu items. A matching key is consumed and
        /// published, unless a top toolbar item is selected, in which case the event passes through
        /// unchanged like any other key.
        /// </summary>
        AppKit.NSEvent KeyEvent(AppKit.NSEvent theEvent)
        {
            bool IsAnyTopToolbarItemSelected = CraftingMachineCanvasPageViewModel.IsAnyTopToolbarItemSelected;
            // Check if the event is a KeyDown event
            if (theEvent.Type == NSEventType.KeyDown)
            {
                Dictionary<int, AppMenuItem> menuItemDictionary = new Dictionary<int, AppMenuItem>();

                menuItemDictionary.Add((int)NSKey.RightArrow, AppMenuItem.ArrowRight);
                menuItemDictionary.Add((int)NSKey.LeftArrow, AppMenuItem.ArrowLeft);
                menuItemDictionary.Add((int)NSKey.UpArrow, AppMenuItem.ArrowUp);
                menuItemDictionary.Add((int)NSKey.DownArrow, AppMenuItem.ArrowDown);

                if (menuItemDictionary.TryGetValue((int)theEvent.KeyCode, out var arrowMenuItm))
                {
                    if (IsAnyTopToolbarItemSelected)
                    {
                        return theEvent;
                    }
                    HandleArrowKeyAction(arrowMenuItm);
                    return null;
                }
            }
            return theEvent;
        }

        /// <summary>
        /// Publishes through Prism's event aggregator. If the container returns no aggregator,
        /// nothing is published.
        /// </summary>
        private static void HandleArrowKeyAction(AppMenuItem menuItem)
        {
            var eventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
            eventAggregator?.GetEvent<RightClickEvent>().Publish(menuItem);
        }
    }


}
