using AppKit;
using CoreGraphics;
using EmbroideryApp.Effects;
using EmbroideryApp.macOs.Renderers;
using Foundation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    /// <summary>
    /// Button that darkens while hovered and shows a tooltip from TooltipEffect.
    /// </summary>
    public class HoverColorButtonRenderer : ButtonRenderer
    {
        NSTrackingArea trackingArea;
        /// <summary>
        /// Restored on exit; it is recaptured only on the first enter, so a later hover cannot
        /// store a color that is already dimmed.
        /// </summary>
        NSColor originalBackgroundColor;
        bool isEntered;
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                trackingArea = new NSTrackingArea(Control.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
                Control.AddTrackingArea(trackingArea);
                // Taken at creation so MouseExited has a color to restore even without a prior
                // enter.
                originalBackgroundColor = Control.Layer.BackgroundColor.ToNSColor();
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            // Disabled buttons keep their color and get no tooltip.
            if (!Control.Enabled)
            {
                // Button is disabled and does not respond to hover
                return;
            }
            if (!isEntered)
            {
                //Store Button's Original Color 
                originalBackgroundColor = Control.Layer.BackgroundColor.ToNSColor();
            }
            isEntered = true;
            //The exception is made for ShapesDesignButton to keep the same color
            if (Control.GetAccessibilityIdentifier() == "shapesdesignbutton")
            {
                // This button gets a fixed translucent gray rather than a dim of its own color.
                Control.Layer.BackgroundColor = NSColor.LightGray.ColorWithAlphaComponent(0.2f).CGColor;
            }
            else
            {
                //Mouse Enter for all buttons (hover color is a slight dim of its original color)
                Control.Layer.BackgroundColor = DimColor(originalBackgroundColor).CGColor;
            }
            // An empty or null tooltip leaves any earlier ToolTip value on the control.
            var tooltipText = TooltipEffect.GetText(Element);
            if (tooltipText != null && tooltipText != string.Empty)
            {
                base.MouseEntered(theEvent);
                Control.ToolTip = TooltipEffect.GetText(Element);
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            //Set color back to original color
            Control.Layer.BackgroundColor = originalBackgroundColor.CGColor;
            isEntered = false;
        }

        public override void UpdateTrackingAreas()
        {
            // The tracking area is rebuilt on each layout because it was created with a fixed
            // rectangle, the bounds at that time.
            Control.RemoveTrackingArea(trackingArea);
            trackingArea = new NSTrackingArea(Control.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            Control.AddTrackingArea(trackingArea);
            // Fix visual color bug when going from NSTrackingArea to &AreaBack options
            if (Control.GetAccessibilityIdentifier() == "shapesdesignbutton" || isEntered)
            {
                Control.Layer.BackgroundColor = originalBackgroundColor.CGColor;
            }
        }

        //Function to calculate color dim 
        private NSColor DimColor(NSColor color)
        {
            // Assumes a color space with at least three components read as red, green and blue; a
            // grayscale color has fewer and would index past the end.
            nfloat[] colorComponents = color.CGColor.Components;
            float alpha = (float)color.AlphaComponent;
            // Each channel keeps 80 percent of its value, e.g. red 0.5 becomes 0.4. Alpha is not
            // changed.
            float dimFactor = 0.8f; 
            float newRed = (float)(colorComponents[0] * dimFactor);
            float newGreen = (float)(colorComponents[1] * dimFactor);
            float newBlue = (float)(colorComponents[2] * dimFactor);
            return NSColor.FromDeviceRgba(newRed, newGreen, newBlue, alpha);
        }

    }
    // Extension method for CGColor to convert to NSColor
    public static class NSColorExtensions
    {
        //Convert CGColor to NSColor
        public static NSColor ToNSColor(this CGColor color)
        {
            return NSColor.FromCGColor(color);
        }

    }

}
