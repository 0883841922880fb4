/*
 * Replaces the native control of a Xamarin.Forms RadioButton with a custom view that draws a check
 * mark when checked. The renderer keeps the view's IsChecked in step with the element. A click on
 * the view sets the element checked, and that change comes back through OnElementPropertyChanged.
 */
using System.ComponentModel;
using CoreGraphics;
using EmbroideryApp.Effects;
using EmbroideryApp.macOs.Renderers;
using Foundation;
using Xamarin.Forms;
using AppKit;
using Xamarin.Forms.Platform.MacOS;
using RadioButton = Xamarin.Forms.RadioButton;

namespace EmbroideryApp.macOs.Renderers
{
    public class CustomRadioButtonRenderer : ViewRenderer<RadioButton, NSView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<RadioButton> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                // The view holds a reference to the element so its mouse handler can write
                // IsChecked back.
                SetNativeControl(new CustomRadioButtonView { Element = e.NewElement, IsChecked = e.NewElement.IsChecked });
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Unchecking reaches the view only through this path, when the element's IsChecked
            // turns false.
            if (e.PropertyName == RadioButton.IsCheckedProperty.PropertyName && Control is CustomRadioButtonView view)
                view.IsChecked = Element.IsChecked;
        }
    }

    public class CustomRadioButtonView : NSView
    {
        bool isChecked;
        internal RadioButton Element;
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                // Marking the view dirty makes AppKit call DrawRect again, so the mark appears or
                // disappears.
                NeedsDisplay = true;
            }
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            CGRect bounds = Bounds;
            if (IsChecked)
            {
                using (var context = NSGraphicsContext.CurrentContext.CGContext)
                {
                    var path = new CGPath();
                    // The mark is scaled to the bounds: in a 20 by 20 view it runs from (5, 10) to
                    // (9, 14) to (15, 6).
                    path.MoveToPoint(bounds.Width * 0.25f, bounds.Height * 0.5f);
                    path.AddLineToPoint(bounds.Width * 0.45f, bounds.Height * 0.7f);
                    path.AddLineToPoint(bounds.Width * 0.75f, bounds.Height * 0.3f);
                    context.AddPath(path);
                    context.StrokePath();
                }
            }
        }

        /// <summary>
        /// A mouse up checks the button and its element; clicking a checked button keeps it checked.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            if (Element != null)
                Element.IsChecked = true;
            IsChecked = true;
        }
    }
}
