/*
 * Builds in code the row template for a selectable list of mats. Each row has a radio glyph, a mat
 * icon, a name and an optional metric line, and each label takes a theme-dependent highlight
 * colour while the bound item's IsSelected is true. Tapping a row sends that item to a command on
 * the list's context. Resources are looked up on the page and then on the application. The
 * highlight colour comes from running an AppThemeBindingExtension against a small value-target
 * class, so the result can be stored in a trigger setter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.CaptureMat
{
    public partial class PrepareCapturePopup : ContentPage
    {
        /// <summary>
        /// Returns a fresh DataTemplate whose factory builds a new grid for every item. Column 0 is
        /// fixed at 32 units for the radio glyph, and column 1 takes the remaining width.
        /// </summary>
        private DataTemplate CreateMatItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(32)),
                        new ColumnDefinition(GridLength.Star)
                    },
                    AutomationId = "automation_MatItem_grid_preparecapturemat",
                    ColumnSpacing = 8,
                    Margin = DeviceInfo.Platform == DevicePlatform.WinUI ? new Thickness(0, 0, 0, 10) : new Thickness(0, 10, 0, 10),
                    HeightRequest = 40
                };

                var tapGesture = new TapGestureRecognizer();
                // The row's BindingContext is the item, so the command is read from matItemList's
                // BindingContext instead.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CraftingMatChanged", source: matItemList));
                // The path "." passes the whole item as the command parameter, so the command
                // knows which mat was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var radioLabel = new Label
                {
                    AutomationId = "automation_RadioOnOff_lbl_preparecapturemat",
                    FontFamily = FindResource("FontIcons") as string,
                    Margin = new Thickness(0, 6),
                    Text = FontIcons.Radio_off,
                    FontSize = new OnIdiom<double> { Phone = 22, Tablet = 32 }
                };
                Grid.SetColumn(radioLabel, 0);
                radioLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                // While IsSelected is true, the glyph switches from Radio_off to Radio_on and
                // takes the highlight colour. When IsSelected turns false, the trigger's setters
                // are undone and the label returns to PrimaryTextColor.
                var radioTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = "True" };
                radioTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontIcons.Radio_on });
                radioTrigger.Setters.Add(CreateHighlightColorSetter());
                radioLabel.Triggers.Add(radioTrigger);
                grid.Children.Add(radioLabel);

                var contentLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(contentLayout, 1);

                var iconLabel = new Label
                {
                    AutomationId = "automation_MatIcon_lbl_preparecapturemat",
                    FontFamily = FindResource("FontIcons") as string,
                    FontSize = new OnIdiom<double> { Phone = 34, Tablet = 44 }
                };
                iconLabel.SetBinding(Label.TextProperty, new Binding("MatIcon"));
                iconLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                // Selection only changes the icon's colour visibly, because the icon text is
                // already bound to MatIcon.
                var iconTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = "True" };
                iconTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = new Binding("MatIcon") });
                iconTrigger.Setters.Add(CreateHighlightColorSetter());
                iconLabel.Triggers.Add(iconTrigger);
                contentLayout.Children.Add(iconLabel);

                var textLayout = new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 0 };

                var nameLabel = new Label
                {
                    AutomationId = "automation_MatLabel1_lbl_preparecapturemat",
                    StyleClass = new List<string> { "LabelBody2T" },
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                var nameTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = "True" };
                nameTrigger.Setters.Add(CreateHighlightColorSetter());
                nameLabel.Triggers.Add(nameTrigger);
                // Adds a second style class next to LabelBody2T, chosen by idiom: LabelBody2Phone
                // on phones and LabelBody2T on tablets.
                nameLabel.StyleClass.Add(new OnIdiom<string> { Phone = "LabelBody2Phone", Tablet = "LabelBody2T" });
                textLayout.Children.Add(nameLabel);

                var metricLabel = new Label
                {
                    AutomationId = "automation_MatLabel2_lbl_preparecapturemat",
                    StyleClass = new List<string> { "LabelBody2T" },
                    HorizontalTextAlignment = TextAlignment.Start,
                    IsVisible = false
                };
                metricLabel.SetBinding(Label.TextProperty, new Binding("MetricText"));
                if (DeviceInfo.Platform == DevicePlatform.WinUI)
                    metricLabel.Margin = new Thickness(0, 5, 0, 0);
                metricLabel.StyleClass.Add(new OnIdiom<string> { Phone = "LabelBody2Phone", Tablet = "LabelBody2T" });
                var metricVisibleTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("MetricText", converter: FindResource("IsNotNullOrEmpty") as IValueConverter),
                    Value = "True"
                };
                metricVisibleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                metricLabel.Triggers.Add(metricVisibleTrigger);
                var metricTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = "True" };
                metricTrigger.Setters.Add(CreateHighlightColorSetter());
                metricLabel.Triggers.Add(metricTrigger);
                textLayout.Children.Add(metricLabel);

                contentLayout.Children.Add(textLayout);
                grid.Children.Add(contentLayout);

                // Added last and spanning both columns, this empty view sits above the other
                // children in the grid's drawing order.
                var overlay = new ContentView();
                Grid.SetColumn(overlay, 0);
                Grid.SetColumnSpan(overlay, 2);
                grid.Children.Add(overlay);

                return grid;
            });
        }

        /// <summary>
        /// Each call makes a new Setter, because one setter instance is added to one trigger. Four
        /// triggers per row each request their own.
        /// </summary>
        private Setter CreateHighlightColorSetter()
        {
            var setter = new Setter { Property = Label.TextColorProperty };
            var themeBinding = new AppThemeBindingExtension
            {
                Light = FindResource("LightEmbroideryHighlightColor"),
                Dark = FindResource("DarkEmbroideryHighlightColor")
            };
            // ProvideValue needs a service provider that supplies an IProvideValueTarget. The
            // SetterValueTarget passes the setter and its TextColor property, and the returned
            // binding becomes the setter's value.
            setter.Value = ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(new SetterValueTarget(setter));
            return setter;
        }

        private object FindResource(string key)
        {
            // Page resources win over application resources with the same key. If neither has the
            // key, or there is no current application, the result is null, and the callers' "as"
            // casts turn that into a null font family or converter.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
        }

        private sealed class SetterValueTarget : IServiceProvider, IProvideValueTarget
        {
            public SetterValueTarget(Setter setter)
            {
                TargetObject = setter;
                TargetProperty = setter.Property;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            /// <summary>
            /// Only IProvideValueTarget is served. A request for any other service returns null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
