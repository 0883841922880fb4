/*
 * Builds in code the item template for a unit choice: a horizontal row with an icon label and a
 * title label, bound to an item's UniCode, Title and IsSelected. Tapping the row sends the item to
 * ChangeUnitCommand on the binding context of the element named CanvasRightTabView. While
 * IsSelected matches, the icon shows the Radio_on glyph and both labels take a theme-dependent
 * color. While IsHelpButtonClicked on ViewModesView's context matches, the labels' hand cursor
 * goes back to the default. Every markup extension is resolved through ProvideValue, which
 * supplies the parent chain and the name scopes the extension needs.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView : Grid
{
    private sealed partial class UnitTemplate
    {
        internal object LoadDataTemplate()
        {
            // The scope is attached to the row, so names resolved for this template are looked up
            // here before the outer scopes listed in ProvideValue.
            NameScope nameScope = new NameScope();
            HorizontalStackLayout hslMain = new HorizontalStackLayout();
            NameScope.SetNameScope(hslMain, nameScope);
            hslMain.SetValue(StackBase.SpacingProperty, 16d);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            // Parents go innermost first, the gesture and then the row, with
            // BindingExtension.Source as the target property.
            object canvasRightTabView = ProvideValue(new ReferenceExtension { Name = "CanvasRightTabView" }, nameScope,
                typeof(BindingExtension).GetProperty("Source"), tapGesture, hslMain);
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeUnitCommand", source: canvasRightTabView));
            // The "." path binds to the item itself, so the command receives the whole item rather
            // than one of its properties.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            hslMain.GestureRecognizers.Add(tapGesture);

            Label iconLabel = new Label();
            iconLabel.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);
            iconLabel.SetValue(VisualElement.StyleProperty,
                ProvideValue(new StaticResourceExtension { Key = "IconDefault" }, nameScope, VisualElement.StyleProperty, iconLabel, hslMain));
            iconLabel.SetBinding(Label.TextProperty, new Binding("UniCode"));
            iconLabel.SetValue(Label.PaddingProperty, new Thickness(0d));
            iconLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);

            DataTrigger iconSelectedTrigger = new DataTrigger(typeof(Label));
            iconSelectedTrigger.Binding = new Binding("IsSelected");
            iconSelectedTrigger.Value = "true";
            string selectedIcon = FontIcons.Radio_on;
            // While the trigger holds, this replaces the bound UniCode text; when it stops
            // holding, the bound text comes back.
            iconSelectedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = selectedIcon });
            iconSelectedTrigger.Setters.Add(CreateSelectedColorSetter(nameScope, iconSelectedTrigger, iconLabel, hslMain));
            iconLabel.Triggers.Add(iconSelectedTrigger);
            iconLabel.Triggers.Add(CreateHelpCursorTrigger(nameScope, iconLabel, hslMain));
            hslMain.Children.Add(iconLabel);

            Label titleLabel = new Label();
            titleLabel.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);
            titleLabel.SetValue(VisualElement.StyleProperty,
                ProvideValue(new StaticResourceExtension { Key = "LabelDefault" }, nameScope, VisualElement.StyleProperty, titleLabel, hslMain));
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);

            DataTrigger titleSelectedTrigger = new DataTrigger(typeof(Label));
            titleSelectedTrigger.Binding = new Binding("IsSelected");
            titleSelectedTrigger.Value = "true";
            titleSelectedTrigger.Setters.Add(CreateSelectedColorSetter(nameScope, titleSelectedTrigger, titleLabel, hslMain));
            titleLabel.Triggers.Add(titleSelectedTrigger);
            titleLabel.Triggers.Add(CreateHelpCursorTrigger(nameScope, titleLabel, hslMain));
            hslMain.Children.Add(titleLabel);

            return hslMain;
        }

        /// <summary>
        /// The Light and Dark resources are resolved first, each with the theme binding at the head
        /// of the parent chain. The theme binding is then provided with the setter as its target,
        /// and the result becomes the setter's value.
        /// </summary>
        private Setter CreateSelectedColorSetter(NameScope nameScope, DataTrigger trigger, Label label, HorizontalStackLayout layout)
        {
            Setter setter = new Setter { Property = Label.TextColorProperty };
            AppThemeBindingExtension themeBinding = new AppThemeBindingExtension();
            themeBinding.Light = ProvideValue(new StaticResourceExtension { Key = "ThemeColor" }, nameScope,
                typeof(AppThemeBindingExtension).GetProperty("Light"), themeBinding, setter, trigger, label, layout);
            themeBinding.Dark = ProvideValue(new StaticResourceExtension { Key = "QuiltDarkPrimary" }, nameScope,
                typeof(AppThemeBindingExtension).GetProperty("Dark"), themeBinding, setter, trigger, label, layout);
            setter.Value = ProvideValue(themeBinding, nameScope, typeof(Setter).GetProperty("Value"), setter, trigger, label, layout);
            return setter;
        }

        /// <summary>
        /// The trigger binds to a named element outside the item, so every item's cursor follows
        /// that element's help state rather than the item's own data.
        /// </summary>
        private DataTrigger CreateHelpCursorTrigger(NameScope nameScope, Label label, HorizontalStackLayout layout)
        {
            DataTrigger trigger = new DataTrigger(typeof(Label));
            object viewModesView = ProvideValue(new ReferenceExtension { Name = "ViewModesView" }, nameScope,
                typeof(BindingExtension).GetProperty("Source"), trigger, label, layout);
            trigger.Binding = new Binding("BindingContext.IsHelpButtonClicked", source: viewModesView);
            trigger.Value = "True";
            trigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Default });
            return trigger;
        }

        /// <summary>
        /// The given parents come first, innermost first, followed by parentValues. For example, 2
        /// parents and 3 parentValues give 5 entries, with the parents at indexes 0 and 1.
        /// </summary>
        private object ProvideValue(IMarkupExtension extension, NameScope nameScope, object targetProperty, params object[] parents)
        {
            object[] values = new object[parents.Length + parentValues.Length];
            parents.CopyTo(values, 0);
            parentValues.CopyTo(values, parents.Length);
            // The scopes are ordered innermost first, so a name in the template's own scope wins
            // over the same name in an outer scope.
            INameScope[] scopes = new INameScope[] { nameScope, _scope1612, _scope1606, _scope1516, _scope1511, _scope1502, _scope21, _scope13, _scope0 };
            SimpleValueTargetProvider target = new SimpleValueTargetProvider(values, targetProperty, scopes, false);
            XamlServiceProvider serviceProvider = new XamlServiceProvider();
            // The same target is registered under both interfaces: one serves extensions that need
            // the target object and property, the other serves name lookups such as
            // ReferenceExtension.
            serviceProvider.Add(typeof(IProvideValueTarget), target);
            serviceProvider.Add(typeof(IReferenceProvider), target);
            return extension.ProvideValue(serviceProvider);
        }
    }
}
