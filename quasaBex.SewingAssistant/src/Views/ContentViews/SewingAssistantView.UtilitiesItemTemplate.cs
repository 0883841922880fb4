/*
 * Builds, in code, the card shown for each utilities item: a bordered grid holding an SVG icon, an
 * optional type label and a value label, bound to the item's ImagePath, Type and Value.
 * CreateUtilitiesItemTemplate hands the builder to a DataTemplate, so each item gets a fresh card.
 * SetViewportBinding gives sizes and padding a compact and a default value through
 * OnViewportOrientationExtension, fed by the small ValueTargetProvider. FindResource looks up
 * converters in this view's resources before the application's.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Pages;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Behaviors;
using FFImageLoading.Maui;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.Views.Controls;

public partial class SewingAssistantView : ContentView
{

    private DataTemplate CreateUtilitiesItemTemplate()
    {
        // The template stores the factory method and calls it each time an item is realized, so no
        // views are shared between items.
        return new DataTemplate(CreateUtilitiesItem);
    }

    private Border CreateUtilitiesItem()
    {
        var border = new Border
        {
            AutomationId = "SewingAssistantUtilitiesItemBorder",
            StyleClass = new List<string> { "Card-8", "Op-9" },
            MaximumHeightRequest = 80d,
            Margin = new Thickness(0d, 0d, 0d, 8d)
        };
        // Both values are passed as strings, and the extension turns them into the property's
        // type: 50 in compact viewports, 56 otherwise.
        SetViewportBinding(border, VisualElement.MinimumHeightRequestProperty, "50", "56");
        // The compact value is one number; the default value gives two numbers for the padding.
        SetViewportBinding(border, Border.PaddingProperty, "16", "16,12");

        // The columns hold the icon, the type label and the value label, and the value takes the
        // remaining width.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 8d
        };

        var image = new SvgCachedImage
        {
            AutomationId = "SewingAssistantUtilitiesItemImage",
            Aspect = Aspect.AspectFit
        };
        image.SetBinding(CachedImage.SourceProperty, new Binding("ImagePath"));
        image.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Maui.ImageSourceConverter().ConvertFromInvariantString("placeholder"));
        SetViewportBinding(image, VisualElement.HeightRequestProperty, "18", "32");

        var tintBehavior = new IconTintColorBehavior();
        // The icon is tinted with the BackgroundColor of the element named accesoriesIcon, looked
        // up once when the card is built.
        tintBehavior.SetBinding(IconTintColorBehavior.TintColorProperty, new Binding("BackgroundColor", source: FindByName("accesoriesIcon")));
        image.Behaviors.Add(tintBehavior);
        grid.Children.Add(image);

        var typeLabel = new Label
        {
            AutomationId = "SewingAssistantUtilitiesItemTypeLabel",
            VerticalTextAlignment = TextAlignment.Center,
            StyleClass = new List<string> { "Title-ExtraSmall", "CardTextSecondary" }
        };
        // A Type of "Needle" is shown as "Needle :".
        typeLabel.SetBinding(Label.TextProperty, new Binding("Type", stringFormat: "{0} :"));
        // The converter hides the type label, so its column collapses to nothing.
        typeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Type", converter: FindResource("StringIsNotNullToBoolConverter") as IValueConverter));
        Grid.SetColumn(typeLabel, 1);
        grid.Children.Add(typeLabel);

        var valueLabel = new Label
        {
            AutomationId = "SewingAssistantUtilitiesItemValueLabel",
            VerticalTextAlignment = TextAlignment.Center,
            LineHeight = DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 1d : 1.3d,
            StyleClass = new List<string> { "Heading-ExtraSmall", "CardTextPrimary" }
        };
        valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
        Grid.SetColumn(valueLabel, 2);
        grid.Children.Add(valueLabel);

        border.Content = grid;
        return border;
    }

    private static void SetViewportBinding(BindableObject target, BindableProperty property, string compact, string defaultValue)
    {
        var extension = new OnViewportOrientationExtension { Compact = compact, Default = defaultValue };
        // The extension gets a provider that exposes the target and the property, and it returns a
        // binding that is then applied.
        var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
        target.SetBinding(property, binding);
    }

    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // This view's resources take priority. The result is null only when there is no current
        // application.
        return Application.Current?.Resources[key];
    }

    /// <summary>
    /// Only IProvideValueTarget is served, and any other service request returns null.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
