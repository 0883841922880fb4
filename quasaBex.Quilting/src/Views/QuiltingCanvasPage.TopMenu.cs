/*
 * Builds a rounded, theme-aware top-menu border that holds a horizontal row with one entry per
 * element of the bound "Items" collection. Colors and style are looked up in the page's resources
 * first, then the application's.
 */
#pragma warning disable IL2026

using quasaBex.Quilting.ViewModels.Fabrics;

namespace quasaBex.Quilting.Views;

public partial class QuiltingCanvasPage : ContentPage
{
    private Border CreateTopMenuItem()
    {
        var platform = DeviceInfo.Platform;

        var topMenuItem = new Border
        {
            StyleId = "TopMenuItem",
            Margin = new Thickness(8, 0, 0, 0),
            Padding = platform == DevicePlatform.Android || platform == DevicePlatform.iOS
                ? new Thickness(4, 3, 4, 4)
                : new Thickness(4),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            AutomationId = "AutomationId_TopMenuItem",
        };
        // The first value applies under the light theme and the second under dark, and the border
        // switches when the app theme changes.
        topMenuItem.SetAppTheme(
            VisualElement.BackgroundColorProperty,
            FindTopMenuResource("LightBackgroundColor"),
            FindTopMenuResource("QuiltDarkPageBackground"));
        topMenuItem.Stroke = Brush.Transparent;
        topMenuItem.Style = (Style)FindTopMenuResource("RoundedBorderStyle");

        var itemsLayout = new HorizontalStackLayout();
        itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
        // Platforms not listed here get no gap between entries.
        itemsLayout.Spacing = platform == DevicePlatform.MacCatalyst ? 4
            : platform == DevicePlatform.WinUI ? 2
            : platform == DevicePlatform.Android || platform == DevicePlatform.iOS ? 3
            : 0;
        // Each item in "Items" gets its own view built by CreateTopMenuItemEntry.
        BindableLayout.SetItemTemplate(itemsLayout, new DataTemplate(CreateTopMenuItemEntry));

        topMenuItem.Content = itemsLayout;
        return topMenuItem;
    }

    private object FindTopMenuResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // The "== true" check turns a missing Application.Current into a miss, so the method
        // returns null when neither dictionary has the key.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
