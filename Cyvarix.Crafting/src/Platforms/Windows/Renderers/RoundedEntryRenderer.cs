/*
 * Restyles the native Windows text box of a MAUI Entry through the compatibility renderer:
 * transparent background, then a one-pixel light gray border and 8-unit top and bottom margins
 * once an Entry is attached.
 */
#pragma warning disable CS0618 // Type or member is obsolete
using Microsoft.Maui.Controls.Compatibility.Platform.UWP;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.UI.Colors;

namespace Cyvarix.Crafting.Platforms.Windows.Renderers;

[Obsolete]
public class RoundedEntryRenderer : EntryRenderer
{
    protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
    {
        // Runs first so that Control exists before it is styled below.
        base.OnElementChanged(e);

        if (Control is not null)
            Control.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Transparent);

        if (e.NewElement is not null)
        {
            Control.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            Control.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.Maui.Graphics.Colors.LightGray.ToWindowsColor());
            Control.Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 8);
        }
    }
}
