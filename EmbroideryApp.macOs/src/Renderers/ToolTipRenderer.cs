/*
 * Shows the tooltip text attached to a Xamarin.Forms label through TooltipEffect when the mouse
 * enters it. A tracking area on the native control routes enter and exit events to this renderer
 * and is rebuilt whenever tracking areas are updated.
 */
using AppKit;
using EmbroideryApp.Effects;
using EmbroideryApp.macOs.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    public class ToolTipRenderer : LabelRenderer
    {
        NSTrackingArea trackingArea;
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var shapeTool = Element;
            if (Control != null)
            {
                trackingArea = new NSTrackingArea(Control.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
                Control.AddTrackingArea(trackingArea);
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            var tooltipText = TooltipEffect.GetText(Element);
            // With null or empty text the tooltip is left unset and the base handler is not
            // called.
            if (tooltipText != null && tooltipText != string.Empty)
            {
                base.MouseEntered(theEvent);
                Control.ToolTip = TooltipEffect.GetText(Element);
            }

        }

        public override void MouseExited(NSEvent theEvent)
        {
            var tooltipText = TooltipEffect.GetText(Element);
            if (tooltipText != null && tooltipText != string.Empty)
            {
                base.MouseExited(theEvent);
            }
        }

        public override void UpdateTrackingAreas()
        {
            // The area keeps the rect it was created with, so it is replaced to match the
            // control's current bounds.
            Control.RemoveTrackingArea(trackingArea);
            trackingArea = new NSTrackingArea(Control.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            Control.AddTrackingArea(trackingArea);
        }
    }
}
