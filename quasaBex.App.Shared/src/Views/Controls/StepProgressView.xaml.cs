/*
 * Builds a step-by-step progress strip as a CollectionView whose item template is built in code
 * rather than XAML. Each item gets a grid holding a round numbered badge, a rounded card with the
 * step title and an arrow, and a thin connector line. These pieces are bound to the item's
 * IsCompleted, IsSelected, IsLastStep, Title and Number. Colors follow the light or dark app theme
 * through ThemeBinding, which turns a pair of resource keys into an AppThemeBinding by calling the
 * markup extension directly with a minimal service provider. Taps on any item's grid are routed to
 * Step_Tapped.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Behaviors;

namespace quasaBex.App.Shared.Views.Controls;

public partial class StepProgressView : CollectionView
{
    public StepProgressView()
    {
        // The factory runs once for each item view the CollectionView creates, so each item gets
        // its own gesture recognizer, triggers and bindings. Nothing is shared between items.
        ItemTemplate = new DataTemplate(() =>
        {
            var tapRecognizer = new TapGestureRecognizer();
            // The recognizer is attached to the outer grid, so the handler's sender is that grid,
            // and its BindingContext is the tapped item.
            tapRecognizer.Tapped += Step_Tapped;

            // The columns are a fixed 10 units at the start, the card in the star column, and the
            // auto-sized connector line at the end.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition(10),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = { tapRecognizer }
            };

            // The connector is a 1-unit-high line, 32 units wide, that sits after the card.
            var line = new BoxView
            {
                WidthRequest = 32,
                HeightRequest = 1,
                Triggers =
                {
                    new DataTrigger(typeof(BoxView))
                    {
                        // The binding path is relative to the item's BindingContext. While
                        // IsCompleted is true, the setter replaces the base color set further
                        // down. When it turns false, the base binding is restored.
                        Binding = new Binding("IsCompleted"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                // The setter's value is a binding, not a color, so the triggered
                                // color still follows theme switches and resource changes while
                                // the trigger is active.
                                Property = BoxView.ColorProperty,
                                Value = ThemeBinding(BoxView.ColorProperty, "Primary1-2", "ContainerBGDark")
                            }
                        }
                    }
                }
            };
            // This is the default connector color. The trigger above only overrides it for
            // completed steps.
            line.SetBinding(BoxView.ColorProperty, ThemeBinding(BoxView.ColorProperty, "TintGrey-1", "TintGrey-7"));
            // The "IsNot" resource converter sits between IsLastStep and IsVisible. The indexer
            // throws if the key is absent. The cast yields null, meaning no converter, if the
            // resource is not an IValueConverter.
            line.SetBinding(BoxView.IsVisibleProperty, nameof(StepItem.IsLastStep), converter: Application.Current.Resources["IsNot"] as IValueConverter);
            Grid.SetColumn(line, 2);

            grid.Children.Add(line);

            // The card is a fixed 130 units wide, so long titles rely on the label's tail
            // truncation. Its height is 40 on phones and 44 on every other idiom.
            var border = new Border
            {
                WidthRequest = 130,
                HeightRequest = DeviceInfo.Idiom == DeviceIdiom.Phone ? 40 : 44,
                StrokeShape = new RoundRectangle 
                {
                    CornerRadius = new CornerRadius(8, 8, 8, 8)
                },
                Triggers =
                {
                    new DataTrigger(typeof(Border))
                    {
                        // The completed and selected triggers set the same background. When both
                        // flags are true, the result is the same whichever trigger wins.
                        Binding = new Binding("IsCompleted"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Border.BackgroundColorProperty,
                                Value = ThemeBinding(Border.BackgroundColorProperty, "Primary2-05", "SelectedItemBGDark")
                            }
                        }
                    },
                    new DataTrigger(typeof(Border))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Border.BackgroundColorProperty,
                                Value = ThemeBinding(Border.BackgroundColorProperty, "Primary2-05", "SelectedItemBGDark")
                            }
                        }
                    }
                }
            };
            // The card gets the CursorBehavior hand cursor as an attached value, so hovering over
            // a step shows a hand.
            border.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);

            // This is the base card background, used while the step is neither completed nor
            // selected.
            border.SetBinding(Border.BackgroundColorProperty, ThemeBinding(Border.BackgroundColorProperty, "TintGrey-05", "Primary3-7"));
            Grid.SetColumn(border, 1);

            // Inside the card, the title takes the remaining width and the arrow gets a fixed
            // 20-unit column. A margin of 10 keeps both off the rounded edge.
            var innerGrid = new Grid
            {
                Margin = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(20)
                }
            };

            // The title gets the same completed and selected triggers as the card, so text color
            // and background change together.
            var title = new Label
            {
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsCompleted"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = ThemeBinding(Label.TextColorProperty, "Primary1", "Primary1-05")
                            }
                        }
                    },
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = ThemeBinding(Label.TextColorProperty, "Primary1", "Primary1-05")
                            }
                        }
                    }
                },
                Style = Application.Current.Resources["LabelXSSemiBoldStyle"] as Style,
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // This is the default title color for pending, unselected steps.
            title.SetBinding(Label.TextColorProperty, ThemeBinding(Label.TextColorProperty, "GeneralDark", "TintGrey-2"));
            // The text comes straight from StepItem.Title, with no converter.
            title.SetBinding(Label.TextProperty, nameof(StepItem.Title));

            // The arrow is a glyph from the icon font. If the "FontIcons" resource is not a
            // string, the cast leaves FontFamily null.
            var forwardIcon = new Label
            {
                FontFamily = Application.Current.Resources["FontIcons"] as string,
                Text = FontIcons.Arrow_right_16,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsCompleted"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = ThemeBinding(Label.TextColorProperty, "ForwardIconColorLight", "Primary1-2")
                            }
                        }
                    },
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Label.TextColorProperty,
                                Value = ThemeBinding(Label.TextColorProperty, "ForwardIconColorLight", "Primary1-2")
                            }
                        }
                    }
                }
            };
            // The arrow's light-theme color is "ForwardIconColorLight" in every state; only the
            // dark-theme color changes between states.
            forwardIcon.SetBinding(Label.TextColorProperty, ThemeBinding(Label.TextColorProperty, "ForwardIconColorLight", "Primary3-4"));
            // This places the arrow in the inner grid's fixed 20-unit column.
            Grid.SetColumn(forwardIcon, 1);

            innerGrid.Children.Add(title);
            innerGrid.Children.Add(forwardIcon);

            border.Content = innerGrid;

            // The card is added after the connector, so it is drawn above it.
            grid.Children.Add(border);

            // A 20 by 20 border with a corner radius of 10 on every corner renders as a circle.
            var indicator = new Border
            {
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(10, 10, 10, 10)
                },
                Triggers =
                {
                    new DataTrigger(typeof(Border))
                    {
                        Binding = new Binding("IsCompleted"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                // This uses a plain DynamicResource rather than ThemeBinding, so
                                // completed and selected badges use "Primary1" in both themes.
                                Property = Border.BackgroundColorProperty,
                                Value = new DynamicResource("Primary1")
                            }
                        }
                    },
                    new DataTrigger(typeof(Border))
                    {
                        Binding = new Binding("IsSelected"),
                        Value = true,
                        Setters =
                        {
                            new Setter
                            {
                                Property = Border.BackgroundColorProperty,
                                Value = new DynamicResource("Primary1")
                            }
                        }
                    }
                }
            };
            // This is the grey badge background for steps that are neither completed nor selected.
            indicator.SetBinding(Border.BackgroundColorProperty, ThemeBinding(Border.BackgroundColorProperty, "TintGrey-1", "TintGrey-5"));
            // The step number is drawn in white over the badge color. The 1-unit top margin nudges
            // the text down.
            var number = new Label
            {
                FontSize = 11,
                TextColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelXSSemiBoldStyle"] as Style,
                Margin = new Thickness(0, 1, 0, 0)
            };
            number.SetBinding(Label.TextProperty, nameof(StepItem.Number));
            // The number's visibility is IsCompleted passed through the "IsNot" converter. The
            // check mark below binds IsCompleted directly, and both share the badge's single cell.
            number.SetBinding(Label.IsVisibleProperty, nameof(StepItem.IsCompleted), converter: Application.Current.Resources["IsNot"] as IValueConverter);

            var completedIcon = new Label
            {
                FontFamily = Application.Current.Resources["FontIcons"] as string,
                Text = FontIcons.Apply_64,
                FontSize = 16,
                TextColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            // The check-mark glyph is bound to IsCompleted without a converter.
            completedIcon.SetBinding(Label.IsVisibleProperty, nameof(StepItem.IsCompleted));

            var indicatorGrid = new Grid();

            indicatorGrid.Children.Add(number);
            indicatorGrid.Children.Add(completedIcon);

            indicator.Content = indicatorGrid;

            // The badge is not given a column, so it lands in column 0. Because it is added last,
            // it draws above the card and the connector.
            grid.Children.Add(indicator);

            return grid;
        });
    }

    /// <summary>
    /// Builds an AppThemeBinding that picks between two resource keys, for use in code where XAML
    /// markup is not available. Each call returns a new binding instance.
    /// </summary>
    private static BindingBase ThemeBinding(BindableProperty property, string lightKey, string darkKey)
    {
        // Each key is wrapped as a DynamicResource, so runtime changes to the resource
        // dictionaries reach the bound property.
        var extension = new AppThemeBindingExtension
        {
            Light = new DynamicResource(lightKey),
            Dark = new DynamicResource(darkKey)
        };
        // Calling ProvideValue through IMarkupExtension<BindingBase> returns a binding rather than
        // a resolved value. That binding can then be passed to SetBinding or placed in a Setter.
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ThemeTarget(property));
    }

    /// <summary>
    /// A minimal service provider that answers only the IProvideValueTarget request, reporting the
    /// target property and no target object.
    /// </summary>
    private sealed class ThemeTarget : IServiceProvider, IProvideValueTarget
    {
        public ThemeTarget(BindableProperty property)
        {
            TargetProperty = property;
        }

        /// <summary>
        /// No element exists when the binding is created, so TargetObject is null.
        /// </summary>
        public object TargetObject => null;

        public object TargetProperty { get; }

        /// <summary>
        /// Any service type other than IProvideValueTarget returns null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
