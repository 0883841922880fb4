/*
 * Clears the background of the native Windows TextBox behind a MAUI Entry, then gives it a
 * one-pixel light-gray border and vertical margin once a new element is attached.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Maui.Controls.Compatibility.Platform.UWP;
using Microsoft.Maui.Platform;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;

namespace EmbroideryApp.Platforms.Windows.Renderers;

[Obsolete]
public class RoundedEntryRenderer : EntryRenderer
{
    protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
    {
        base.OnElementChanged(e);

        if (Control != null)
        {
            Control.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }

        if (e.NewElement != null)
        {
            Control.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.0);
            Control.BorderBrush = new SolidColorBrush(Microsoft.Maui.Graphics.Colors.LightGray.ToWindowsColor());
            // Adds 8 units of space above and below the box and none at the sides.
            Control.Margin = new Microsoft.UI.Xaml.Thickness(0.0, 8.0, 0.0, 8.0);
        }
    }
}
