/*
 * Renders a Xamarin.Forms entry on macOS as a borderless field with no focus ring that loses focus
 * when the user clicks elsewhere in the app. On attach it styles the control, adds a click
 * recognizer and installs a local left-mouse-down monitor, which Dispose removes. The key monitor,
 * when installed, unfocuses the element on certain key codes.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System.ComponentModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    public class CustomTransparentEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Token returned by the local event monitor; it has to be passed back to
        /// NSEvent.RemoveMonitor, or the monitor keeps firing.
        /// </summary>
        private NSObject _mouseDownObserver;
        private NSObject _keyBoardObserver;
        readonly TimeSpan doubleClickThreshold = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Time of the last click counted by HandleClick; it starts at DateTime.MinValue, so the
        /// first click always counts.
        /// </summary>
        DateTime lastClickTime;
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                SetCustomAppearance();
                SubscribeToMouseEvents();
            }
        }

        private void SetCustomAppearance()
        {
            Control.FocusRingType = NSFocusRingType.None;
            Control.Bordered = false;
            Control.AllowsEditingTextAttributes = false;
            CGRect myFrame = new CGRect(0, 25, Control.Frame.Width, Control.Frame.Height);
            Control.Frame = myFrame;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // The style is reapplied after the base renderer has handled the password change.
            if (Control != null && e.PropertyName == Entry.IsPasswordProperty.PropertyName)
            {
                Control.Bordered = false;
                Control.FocusRingType = NSFocusRingType.None;
                // Only the native string drops U+2028 line separators; the element's Text keeps
                // them.
                if (Element.Text != null && Element.Text.Contains('\u2028'))
                {
                    Control.StringValue = Element.Text.Replace("\u2028", "");
                }
            }
        }

        private void SubscribeToMouseEvents()
        {
            // Subscribe to left mouse click events.
            NSClickGestureRecognizer nSClickGestureRecognizer = new NSClickGestureRecognizer(HandleClick);
            Control.AddGestureRecognizer(nSClickGestureRecognizer);

            // A local monitor sees left-button presses anywhere in this app's windows, not only on
            // this field. Returning the event lets it go on to its normal target.
            _mouseDownObserver = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown, (mouseEvent) =>
            {
                if (Control != null)
                {
                    // LocationInWindow is in window coordinates while Bounds is in the control's
                    // own coordinates, so the point is converted to the control's coordinates
                    // before the test.
                    if (!Control.Bounds.Contains(Control.ConvertPointFromView(mouseEvent.LocationInWindow, null)))
                    {
                        Element?.Unfocus();
                        // Clicked outside the renderer
                    }
                }
                return mouseEvent;
            });
        }

        private void UnsubscribeFromMouseEvents()
        {
            if (_mouseDownObserver != null)
            {
                NSEvent.RemoveMonitor(_mouseDownObserver);
                _mouseDownObserver = null;
            }
        }

        private void SubscribeToKeyBoardEvents()
        {
            _keyBoardObserver = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown | NSEventMask.KeyUp, KeyEventHandler);
        }

        private void UnsubscribeFromKeyBoardEvents()
        {
            if (_keyBoardObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyBoardObserver);
                _keyBoardObserver = null;
            }
        }

        private NSEvent KeyEventHandler(NSEvent keyEvent)
        {
            ushort enterKeyCode = 48; // Tab key
            ushort escapeKeyCode = 36; // Return key
            ushort posChangeKeyCode = 53; // Escape key
            ushort eventKeyCode = keyEvent.KeyCode;
            // Any of the three listed key codes ends editing, and the event is still returned so
            // the key is handled as usual.
            if (eventKeyCode == enterKeyCode || eventKeyCode == escapeKeyCode || eventKeyCode == posChangeKeyCode)
            {
                Element?.Unfocus();
            }
            return keyEvent;
        }

        private void HandleClick()
        {
            // Clicks within 500 ms of the last counted one are ignored and do not move
            // lastClickTime: after a click counted at 0 ms, a click at 300 ms is dropped and one
            // at 600 ms is counted.
            if (DateTime.Now - lastClickTime < doubleClickThreshold)
                return;

            lastClickTime = DateTime.Now;
        }

        protected override void Dispose(bool disposing)
        {
            // Monitors are removed only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                UnsubscribeFromMouseEvents();
                UnsubscribeFromKeyBoardEvents();
            }

            base.Dispose(disposing);
        }
    }
}
