/*
 * Builds in code the visual for one Learning Center tab item: a rounded, tappable border holding a
 * grid with a label, a category icon button and an arrow. Values that differ between compact and
 * default viewport orientation go through SetOrientationBinding, which runs an
 * OnViewportOrientationExtension through ProvideTargetValue as XAML parsing would.
 * CreateTabIconTrigger adds one DataTrigger per known TabImage value to pick the icon's background
 * resource and its light or dark colour. Both a tap on the border and a click on the icon reach
 * LearningCenterTab_Tapped, with the bound item as the parameter.
 */
using CommunityToolkit.Maui.Core.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Resources.Values;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using System.Net.NetworkInformation;
using System.Numerics;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Views.Controls;
using System.Text.Json;
using Application = Microsoft.Maui.Controls.Application;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Extensions;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using FontIcon = quasaBex.App.Shared.Views.Controls.FontIcon;
using IconButton = quasaBex.SewingAssistant.Views.Controls.IconButton;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class LearningCenterHome : ContentView
{
    /// <summary>
    /// Creates a new element tree on every call. All of its bindings use the relative paths
    /// TabName, TabImage and ".", so they resolve against whatever BindingContext the returned root
    /// receives.
    /// </summary>
    private Grid CreateLearningCenterTabTemplate()
    {
        var root = new Grid();
        root.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

        var tabBorder = new Border
        {
            StrokeThickness = 0,
            StyleClass = new List<string> { "Op-9" },
        };
        // The first string applies in compact orientation and the second otherwise, so padding is
        // "16,12" when compact and "8,8" by default.
        SetOrientationBinding(tabBorder, Border.PaddingProperty, "16,12", "8,8");
        SetOrientationBinding(tabBorder, View.MarginProperty, "0,0,0,10", "0,0,0,12");
        // The format gives, for example, "LearningCenterTabStitch" for a TabName of "Stitch".
        tabBorder.SetBinding(Element.AutomationIdProperty, new Binding("TabName", stringFormat: "LearningCenterTab{0}"));
        tabBorder.SizeChanged += LearnBorder_SizeChanged;

        var tabShape = new RoundRectangle();
        SetOrientationBinding(tabShape, RoundRectangle.CornerRadiusProperty, "12", "8");
        tabBorder.StrokeShape = tabShape;

        var tabTap = new TapGestureRecognizer();
        tabTap.Tapped += LearningCenterTab_Tapped;
        // Binding "." passes the whole bound item, so the shared handler can tell which tab was
        // tapped.
        tabTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        tabBorder.GestureRecognizers.Add(tabTap);

        // Icon, label and arrow share these three columns: two Auto columns on the sides and a
        // Star column for the label between them.
        var tabGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
        };
        SetOrientationBinding(tabGrid, Grid.ColumnSpacingProperty, "4", "8");

        var tabLabel = new Label
        {
            MaxLines = 2,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(8, 0),
            StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" },
        };
        tabLabel.SetBinding(Label.TextProperty, new Binding("TabName"));
        Grid.SetColumn(tabLabel, 1);
        // Only Android gets an explicit line height; the other platforms keep the label's default.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            tabLabel.LineHeight = 1.35;
        }
        tabLabel.SetBinding(Element.AutomationIdProperty, new Binding("TabName", stringFormat: "LearningCenterTabLabel{0}"));
        tabGrid.Children.Add(tabLabel);

        var tabIcon = new IconButton();
        // When compact, the icon sits on the right in column 2, where the arrow is hidden. By
        // default it moves to column 0 and the arrow appears in column 2.
        SetOrientationBinding(tabIcon, Grid.ColumnProperty, "2", "0");
        tabIcon.SetBinding(IconButton.FontIconProperty, new Binding("TabImage"));
        tabIcon.SetValue(IconButton.IconSizeProperty, 24d);
        tabIcon.SetValue(IconButton.ButtonPaddingProperty, new Thickness(0));
        SetOrientationBinding(tabIcon, IconButton.CornerRadiusProperty, "8", "6");
        // The click handler is the border's tap handler. The CommandParameter binding below
        // supplies the item in the same way.
        tabIcon.Clicked += LearningCenterTab_Tapped;
        tabIcon.SetBinding(IconButton.CommandParameterProperty, new Binding("."));

        // Each trigger fires only when TabImage equals its icon string exactly. A TabImage not
        // listed here gets no background or colour from these triggers.
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Sewing_assistant_24, "BgSewingAssistant-LC", "#AF27C5", "#DD77EE"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Getting_started_24, "BgGetStarted-LC", "#3F92AC", "#55A7C1"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Stitch_24, "BgStitch-LC", "#FF5386", "#CCFF7FA5"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Quilt_24, "BgQuilt-LC", "#912F07", "#CCFFA581"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Embroidery_24, "BgEmbroidery-LC", "#00C59E", "#CC81FFE6"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Features_24, "BgFeatures-LC", "#00B861", "#CC81FFC3"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Accesories_24, "BgAccesories-LC", "#E4BA12", "#CCFFE680"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Needle_24, "BgNeedle-LC", "#F37500", "#CCFFBE82"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Stabilizers_24, "BgStabilizers-LC", "#C0392B", "#CCFF8C80"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.Vault_24, "Vault-Icon-Bg", "#4E81A2", "#CCA2DAFF"));
        tabIcon.Triggers.Add(CreateTabIconTrigger(FontIcons.User_manual_24, "User-Manual-Bg", "#2C2678", "#F4F4FA"));

        // An empty TabImage matches this trigger and hides the button entirely.
        var noIconTrigger = new DataTrigger(typeof(IconButton))
        {
            Binding = new Binding("TabImage"),
            Value = "",
        };
        noIconTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        tabIcon.Triggers.Add(noIconTrigger);
        tabGrid.Children.Add(tabIcon);

        var arrowIcon = new FontIcon();
        arrowIcon.SetValue(Element.AutomationIdProperty, "ArrowRight");
        Grid.SetColumn(arrowIcon, 2);
        // The arrow is hidden in compact orientation ("False") and shown by default ("True").
        SetOrientationBinding(arrowIcon, VisualElement.IsVisibleProperty, "False", "True");
        arrowIcon.SetValue(Label.TextProperty, FontIcons.Arrow_right_16);
        arrowIcon.SetValue(Label.FontSizeProperty, 20d);
        arrowIcon.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
        arrowIcon.SetValue(Label.TextColorProperty, Color.FromArgb("#939393"));
        tabGrid.Children.Add(arrowIcon);

        tabBorder.Content = tabGrid;
        root.Children.Add(tabBorder);
        return root;
    }

    /// <summary>
    /// Builds a trigger for a single icon value. The background comes from a DynamicResource, so it
    /// is looked up by key at runtime, and the icon colour comes from an app-theme binding with the
    /// given light and dark values.
    /// </summary>
    private static DataTrigger CreateTabIconTrigger(string tabImage, string backgroundKey, string lightColor, string darkColor)
    {
        var trigger = new DataTrigger(typeof(IconButton))
        {
            Binding = new Binding("TabImage"),
            Value = tabImage,
        };
        trigger.Setters.Add(new Setter { Property = IconButton.ButtonBackgroundProperty, Value = new DynamicResource(backgroundKey) });

        var iconColorSetter = new Setter { Property = IconButton.IconColorProperty };
        var iconColor = new AppThemeBindingExtension { Light = lightColor, Dark = darkColor };
        // The extension is given the Setter and its Value property as target, so it can yield a
        // binding usable as a setter value instead of applying itself to an element.
        iconColorSetter.Value = ProvideTargetValue<BindingBase>(iconColor, iconColorSetter, typeof(Setter).GetProperty(nameof(Setter.Value)));
        trigger.Setters.Add(iconColorSetter);
        return trigger;
    }

    private static void SetOrientationBinding(BindableObject target, BindableProperty property, string compact, string defaultValue)
    {
        var extension = new OnViewportOrientationExtension { Compact = compact, Default = defaultValue };
        // The extension's result is applied as a binding rather than a fixed value, so the
        // property takes whatever the extension's binding supplies.
        target.SetBinding(property, ProvideTargetValue<BindingBase>(extension, target, property));
    }

    /// <summary>
    /// Builds a minimal service provider holding only an IProvideValueTarget. This lets markup
    /// extensions that ask for their target object and property run outside XAML parsing.
    /// </summary>
    private static T ProvideTargetValue<T>(IMarkupExtension<T> extension, object target, object targetProperty)
    {
        var serviceProvider = new XamlServiceProvider();
        serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target }, targetProperty, Array.Empty<INameScope>(), false));
        return extension.ProvideValue(serviceProvider);
    }
}
