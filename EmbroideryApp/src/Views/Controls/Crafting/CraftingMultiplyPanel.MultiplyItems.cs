/*
 * Declares two bindable properties on the panel, the owning page view model and an array of
 * toolbar items, and builds the data template that draws each item. Each item becomes a rounded
 * frame wrapping a grid with one centered icon-font label. The label's text, colors, enabled state
 * and help id, and the frame's tooltip and background, bind to properties of the item. Tapping the
 * label runs MultiplyPanelSelectedCommand, found on the nearest ancestor binding context of type
 * IMultiplyPanelPageViewModel, with the tapped item as its parameter.
 */
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// No default value is given, so OwnerPage stays null until a binding or caller sets it.
    /// </summary>
    public static readonly BindableProperty OwnerPageProperty = BindableProperty.Create(
        nameof(OwnerPage),
        typeof(ViewModels.IMultiplyPanelPageViewModel),
        typeof(CraftingMultiplyPanel));
    public ViewModels.IMultiplyPanelPageViewModel OwnerPage
    {
        get => (ViewModels.IMultiplyPanelPageViewModel)GetValue(OwnerPageProperty);
        set => SetValue(OwnerPageProperty, value);
    }

    /// <summary>
    /// Also has no default, so MultiplyItems is null until assigned.
    /// </summary>
    public static readonly BindableProperty MultiplyItemsProperty = BindableProperty.Create(
        nameof(MultiplyItems),
        typeof(ToolbarItems[]),
        typeof(CraftingMultiplyPanel));
    public ToolbarItems[] MultiplyItems
    {
        get => (ToolbarItems[])GetValue(MultiplyItemsProperty);
        set => SetValue(MultiplyItemsProperty, value);
    }

    /// <summary>
    /// The factory lambda runs once per rendered item, so each item gets its own frame, grid, label
    /// and tap recognizer, and the relative bindings resolve against that item.
    /// </summary>
    private static DataTemplate CreateMultiplyItemTemplate() => new DataTemplate(() =>
    {
        var frame = new Frame
        {
            CornerRadius = 12,
            HasShadow = false,
            Padding = new Thickness(0),
            HeightRequest = 44,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AutomationId = "automation_multiplyframe_frame_multiplypanel"
        };
        frame.SetBinding(ToolTipProperties.TextProperty, nameof(ToolbarItems.TooltipText));
        // The frame and the label both bind to IconBackgroundColor, so the whole rounded area
        // shows one color.
        frame.SetBinding(VisualElement.BackgroundColorProperty, nameof(ToolbarItems.IconBackgroundColor));

        var grid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(0),
            Margin = new Thickness(0)
        };

        var icon = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(0),
            Margin = DeviceInfo.Platform == DevicePlatform.WinUI
                ? new Thickness(-3, 0, 0, 0)
                : DeviceInfo.Platform == DevicePlatform.Android
                    ? new Thickness(0, -2, 0, 0)
                    : new Thickness(0),
            WidthRequest = 82,
            AutomationId = "automation_icon_lbl_multiplypanel",
            FontSize = 44,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };
        icon.SetBinding(VisualElement.BackgroundColorProperty, nameof(ToolbarItems.IconBackgroundColor));
        icon.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        icon.SetBinding(VisualElement.IsEnabledProperty, nameof(ToolbarItems.IsEnabled));
        icon.SetBinding(HelpView.IDProperty, nameof(ToolbarItems.HelpId));
        icon.SetBinding(Label.TextProperty, nameof(ToolbarItems.ItemIcon));
        icon.SetBinding(Label.TextColorProperty, nameof(ToolbarItems.IconColor));
        // FontFamily is set only when a "FontIcons" resource exists; otherwise ItemIcon is drawn
        // in the default font.
        if (Application.Current != null && Application.Current.Resources.TryGetValue("FontIcons", out var fontIcons))
            icon.SetValue(Label.FontFamilyProperty, fontIcons);

        var tap = new TapGestureRecognizer();
        // The item's own binding context is a ToolbarItems, so the command is looked up by walking
        // up to an ancestor whose binding context is the page view model.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
            "MultiplyPanelSelectedCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.IMultiplyPanelPageViewModel))));
        // The "." path passes the whole ToolbarItems object as the command parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        icon.GestureRecognizers.Add(tap);

        grid.Children.Add(icon);
        frame.Content = grid;
        return frame;
    });
}
