/*
 * Builds in code the data template for each material cell on the quilt project page. Each cell is
 * a framed 124-unit square holding an index label, a thin separator and a colored panel with a
 * three-by-three grid of icon labels. Frame, label and separator take their normal colors from
 * dynamic resources and switch to highlight resources through data triggers on the item's
 * IsSelected. A tap on the content sends the item to the page view model's SelectItemCommand. Icon
 * labels look up their converter and font first in the page's resources, then in the
 * application's.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Modals;
using Newtonsoft.Json.Linq;
using SharpHook.Data;
using SkiaSharp;
using System.Net.Sockets;
using MR.Gestures;
using MauiControls = Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

using Cyvarix.Crafting.Converters;
using SkiaSharp.Views.Maui;

public partial class CraftingProjectForQuilt : Microsoft.Maui.Controls.ContentPage, ITouchCanvasViewHandlerDelegate
{
    /// <summary>
    /// One key shared by every selected-state setter, so changing it recolors the frame, index
    /// label and separator together.
    /// </summary>
    private const string SelectedHighlightResourceKey = "EmbroideryHighlightColor";

    private MauiControls.DataTemplate CreateMaterialItemTemplate()
    {
        // The factory runs once per cell the list creates, so every control, binding and trigger
        // below is a fresh instance for that cell.
        return new MauiControls.DataTemplate(() =>
        {
            var outerFrame = new MauiControls.Frame
            {
                CornerRadius = 6f,
                Margin = new Microsoft.Maui.Thickness(4),
                IsEnabled = true,
                Padding = new Microsoft.Maui.Thickness(0),
                HasShadow = false,
                WidthRequest = 124,
                HeightRequest = 124
            };
            outerFrame.SetDynamicResource(MauiControls.Frame.BorderColorProperty, "CellBorder");
            // Border and background both use CellBorder. The inner frame's 2-unit margin lets this
            // background show as a 2-unit ring around the content, which turns to the highlight
            // color when the item is selected.
            outerFrame.SetDynamicResource(MauiControls.VisualElement.BackgroundColorProperty, "CellBorder");
            var frameSelectedTrigger = CreateSelectedTrigger(typeof(MauiControls.Frame));
            frameSelectedTrigger.Setters.Add(CreateResourceSetter(MauiControls.Frame.BorderColorProperty, SelectedHighlightResourceKey));
            frameSelectedTrigger.Setters.Add(CreateResourceSetter(MauiControls.VisualElement.BackgroundColorProperty, SelectedHighlightResourceKey));
            outerFrame.Triggers.Add(frameSelectedTrigger);

            var innerFrame = new MauiControls.Frame
            {
                BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent,
                CornerRadius = 6f,
                Margin = new Microsoft.Maui.Thickness(2),
                Padding = new Microsoft.Maui.Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true
            };

            // Star, 2 and 72 columns: 124 wide minus the inner margins (2+2) gives 120, and minus
            // the 2-unit separator and the 72-unit panel that leaves about 46 for the index.
            var contentGrid = new MauiControls.Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions = new MauiControls.ColumnDefinitionCollection(
                    new MauiControls.ColumnDefinition(Microsoft.Maui.GridLength.Star),
                    new MauiControls.ColumnDefinition(new Microsoft.Maui.GridLength(2)),
                    new MauiControls.ColumnDefinition(new Microsoft.Maui.GridLength(72)))
            };

            // The recognizer sits on the content grid, so a tap on the 2-unit outer ring does not
            // select the item. The "." parameter passes the bound item itself.
            var tapGesture = new MauiControls.TapGestureRecognizer();
            // FindAncestorBindingContext walks up to the first ancestor whose BindingContext is
            // that view model type. This reaches the page's command rather than one on the item.
            tapGesture.SetBinding(MauiControls.TapGestureRecognizer.CommandProperty,
                new MauiControls.Binding("SelectItemCommand",
                    source: new MauiControls.RelativeBindingSource(MauiControls.RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CraftingProjectForQuiltViewModel))));
            tapGesture.SetBinding(MauiControls.TapGestureRecognizer.CommandParameterProperty, new MauiControls.Binding("."));
            contentGrid.GestureRecognizers.Add(tapGesture);

            var indexLabel = new MauiControls.Label
            {
                StyleClass = new List<string> { "ListLabelHeading" },
                VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center
            };
            MauiControls.Grid.SetColumn(indexLabel, 0);
            indexLabel.SetBinding(MauiControls.Label.TextProperty, new MauiControls.Binding("Index"));
            indexLabel.SetDynamicResource(MauiControls.Label.TextColorProperty, "PrimaryTextColor");
            indexLabel.SetDynamicResource(MauiControls.VisualElement.BackgroundColorProperty, "CellBackground");
            // Two triggers with the same IsSelected condition: one swaps the label background to
            // the highlight, the other swaps its text to SelectedCellText.
            var indexBackgroundTrigger = CreateSelectedTrigger(typeof(MauiControls.Label));
            indexBackgroundTrigger.Setters.Add(CreateResourceSetter(MauiControls.VisualElement.BackgroundColorProperty, SelectedHighlightResourceKey));
            indexLabel.Triggers.Add(indexBackgroundTrigger);
            var indexTextTrigger = CreateSelectedTrigger(typeof(MauiControls.Label));
            indexTextTrigger.Setters.Add(CreateResourceSetter(MauiControls.Label.TextColorProperty, "SelectedCellText"));
            indexLabel.Triggers.Add(indexTextTrigger);
            contentGrid.Children.Add(indexLabel);

            var separator = new MauiControls.BoxView();
            MauiControls.Grid.SetColumn(separator, 1);
            separator.SetDynamicResource(MauiControls.VisualElement.BackgroundColorProperty, "CellBorder");
            var separatorTrigger = CreateSelectedTrigger(typeof(MauiControls.BoxView));
            separatorTrigger.Setters.Add(CreateResourceSetter(MauiControls.VisualElement.BackgroundColorProperty, SelectedHighlightResourceKey));
            separator.Triggers.Add(separatorTrigger);
            contentGrid.Children.Add(separator);

            var materialGrid = new MauiControls.Grid();
            MauiControls.Grid.SetColumn(materialGrid, 2);
            // This panel has no selected trigger, so it keeps the item's MaterialColor whether or
            // not the item is selected.
            materialGrid.SetBinding(MauiControls.VisualElement.BackgroundColorProperty, new MauiControls.Binding("MaterialColor"));

            var iconRows = new MauiControls.StackLayout
            {
                Orientation = MauiControls.StackOrientation.Vertical,
                VerticalOptions = MauiControls.LayoutOptions.Center,
                Margin = new Microsoft.Maui.Thickness(8),
                Spacing = 4
            };
            // The three rows bind nine icon properties of the item, laid out top to bottom and
            // left to right.
            iconRows.Children.Add(CreateMaterialIconRow("IconTopLeft", "IconTopMiddle", "IconTopRight"));
            iconRows.Children.Add(CreateMaterialIconRow("IconCenterLeft", "IconCenterMiddle", "IconCenterRight"));
            iconRows.Children.Add(CreateMaterialIconRow("IconBottomLeft", "IconBottomMiddle", "IconBottomRight"));

            materialGrid.Children.Add(iconRows);
            contentGrid.Children.Add(materialGrid);
            innerFrame.Content = contentGrid;
            outerFrame.Content = innerFrame;
            return outerFrame;
        });
    }

    private MauiControls.StackLayout CreateMaterialIconRow(string leftIconPath, string middleIconPath, string rightIconPath)
    {
        var iconRow = new MauiControls.StackLayout
        {
            Orientation = MauiControls.StackOrientation.Horizontal,
            HorizontalOptions = MauiControls.LayoutOptions.Center,
            Spacing = 4
        };
        iconRow.Children.Add(CreateMaterialIconLabel(leftIconPath));
        iconRow.Children.Add(CreateMaterialIconLabel(middleIconPath));
        iconRow.Children.Add(CreateMaterialIconLabel(rightIconPath));
        return iconRow;
    }

    private MauiControls.Label CreateMaterialIconLabel(string iconPath)
    {
        // A -4 margin with the row's spacing of 4 makes adjacent glyph boxes overlap by 4 units (4
        // - 4 - 4), packing the icons tightly.
        var iconLabel = new MauiControls.Label
        {
            Margin = new Microsoft.Maui.Thickness(-4),
            FontSize = 24
        };
        // The label shows only when the converter accepts the bound icon string. If the key is not
        // found, the `as` cast yields null and the binding runs with no converter.
        iconLabel.SetBinding(MauiControls.VisualElement.IsVisibleProperty,
            new MauiControls.Binding(iconPath, converter: FindTemplateResource("IsNotNullOrEmpty") as MauiControls.IValueConverter));
        // The font is read once when the cell is built, through SetValue rather than a dynamic
        // resource. A later change to FontIcons does not reach cells that already exist.
        iconLabel.SetValue(MauiControls.Label.FontFamilyProperty, FindTemplateResource("FontIcons"));
        iconLabel.SetBinding(MauiControls.Label.TextProperty, new MauiControls.Binding(iconPath));
        iconLabel.SetBinding(MauiControls.Label.TextColorProperty, new MauiControls.Binding("MaterialIconColor"));
        return iconLabel;
    }

    /// <summary>
    /// While the item's IsSelected matches the trigger value, the setters apply. When it stops
    /// matching, the element returns to its normal values.
    /// </summary>
    private static MauiControls.DataTrigger CreateSelectedTrigger(Type targetType)
    {
        return new MauiControls.DataTrigger(targetType)
        {
            Binding = new MauiControls.Binding("IsSelected"),
            Value = "True"
        };
    }

    /// <summary>
    /// Wrapping the key in DynamicResource makes the setter follow the resource, so a theme change
    /// while selected still updates the color.
    /// </summary>
    private static MauiControls.Setter CreateResourceSetter(MauiControls.BindableProperty property, string resourceKey)
    {
        return new MauiControls.Setter
        {
            Property = property,
            Value = new Microsoft.Maui.Controls.Internals.DynamicResource(resourceKey)
        };
    }

    /// <summary>
    /// Page resources are checked first, so a page entry shadows an application entry with the same
    /// key. The method returns null when neither dictionary has the key or there is no current
    /// application.
    /// </summary>
    private object FindTemplateResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (MauiControls.Application.Current?.Resources != null && MauiControls.Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
