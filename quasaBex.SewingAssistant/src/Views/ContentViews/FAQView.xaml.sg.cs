/*
 * Builds the visual tree for one FAQ entry in code: a two-row, three-column grid with a divider in
 * the top row and, in the bottom row, the entry's title, a number card and an arrow icon. Every
 * child binds to the entry's ID, Name, IsSelected and IssueNumbers. Tapping the row runs the
 * TapFAQItemCommand of the enclosing FAQViewModel with the entry as parameter. It also calls the
 * owning view's keyboard-hiding handler, so the owning FAQView must be set before the template is
 * loaded.
 */
#nullable disable

using System.Collections.Generic;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews {
    public partial class FAQView : ContentView {
        private sealed partial class FAQItemTemplate
        {
            /// <summary>
            /// Owning view. It is read when the tap handler is attached, so it must be assigned
            /// before LoadDataTemplate runs.
            /// </summary>
            internal FAQView root;
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // Each child gets its own prefix over the same entry ID, so ID 7 gives "GridFAQ7",
                // "BoxViewFAQ7", "lblFAQ7" and "imgFAQ7", and each part of one row can be told
                // apart by automation.
                grid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "GridFAQ{0}"));
                grid.SetValue(CursorBehavior.CursorProperty, CursorIcon.Pointer);
                grid.RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto));
                // Star sizes split the width 8:1:1, so a 400-wide row gives 320 to the title, 40
                // to the number card and 40 to the arrow.
                grid.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(8, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)));

                var tapGesture = new TapGestureRecognizer();
                // The template's own BindingContext is the FAQ entry, so the command is looked up
                // on the nearest ancestor whose BindingContext is a FAQViewModel. The "." binding
                // passes the entry itself as the parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("TapFAQItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FAQViewModel))));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // Runs alongside the command and unfocuses both search boxes.
                tapGesture.Tapped += root.TapGestureRecognizer_Tapped;
                grid.GestureRecognizers.Add(tapGesture);

                // Stays in row 0 and spans all three columns, so it draws a divider above each
                // entry.
                var rule = new BoxView();
                rule.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "BoxViewFAQ{0}"));
                Grid.SetColumnSpan(rule, 3);
                rule.StyleClass = new List<string> { "HorizontalRule" };
                grid.Children.Add(rule);

                // With no column set, the title sits in column 0, the wide one.
                var titleLabel = new Label();
                titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "lblFAQ{0}"));
                Grid.SetRow(titleLabel, 1);
                titleLabel.StyleClass = new List<string> { "Title-Small", "CardTextPrimary" };
                titleLabel.Margin = new Thickness(16, 18, 0, 18);
                titleLabel.VerticalTextAlignment = TextAlignment.Center;
                titleLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    titleLabel.LineHeight = 1;
                }

                // One trigger is used for each IsSelected state. Both colors are dynamic
                // resources, so they follow later changes to those resources.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("Primary1")
                });
                titleLabel.Triggers.Add(selectedTrigger);

                var unselectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                unselectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("CardHeadingColor")
                });
                titleLabel.Triggers.Add(unselectedTrigger);
                grid.Children.Add(titleLabel);

                // Shows the entry's IssueNumbers in row 1, column 1. End alignment pushes it
                // against the arrow column.
                var numCard = new NumCard();
                numCard.Margin = new Thickness(0, 0, 2, 0);
                Grid.SetRow(numCard, 1);
                Grid.SetColumn(numCard, 1);
                numCard.HorizontalOptions = LayoutOptions.End;
                numCard.SetBinding(NumCard.CardNumberProperty, new Binding("IssueNumbers"));
                grid.Children.Add(numCard);

                var arrowImage = new Image();
                arrowImage.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imgFAQ{0}"));
                arrowImage.Source = ImageSource.FromFile("icon_arrow_right");
                Grid.SetRow(arrowImage, 1);
                Grid.SetColumn(arrowImage, 2);
                arrowImage.HeightRequest = 20;
                arrowImage.WidthRequest = 20;
                arrowImage.HorizontalOptions = LayoutOptions.Center;
                arrowImage.VerticalOptions = LayoutOptions.Center;
                arrowImage.Margin = new Thickness(2, 16, 16, 16);
                // Tints the arrow icon a mid gray.
                arrowImage.Behaviors.Add(new IconTintColorBehavior
                {
                    TintColor = Color.FromRgb(120, 120, 120)
                });
                grid.Children.Add(arrowImage);

                return grid;
            }
        }
    }
}
