/*
 * Gives Xamarin.Forms entries on macOS a thin light-gray layer border with no focus ring, and
 * copies the element's text into the native field when the renderer is attached.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace EmbroideryApp.macOs.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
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
            Control.Layer.BorderColor = Color.LightGray.ToCGColor();
            Control.Layer.BorderWidth = 1;
            // A null Text leaves the native field's current value as it is.
            if (Element.Text != null)
            {
                Control.StringValue = Element.Text;
            }
        }
    }
}
