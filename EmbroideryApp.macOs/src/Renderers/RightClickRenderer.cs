/*
 * Shows a context menu on right-click over a custom content view and reports its opening and
 * closing through ContextMenu. A right-button press publishes the opened event. The release, if
 * observing is on, builds the menu, shows it and then publishes the closed event. Observing is
 * switched by the IWindowPointerListenerService methods; the pointer-wheel members do nothing
 * here.
 */
using AppKit;
using EmbroideryApp.CustomControls;
using EmbroideryApp.macOs.CustomControls;
using EmbroideryApp.Services;
using System;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    public class RightClickRenderer : ViewRenderer<CustomContentView, NSView>,IWindowPointerListenerService
    {
        NSTrackingArea trackingArea;
        NSMenu nSMenu;
        ContextMenu nSView = new ContextMenu();
        /// <summary>
        /// Static, so turning observing on or off affects every instance of this renderer at once.
        /// </summary>
        static bool startObserve = true;
        public RightClickRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomContentView> e)
        {
            base.OnElementChanged(e);
            trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            AddTrackingArea(trackingArea);
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            nSView.ContextMenuOpened();
            base.RightMouseDown(theEvent);
        }

        public override void RightMouseUp(NSEvent theEvent)
        {
            if (startObserve)
            {
                nSMenu = nSView.CreateContextMenu();
                nSMenu.Update();
                // PopUpContextMenu returns only once the menu has been dismissed, so the closed
                // event follows the user's choice.
                NSMenu.PopUpContextMenu(nSMenu, theEvent, this);
                nSView.ContextMenuClosed();
                base.RightMouseUp(theEvent);
            }
        }

        public override void UpdateTrackingAreas()
        {
            // A tracking area keeps the rect it was created with, so it is rebuilt here to follow
            // the view's current bounds.
            RemoveTrackingArea(trackingArea);
            trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            AddTrackingArea(trackingArea);
        }

        public void StartObserving(Action pointerWheelZoomIn, Action pointerWheelZoomOut)
        {
        }

        public void StopObserving()
        {
        }

        //Dynamically stop and start Observing, based on the page
        public void StartObservingRightClick(Type srcPageType)
        {
            // The page type is not used; any call turns observing back on.
            startObserve = true;
        }

        public void StopObservingRightClick()
        {
            startObserve = false;
        }
    }
}
