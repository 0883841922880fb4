/*
 * Builds the item template for a list of project categories: each item becomes a grid whose second
 * column holds a tappable card with the category name, a badge showing its filtered project count
 * and a right-arrow glyph. Every element binds against the item's binding context, so the item
 * must expose Name, FilteredProjectCount and IsSelected. Two data triggers on IsSelected turn the
 * card's outline on and off. Taps go to ProjectCategory_Tapped with the item itself as the command
 * parameter.
 */
using Microsoft.Maui.Controls.Internals;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AdvancedFeatureCategoryView : ContentView
{

    private DataTemplate CreateProjectCategoryTemplate()
    {
        // Each time the template creates content, this lambda runs again, so every item gets its
        // own controls, triggers and gesture recognizer instead of sharing instances.
        return new DataTemplate(() =>
        {
            // Column 0 is Auto and gets no child here, so it collapses to zero width and the card
            // in column 1 fills the remaining space.
            var root = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var card = new Border
            {
                StyleId = "bor",
                HeightRequest = 44,
                Margin = new Thickness(0, 4, 0, 4),
                StyleClass = new List<string> { "Card-8", "Op-9" }
            };
            Grid.SetColumn(card, 1);

            // Selected items take their outline colour from the SelectedCardStroke resource, and
            // the thickness comes from the orientation extension: "0" when Compact, "2" otherwise.
            var selectedTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsSelected"),
                Value = true
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeProperty,
                Value = new DynamicResource("SelectedCardStroke")
            });
            var strokeThickness = new OnViewportOrientationExtension
            {
                Compact = "0",
                Default = "2"
            };
            // ProvideValue yields a BindingBase, so the setter applies a binding to the card
            // rather than a fixed number.
            selectedTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeThicknessProperty,
                Value = ((IMarkupExtension<BindingBase>)strokeThickness).ProvideValue(null)
            });
            card.Triggers.Add(selectedTrigger);

            // When IsSelected is false, the thickness is set to 0, so unselected cards show no
            // outline whatever stroke colour they keep.
            var unselectedTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsSelected"),
                Value = false
            };
            unselectedTrigger.Setters.Add(new Setter
            {
                Property = Border.StrokeThicknessProperty,
                Value = 0d
            });
            card.Triggers.Add(unselectedTrigger);

            var tap = new TapGestureRecognizer();
            tap.Tapped += ProjectCategory_Tapped;
            // Binding to "." passes the whole item as CommandParameter, so the Tapped handler can
            // identify the category from its event arguments.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            card.GestureRecognizers.Add(tap);

            // The name column takes the leftover width (Star) and truncates at the tail, while the
            // badge and arrow size to their own content on the right.
            var content = new Grid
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
            nameLabel.SetBinding(Label.TextProperty, nameof(ProjectCategory.Name));
            content.Children.Add(nameLabel);

            var countCard = new Border
            {
                HorizontalOptions = LayoutOptions.End,
                StyleClass = new List<string> { "NumCard" }
            };
            Grid.SetColumn(countCard, 1);

            var countLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Padding = DeviceInfo.Platform == DevicePlatform.iOS ? new Thickness(0, 3, 0, 0) : new Thickness(0),
                StyleClass = new List<string> { "Heading-ExtraSmall", "NumPrimary" },
                FontSize = 11
            };
            // The AutomationId is built from the count, so a count of 7 gives partNumberLabel7,
            // and categories with equal counts get the same id.
            countLabel.SetBinding(Element.AutomationIdProperty, new Binding(nameof(ProjectCategory.FilteredProjectCount), stringFormat: "partNumberLabel{0}"));
            countLabel.SetBinding(Label.TextProperty, nameof(ProjectCategory.FilteredProjectCount));

            var countGrid = new Grid();
            countGrid.Children.Add(countLabel);
            countCard.Content = countGrid;
            content.Children.Add(countCard);

            var arrowLabel = new Label
            {
                AutomationId = "SewingAssistantleftIcon",
                Text = FontIcons.Arrow_right_16,
                Margin = new Thickness(12, 0, 12, 0),
                StyleClass = new List<string> { "CarouselNavIcon" },
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(arrowLabel, 2);
            // The arrow is black in the light theme and #F4F4FA in the dark theme, and it follows
            // theme changes at runtime.
            arrowLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
            content.Children.Add(arrowLabel);

            card.Content = content;
            root.Children.Add(card);
            return root;
        });
    }
}
