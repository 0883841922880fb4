/*
 * Builds the multiply panel's item template, where each item is a rounded 44-high frame holding
 * one centered icon-font label. Every element binds by property name to a ToolbarItems-shaped
 * item, which supplies the tooltip, colors, enabled state, help id and glyph. Tapping the label
 * runs a command on the nearest ancestor whose binding context is an IMultiplyPanelPageViewModel,
 * passing the tapped item.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.SewingAssistant.Models;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// The factory lambda runs once per realized item, so each item gets its own frame, label and
    /// tap recognizer.
    /// </summary>
    private static DataTemplate CreateItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var frame = new Frame
            {
                CornerRadius = 12f,
                HasShadow = false,
                Padding = new Thickness(0),
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "automation_multiplyframe_frame_multiplypanel"
            };
            // nameof only yields the property name as a string, and each binding resolves at
            // runtime against the item's binding context.
            frame.SetBinding(ToolTipProperties.TextProperty, nameof(ToolbarItems.TooltipText));
            frame.SetBinding(VisualElement.BackgroundColorProperty, nameof(ToolbarItems.IconBackgroundColor));

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            var iconLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                WidthRequest = 82,
                AutomationId = "automation_icon_lbl_multiplypanel",
                FontSize = 44,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Per-platform margins nudge the glyph, 3 left on WinUI and 2 up on Android.
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                iconLabel.Margin = new Thickness(-3, 0, 0, 0);
            else if (DeviceInfo.Platform == DevicePlatform.Android)
                iconLabel.Margin = new Thickness(0, -2, 0, 0);
            else
                iconLabel.Margin = new Thickness(0);

            iconLabel.SetBinding(VisualElement.BackgroundColorProperty, nameof(ToolbarItems.IconBackgroundColor));
            iconLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Pointer);
            iconLabel.SetBinding(VisualElement.IsEnabledProperty, nameof(ToolbarItems.IsEnabled));
            iconLabel.SetBinding(HelpView.IDProperty, nameof(ToolbarItems.HelpId));
            iconLabel.SetBinding(Label.TextProperty, nameof(ToolbarItems.ItemIcon));
            iconLabel.SetBinding(Label.TextColorProperty, nameof(ToolbarItems.IconColor));

            // If the FontIcons resource is missing or not a string, the label keeps the default
            // font for the bound glyph text.
            if (Application.Current != null && Application.Current.Resources.TryGetValue("FontIcons", out var fontIcons))
                iconLabel.FontFamily = fontIcons as string;

            var tapGesture = new TapGestureRecognizer();
            // The command path is a plain string, so renaming the view-model command is not caught
            // at compile time.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("MultiplyPanelSelectedCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(IMultiplyPanelPageViewModel))));
            // "." binds the parameter to the item itself, so the command receives the whole item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            iconLabel.GestureRecognizers.Add(tapGesture);

            grid.Children.Add(iconLabel);
            frame.Content = grid;
            return frame;
        });
    }
}
