/*
 * Builds the template for each left-menu group: a styled, centered border around a vertical stack
 * that lists the group's Items with the left-menu button template, with padding and spacing set
 * per device platform.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace quasaBex.Quilting.Views;

public partial class QuiltingCanvasPage : ContentPage
{
    private DataTemplate CreateLeftMenuItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var platform = DeviceInfo.Platform;

            var border = new Border
            {
                StyleId = "LeftMenuItem",
                Margin = new Thickness(0, 8, 0, 0),
                AutomationId = "AutomationId_LeftMenuItem",
                HorizontalOptions = LayoutOptions.Center
            };
            // Dynamic resource, so the border restyles if the CanvasMenuBorderStyle entry is
            // replaced at runtime.
            border.SetDynamicResource(VisualElement.StyleProperty, "CanvasMenuBorderStyle");

            var itemsLayout = new VerticalStackLayout
            {
                Padding = platform == DevicePlatform.Android || platform == DevicePlatform.iOS
                    ? new Thickness(3, 3, 4, 4)
                    : new Thickness(4)
            };
            // Binds against the templated item, which must expose an Items collection.
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
            // Windows gets 2; platforms not listed fall back to 0.
            itemsLayout.Spacing = platform == DevicePlatform.MacCatalyst ? 4
                : platform == DevicePlatform.WinUI ? 2
                : platform == DevicePlatform.Android || platform == DevicePlatform.iOS ? 3
                : 0;
            BindableLayout.SetItemTemplate(itemsLayout, CreateLeftMenuButtonTemplate());

            border.Content = itemsLayout;
            return border;
        });
    }
}
