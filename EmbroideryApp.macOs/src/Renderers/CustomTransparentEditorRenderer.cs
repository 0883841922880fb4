/*
 * Strips the border and focus ring from a Xamarin.Forms editor on macOS and moves its native
 * control to a y offset of 25.
 */
using AppKit;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    public class CustomTransparentEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                SetCustomAppearance();
            }
        }

        private void SetCustomAppearance()
        {
            Control.FocusRingType = NSFocusRingType.None;
            Control.Bordered = false;
            // Only the origin changes: a 200 by 30 control gets the frame (0, 25, 200, 30).
            CGRect myFrame = new CGRect(0, 25, Control.Frame.Width, Control.Frame.Height);
            Control.Frame = myFrame;
        }
    }
}
