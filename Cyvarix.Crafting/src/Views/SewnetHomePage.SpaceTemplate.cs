/*
 * Builds, in code, the card shown for each space in the home page's spaces list, plus the helpers
 * it needs. LoadSewnetSpaceTemplate assembles a grid with its own name scope holding a tappable
 * bordered card, an icon badge and a name label, all bound to the item's binding context.
 * CreateSpaceTrigger makes one data trigger per icon value that swaps the badge background and
 * recolors the icon label, which it reaches through a shared name. FindStaticResource resolves
 * styles from page then application resources, and ValueTarget lets markup extensions be evaluated
 * outside XAML.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Resources;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views;
using quasaBex.SewingAssistant.Views.ContentViews;
using SkiaSharp;
using SkiaSharp.Views.Maui.Core;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views;


public partial class SewnetHomePage
{
    /// <summary>
    /// Used as the label's StyleId, as its name in the grid's name scope and as every trigger
    /// setter's TargetName; the setters only reach the label while these agree.
    /// </summary>
    private const string IconLabelName = "sewnetIcons";

    // Builds one card of the spaces list; the binding context is a SewnetSpaceModel.
    private Grid LoadSewnetSpaceTemplate()
    {
        var grid = new Grid();
        // Each card gets its own name scope so the setters on iconBorder resolve IconLabelName to
        // this card's label.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);
        grid.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

        var card = new Border
        {
            Style = (Style)FindStaticResource("Card-8-Universal"),
            Padding = new Thickness(16d)
        };
        // The AutomationId follows the item's NavigationPage value, so a value "X" gives
        // "SewnetSpaceBorderSewnetHomePageX".
        card.SetBinding(Element.AutomationIdProperty, new Binding("NavigationPage", stringFormat: "SewnetSpaceBorderSewnetHomePage{0}"));

        var cardWidth = new OnViewportOrientationExtension
        {
            LandscapeMedium = "164",
            PortraitMedium = "150",
            LandscapeExtended = "174",
            PortraitExtended = "164"
        };
        // The viewport extension is evaluated by hand; ValueTarget names the card and WidthRequest
        // as its target, and the result is applied as a binding rather than a fixed width.
        card.SetBinding(VisualElement.WidthRequestProperty,
            ((IMarkupExtension<BindingBase>)cardWidth).ProvideValue(new ValueTarget(card, VisualElement.WidthRequestProperty)));

        // Only Mac Catalyst gets a fixed card height; on other platforms the height follows the
        // content.
        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
        {
            card.HeightRequest = 136;
        }

        var tap = new TapGestureRecognizer();
        // The command is read from the binding context of the element named SewnetHome, since this
        // card's own context is the space model; the "." parameter binding hands that model to the
        // command.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GoToSewnetSpace", source: FindByName("SewnetHome")));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        var stack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Spacing = DeviceInfo.Platform == DevicePlatform.WinUI ? 12 : 8
        };
        stack.SetBinding(Element.AutomationIdProperty, new Binding("NavigationPage", stringFormat: "SewnetSpaceVerticalStackLayoutSewnetHomePage{0}"));

        var iconBorder = new Border
        {
            Style = (Style)FindStaticResource("Icon-Card-Transparent-Universal")
        };
        iconBorder.SetBinding(Element.AutomationIdProperty, new Binding("NavigationPage", stringFormat: "SewnetSpaceIconBorderSewnetHomePage{0}"));
        iconBorder.SetDynamicResource(VisualElement.BackgroundProperty, "Embroidery-Gradient");
        // Each trigger fires for one value of Image; if none matches, the Embroidery-Gradient
        // background set above stays.
        iconBorder.Triggers.Add(CreateSpaceTrigger(FontIcons.Embroidery_24, "Embroidery-Icon-Bg", "#7A407E", "#CCF497FF"));
        iconBorder.Triggers.Add(CreateSpaceTrigger(FontIcons.Sewing_assistant_24, "SA-Icon-Bg", "#D55928", "#CCFFAB8A"));
        iconBorder.Triggers.Add(CreateSpaceTrigger(FontIcons.Crafting_24, "Crafting-Icon-Bg", "#D7143C", "#DD3B5C"));
        iconBorder.Triggers.Add(CreateSpaceTrigger(FontIcons.Quilt_app_48, "Quilting-Icon-Bg", "#2E5B79", "#609AC0"));

        var icon = new Label
        {
            StyleId = IconLabelName,
            Background = Brush.Transparent,
            AutomationId = "homeBtnIconSewnetHomePage",
            Style = (Style)FindStaticResource("Icon-24-Universal"),
            FontFamily = (string)FindStaticResource("FontIcons")
        };
        ((INameScope)nameScope).RegisterName(IconLabelName, icon);
        // The glyph comes from Image, the same property the triggers compare against their icon
        // values.
        icon.SetBinding(Label.TextProperty, new Binding("Image"));
        iconBorder.Content = icon;
        stack.Children.Add(iconBorder);

        var nameLabel = new Label
        {
            Background = Brush.Transparent,
            Style = (Style)FindStaticResource("Heading-Micro-Universal"),
            VerticalTextAlignment = TextAlignment.Start,
            HorizontalOptions = LayoutOptions.Center
        };
        nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("NavigationPage", stringFormat: "SewnetSpaceNameLabelSewnetHomePage{0}"));
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            nameLabel.LineHeight = 1.3;
        }
        else if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            nameLabel.LineHeight = 1.2;
        }
        stack.Children.Add(nameLabel);

        card.Content = stack;
        grid.Children.Add(card);
        return grid;
    }

    private static DataTrigger CreateSpaceTrigger(string image, string backgroundKey, string lightColor, string darkColor)
    {
        var trigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("Image"),
            Value = image
        };
        trigger.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundProperty,
            Value = new DynamicResource(backgroundKey)
        });

        var colorSetter = new Setter
        {
            Property = Label.TextColorProperty,
            TargetName = IconLabelName
        };
        // Light and dark colors are parsed from hex strings, so the badge icon color follows the
        // app theme.
        var themeColor = new AppThemeBindingExtension
        {
            Light = Color.FromArgb(lightColor),
            Dark = Color.FromArgb(darkColor)
        };
        // Providing the theme extension against Setter.Value, found by reflection, yields a
        // binding that re-evaluates when the theme changes instead of a single color.
        colorSetter.Value = ((IMarkupExtension<BindingBase>)themeColor).ProvideValue(
            new ValueTarget(colorSetter, typeof(Setter).GetProperty(nameof(Setter.Value))));
        trigger.Setters.Add(colorSetter);

        return trigger;
    }

    /// <summary>
    /// Looks up the page's own resources first, then the application's; a key found in neither
    /// returns null, which the callers' casts pass on as a null style or font family.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }

    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Only IProvideValueTarget is answered, with this object; any other service type gets
        /// null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
