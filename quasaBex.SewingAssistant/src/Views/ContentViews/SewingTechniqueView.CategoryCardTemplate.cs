/*
 * Builds in code the visual tree for one category card: an outer two-column grid whose second
 * column holds a bordered card with a single-line category label. Each card binds to its item's
 * Category and IsSelected properties. A tap reaches both a command on the view's own binding
 * context and a local Tapped handler. Selection changes only the border's stroke.
 */
using Microsoft.Maui.Controls.Internals;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingTechniqueView : ContentView
{
    /// <summary>
    /// Each call builds a new tree, so no control is shared between cards.
    /// </summary>
    private View LoadDataTemplate()
    {
        // The Auto first column gets no children here, so the card fills the Star column.
        var mainGrid = new Grid() { 
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[] { new ColumnDefinition() { Width = GridLength.Auto}, new ColumnDefinition() { Width = GridLength.Star}}),
            Margin = new Thickness(0,5, 0, 0),
        };

        var categoryGesture = new TapGestureRecognizer();
        // The source is this view, not the item, so the command comes from the view's
        // BindingContext; the "." binding below passes the tapped item itself as the parameter.
        categoryGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CategoryTapped", source: this));
        categoryGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        // This handler runs alongside the bound command, not instead of it.
        categoryGesture.Tapped += Category_Gesture_Tapped;

        var border = new Border
        {
            StyleClass = new List<string> { "Card-8", "Op-9"},
            Margin = new Thickness(0,4, 0,4),
            HeightRequest = 44,
            Triggers =
            {
                new DataTrigger(typeof(Border))
                {
                    // The False trigger sets thickness 0 itself, so unselected cards show no
                    // stroke whatever thickness the style classes give.
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Border.StrokeProperty,
                            Value = new DynamicResource("SelectedCardStroke"),
                        },
                        new Setter { Property = Border.StrokeThicknessProperty, Value = 2d},
                    },
                },
                new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False",
                    Setters =
                    {
                        new Setter { Property = Border.StrokeThicknessProperty, Value = 0d},
                    },
                },
            },
            GestureRecognizers =
            {
                categoryGesture,
            }
        };
        // Puts the card in the outer grid's Star column.
        Grid.SetColumn(border, 1);

        // Only the first column gets a child here; the two Auto columns stay empty.
        var container = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[] { new ColumnDefinition() { Width = GridLength.Star} ,new ColumnDefinition() { Width = GridLength.Auto } , new ColumnDefinition() { Width = GridLength.Auto }}) };

        var categoryLabel = new Label()
        {
            VerticalTextAlignment = TextAlignment.Center,
            StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" },
            Margin = new Thickness(16,0,0,0),
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
        };
        // With no source set, this reads Category from the item that is the card's BindingContext.
        categoryLabel.SetBinding(Label.TextProperty, new Binding("Category"));
        container.Children.Add(categoryLabel);

        border.Content = container;

        mainGrid.Children.Add(border);

        return mainGrid;
    }
}
