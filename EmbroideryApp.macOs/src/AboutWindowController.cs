/*
 * Shows one shared About window loaded from the "AboutWindow" nib and fills its labels with the
 * app name and short version from the main bundle's info dictionary. The shared instance is
 * created on first access. The isWindowOpen flag is set by ShowWindow and cleared by both Close
 * and the window's WillClose event, so reopening after the user closes the window takes the
 * first-show path again.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace EmbroideryApp.macOs
{
    [Register("AboutWindowController")]
    public class AboutWindowController : NSWindowController
    {
        private static AboutWindowController sharedInstance;
        private bool isWindowOpen = false;
        /// <summary>
        /// Created lazily on first read through the parameterless constructor, so the nib is loaded
        /// only when the About window is first requested.
        /// </summary>
        public static AboutWindowController SharedInstance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new AboutWindowController();
                }
                return sharedInstance;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public AboutWindowController(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWindowController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public AboutWindowController() : base("AboutWindow")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Hooking WillClose means any close clears isWindowOpen, including the title-bar
            // button and not only Close().
            Window.WillClose += WindowWillCloseHandler;
        }

        #endregion

        //strongly typed window accessor
        public new AboutWindow Window
        {
            get
            {
                return (AboutWindow)base.Window;
            }
        }

        public void ShowWindow()
        {
            if (Window == null)
            {
                return;
            }

            if (!isWindowOpen)
            {
                // The first show is queued on the main thread, so isWindowOpen becomes true when
                // that block runs, not when ShowWindow returns.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    Window.IsVisible = true;
                    Window.MakeKeyWindow();
                    Window.OrderFrontRegardless();
                    isWindowOpen = true;
                });
            }
            else
            {
                // Already shown, so the window is only brought forward and made key.
                Window.MakeKeyWindow();
                Window.OrderFrontRegardless();
            }
        }

        public override void Close()
        {
            // Does nothing unless the window is marked open, so a repeated Close, or a Close
            // before the first show, is ignored.
            if (Window != null && isWindowOpen)
            {
                Window.Close();
                isWindowOpen = false;
            }

        }

        private void WindowWillCloseHandler(object sender, EventArgs e)
        {
            isWindowOpen = false; // Reset flag when window will close
        }

        [Outlet]
        AppKit.NSTextField appName { get; set; }

        [Outlet]
        AppKit.NSTextField version { get; set; }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Clears only the resizable and minimise bits and keeps the other style flags, so the
            // About window has a fixed size and has no minimise button.
            Window.StyleMask &= ~(NSWindowStyle.Resizable | NSWindowStyle.Miniaturizable);

            var appVersion = Foundation.NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] as Foundation.NSString;
            var appNameValue = Foundation.NSBundle.MainBundle.InfoDictionary["CFBundleName"] as Foundation.NSString;
            
            // A version of 2.1 shows as "Version: 2.1". If either the outlet or the key is
            // missing, the label keeps its nib text and a line is written to the console.
            if (version != null && appVersion != null)
            {
                version.StringValue = "Version: " + appVersion;
            }
            else
            {
                Console.WriteLine("appVersion is null");
            }
            
            if (appName != null && appNameValue != null)
            {
                appName.StringValue = appNameValue;
            }
            else
            {
                Console.WriteLine("appName or appNameValue is null");
            }

        }

        private void ReleaseDesignerOutlets()
        {
            if (appName != null)
            {
                appName.Dispose();
                appName = null;
            }

            if (version != null)
            {
                version.Dispose();
                version = null;
            }
        }
    }
}
