using System.Collections.Generic;
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class CMProjectCategoryView : ContentView
    {
        private sealed partial class ProjectCategoryItemTemplate
        {
            internal CMProjectCategoryView root;
            internal object[] parentValues = System.Array.Empty<object>();
            internal object LoadDataTemplate()
            {
                var rowLayout = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star)
                    },
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var nameScope = new NameScope();
                NameScope.SetNameScope(rowLayout, nameScope);

                var bor = new Border
                {
                    HeightRequest = 44,
                    Margin = new Thickness(0, 4, 0, 4),
                    StyleClass = new List<string> { "Card-8", "Op-9" }
                };
                ((INameScope)nameScope).RegisterName("bor", bor);
                if (bor.StyleId == null)
                {
                    bor.StyleId = "bor";
                }
                Grid.SetColumn(bor, 1);

                var selectedStroke = new Setter
                {
                    Property = Border.StrokeProperty,
                    Value = new DynamicResource("SelectedCardStroke")
                };
                var selectedThickness = new Setter
                {
                    Property = Border.StrokeThicknessProperty
                };
                var selectedTrigger = new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };

                var thicknessExtension = new global::quasaBex.App.Shared.Extensions.OnViewportOrientationExtension
                {
                    Compact = "0",
                    Default = "2"
                };
                var targetObjects = new object[4 + parentValues.Length];
                System.Array.Copy(parentValues, 0, targetObjects, 4, parentValues.Length);
                targetObjects[0] = selectedThickness;
                targetObjects[1] = selectedTrigger;
                targetObjects[2] = bor;
                targetObjects[3] = rowLayout;
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(
                    targetObjects,
                    typeof(Setter).GetRuntimeProperty("Value"),
                    new INameScope[] { nameScope },
                    false));
                selectedThickness.Value = ((IMarkupExtension<BindingBase>)thicknessExtension).ProvideValue(serviceProvider);

                selectedTrigger.Setters.Add(selectedStroke);
                selectedTrigger.Setters.Add(selectedThickness);
                bor.Triggers.Add(selectedTrigger);

                var unselectedTrigger = new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                unselectedTrigger.Setters.Add(new Setter
                {
                    Property = Border.StrokeThicknessProperty,
                    Value = 0d
                });
                bor.Triggers.Add(unselectedTrigger);

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += root.OnCategoryTapped;
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                bor.GestureRecognizers.Add(tapGesture);

                var contentLayout = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(16, 0, 0, 0),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" }
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                contentLayout.Children.Add(nameLabel);

                var countBadge = new Border
                {
                    HorizontalOptions = LayoutOptions.End,
                    StyleClass = new List<string> { "NumCard" }
                };
                Grid.SetColumn(countBadge, 1);

                var countLabel = new Label();
                countLabel.SetBinding(Element.AutomationIdProperty, new Binding("FilteredProjectCount", stringFormat: "partNumberLabel{0}"));
                countLabel.SetBinding(Label.TextProperty, new Binding("FilteredProjectCount"));
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countLabel.VerticalOptions = LayoutOptions.Center;
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                countLabel.HorizontalOptions = LayoutOptions.Center;
                countLabel.Margin = new Thickness(0);
                countLabel.Padding = DeviceInfo.Platform == DevicePlatform.iOS
                    ? new Thickness(0, 3, 0, 0)
                    : new Thickness(0);
                countLabel.StyleClass = new List<string> { "Heading-ExtraSmall", "NumPrimary" };
                countLabel.FontSize = 11;

                var countLayout = new Grid();
                countLayout.Children.Add(countLabel);
                countBadge.Content = countLayout;
                contentLayout.Children.Add(countBadge);

                var arrowIcon = new Label
                {
                    AutomationId = "SewingAssistantleftIcon",
                    Text = global::quasaBex.App.Shared.Models.FontIcons.Arrow_right_16,
                    Margin = new Thickness(12, 0, 12, 0),
                    StyleClass = new List<string> { "CarouselNavIcon" },
                    FontSize = 20
                };
                Grid.SetColumn(arrowIcon, 2);
                arrowIcon.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
                arrowIcon.HorizontalOptions = LayoutOptions.End;
                contentLayout.Children.Add(arrowIcon);

                bor.Content = contentLayout;
                rowLayout.Children.Add(bor);
                return rowLayout;
            }
        }
    }
}
