/*
 * Builds in code the item template for a view-mode picker: a tappable bordered row with an icon
 * glyph and a title. Data triggers on the item's IsSelected change its background and text colors,
 * and a help flag read from CanvasRightTabView's binding context changes its cursor. A tap runs
 * that context's ChangeViewModeCommand. Resources are looked up on this view first, then on the
 * application. Theme-dependent colors come from an AppThemeBindingExtension that is given a small
 * service provider so it can produce a binding for a Setter.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView : Grid
{
    /// <summary>
    /// Each call creates a new Border tree, so rendered items never share elements.
    /// </summary>
    internal object LoadDataTemplate()
    {
        var border = new Border();
        border.SetValue(VisualElement.StyleProperty, FindResource("RoundedBorderStyle"));
        border.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
        border.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);

        var selectedTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsSelected"),
            Value = "true"
        };
        selectedTrigger.Setters.Add(CreateThemeSetter(VisualElement.BackgroundColorProperty, "ThemeColor", "QuiltDarkPrimary"));
        border.Triggers.Add(selectedTrigger);

        var unselectedTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsSelected"),
            Value = "false"
        };
        unselectedTrigger.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundColorProperty,
            Value = Colors.Transparent
        });
        border.Triggers.Add(unselectedTrigger);

        // The binding source is CanvasRightTabView, so the path goes through that view's context
        // rather than the item's. While the flag matches "True", this trigger's Help cursor takes
        // the place of the Hand cursor set above, and Hand returns when it stops matching.
        var helpTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("BindingContext.IsHelpButtonClicked", source: CanvasRightTabView),
            Value = "True"
        };
        helpTrigger.Setters.Add(new Setter
        {
            Property = CursorBehavior.CustomCursorProperty,
            Value = CustomCursorIcon.Help
        });
        border.Triggers.Add(helpTrigger);

        var tapGesture = new TapGestureRecognizer();
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeViewModeCommand", source: CanvasRightTabView));
        // The path "." passes the bound item itself as the command parameter, so the command
        // learns which mode was tapped.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        border.GestureRecognizers.Add(tapGesture);

        var stack = new HorizontalStackLayout();
        stack.SetValue(Microsoft.Maui.Controls.Layout.PaddingProperty, new Thickness(1));

        var iconLabel = new Label();
        iconLabel.SetValue(VisualElement.StyleProperty, FindResource("IconDefault"));
        iconLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
        iconLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
        iconLabel.SetBinding(Label.TextProperty, new Binding("UniCode"));

        var iconSelectedTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("IsSelected"),
            Value = "true"
        };
        // The light theme uses the resource keyed "White" and the dark theme uses "Black". The
        // unselected trigger below swaps them.
        iconSelectedTrigger.Setters.Add(CreateThemeSetter(Label.TextColorProperty, "White", "Black"));
        iconLabel.Triggers.Add(iconSelectedTrigger);

        var iconUnselectedTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("IsSelected"),
            Value = "false"
        };
        iconUnselectedTrigger.Setters.Add(CreateThemeSetter(Label.TextColorProperty, "Black", "White"));
        iconLabel.Triggers.Add(iconUnselectedTrigger);

        stack.Children.Add(iconLabel);

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        titleLabel.SetValue(View.MarginProperty, new Thickness(2, 0, 0, 0));
        titleLabel.SetValue(VisualElement.StyleProperty, FindResource("QuiltingLabelCaptionLight"));
        titleLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
        titleLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);

        // The title has only a selected trigger. When it is not selected, its color comes from the
        // QuiltingLabelCaptionLight style.
        var titleSelectedTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("IsSelected"),
            Value = "true"
        };
        titleSelectedTrigger.Setters.Add(CreateThemeSetter(Label.TextColorProperty, "White", "Black"));
        titleLabel.Triggers.Add(titleSelectedTrigger);

        stack.Children.Add(titleLabel);

        border.SetValue(Border.ContentProperty, stack);
        return border;
    }

    /// <summary>
    /// Because the view's own dictionary is checked first, its keys shadow application keys of the
    /// same name. If the key is in neither, the result is null, and callers pass it on as the
    /// value.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    /// <summary>
    /// Both resources are resolved once, when the template is built. ProvideValue then returns a
    /// binding that switches between them as the app theme changes, and the Setter stores that
    /// binding as its Value.
    /// </summary>
    private Setter CreateThemeSetter(BindableProperty property, string lightKey, string darkKey)
    {
        var setter = new Setter { Property = property };
        var themeBinding = new AppThemeBindingExtension
        {
            Light = FindResource(lightKey),
            Dark = FindResource(darkKey)
        };
        setter.Value = ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(new SetterValueTarget(setter));
        return setter;
    }

    /// <summary>
    /// This class answers only requests for IProvideValueTarget, naming the setter and its Value
    /// property as the target. Every other service request gets null.
    /// </summary>
    private sealed class SetterValueTarget : IServiceProvider, IProvideValueTarget
    {
        public SetterValueTarget(Setter setter) => TargetObject = setter;

        public object TargetObject { get; }

        public object TargetProperty => typeof(Setter).GetProperty(nameof(Setter.Value));

        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
