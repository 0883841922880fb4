/*
 * Builds in code the visual tree for one help-action item: a hand-cursor grid holding a tappable
 * card whose content is an icon box above an action label, bound to the item's Image and Action
 * values. Sizes and alignment that depend on viewport orientation come from
 * OnViewportOrientationExtension, turned into a binding by ProvideViewportBinding through a small
 * service provider. Resources are looked up in the view's own dictionary first, then in the
 * application's.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Extensions;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class MyMachineView : ContentView
{
    private View LoadHelpActionTemplate()
    {
        var root = new Grid();
        root.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        // Height is 125 in compact and 130 in portrait; values are given as strings, as they would
        // be in XAML.
        root.SetBinding(VisualElement.HeightRequestProperty,
            ProvideViewportBinding(new OnViewportOrientationExtension { Compact = "125", Portrait = "130" }, root, VisualElement.HeightRequestProperty));
        root.Padding = new Thickness(0, 0, 0, 24);

        var helpCard = new Border
        {
            AutomationId = "helpCard",
            StyleClass = new List<string> { "Card-8", "Op-9" }
        };
        // Source is the view itself, so the width comes from the parent view model's HelpCardWidth
        // rather than from the item, and every card shares it.
        helpCard.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.HelpCardWidth", source: this));
        helpCard.SetBinding(VisualElement.MinimumHeightRequestProperty,
            ProvideViewportBinding(new OnViewportOrientationExtension { Compact = "97", Default = "106" }, helpCard, VisualElement.MinimumHeightRequestProperty));
        Grid.SetRow(helpCard, 2);

        var tap = new TapGestureRecognizer();
        tap.Tapped += HelpActions_Tapped;
        // The "." path binds the parameter to the card's own binding context, which is the help
        // item that was tapped.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        helpCard.GestureRecognizers.Add(tap);

        // The casts throw if a resource is missing or is not a double.
        double spacingSmall = (double)FindResource("Thickness-S");
        double spacingMedium = (double)FindResource("Thickness-M");

        var content = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = spacingSmall,
            Margin = new Thickness(spacingSmall, spacingMedium, spacingSmall, spacingSmall)
        };

        var outerBorder = new Border
        {
            AutomationId = "outerBorder",
            StyleClass = new List<string> { "Icon-Card" }
        };
        outerBorder.SetBinding(View.VerticalOptionsProperty,
            ProvideViewportBinding(new OnViewportOrientationExtension { Compact = "Start", Portrait = "Center" }, outerBorder, View.VerticalOptionsProperty));

        var iconImage = new Image
        {
            Margin = new Thickness(8),
            Aspect = Aspect.AspectFit
        };
        iconImage.SetBinding(Image.SourceProperty,
            new Binding("Image", converter: (IValueConverter)FindResource("PlatformImageExtensionConverter")));

        // This trigger and the font trigger below pick the border's content from the converter's
        // result for Image: "svg" shows the image, "font" shows the glyph label; any other result
        // leaves the border empty.
        var svgTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("Image", converter: (IValueConverter)FindResource("IconTypeConverter")),
            Value = "svg"
        };
        svgTrigger.Setters.Add(new Setter { Property = Border.ContentProperty, Value = iconImage });
        outerBorder.Triggers.Add(svgTrigger);

        var iconLabel = new Label
        {
            Margin = new Thickness(0, 0, 0, 3),
            StyleClass = new List<string> { "BasicIcon" }
        };
        iconLabel.SetBinding(Label.TextProperty, new Binding("Image"));

        var fontTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("Image", converter: (IValueConverter)FindResource("IconTypeConverter")),
            Value = "font"
        };
        fontTrigger.Setters.Add(new Setter { Property = Border.ContentProperty, Value = iconLabel });
        outerBorder.Triggers.Add(fontTrigger);

        content.Children.Add(outerBorder);

        var actionLabel = new Label();
        actionLabel.SetBinding(Label.TextProperty, new Binding("Action"));
        Grid.SetRow(actionLabel, 1);
        // Line height is tuned for iOS and Android only; other platforms keep the default.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            actionLabel.LineHeight = 0.8;
        else if (DeviceInfo.Platform == DevicePlatform.Android)
            actionLabel.LineHeight = 1.1;
        actionLabel.StyleClass = new List<string> { "Heading-Micro", "CardTextPrimary" };
        actionLabel.HorizontalTextAlignment = TextAlignment.Center;
        actionLabel.VerticalTextAlignment = TextAlignment.Start;
        content.Children.Add(actionLabel);

        helpCard.Content = content;
        root.Children.Add(helpCard);
        return root;
    }

    /// <summary>
    /// Local resources win over application-wide ones with the same key; if neither has the key,
    /// the application dictionary's indexer throws.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current!.Resources[key];
    }

    /// <summary>
    /// A markup extension called from code needs a service provider; the extension reads the target
    /// object and property from it to build its binding.
    /// </summary>
    private static BindingBase ProvideViewportBinding(OnViewportOrientationExtension extension, BindableObject target, BindableProperty property)
    {
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
    }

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
            // Only IProvideValueTarget is supplied; a request for any other service gets null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
