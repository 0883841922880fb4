/*
 * Builds in code the visual tree for a radio-style row used as a control template. The result is a
 * grid with an icon column and a text column. A tap forwards to the templated parent's Command and
 * CommandParameter, and when the parent's Selected value is True, triggers swap the icon glyph and
 * highlight both labels.
 */
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Controls.Internals;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
    object LoadDataTemplate()
    {
        var tapGesture = new TapGestureRecognizer();
        // Command and parameter come from the templated parent, so each row runs whatever command
        // its hosting control exposes.
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Command", source: RelativeBindingSource.TemplatedParent));
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("CommandParameter", source: RelativeBindingSource.TemplatedParent));

        var iconLabel = new Label()
        {
            Text = FontIcons.Radio_off,
            FontSize = 32,
            Triggers = { new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = "True",
                Setters = { new Setter { Property = Label.TextProperty, Value = FontIcons.Radio_on },
                new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("EmbroideryHighlightColor") } }
            }
            }
        };
        Grid.SetColumn(iconLabel, 0);
        // The font family is read once from application resources, so this needs
        // Application.Current and a "FontIcons" resource key.
        iconLabel.SetValue(Label.FontFamilyProperty, Application.Current!.Resources["FontIcons"]);
        // This is a dynamic resource, so theme changes update the default color; the trigger's
        // setter takes over while the row is selected.
        iconLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

        var textLabel = new Label()
        {
            VerticalTextAlignment = TextAlignment.Center,
            StyleClass = ["LabelPanelSubHeading"],
            Triggers = { new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Selected"),
                Value = "True",
                Setters = { new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("EmbroideryHighlightColor") } }
            } }
        };
        Grid.SetColumn(textLabel, 1);
        textLabel.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));

        var overlay = new ContentView();
        // The empty overlay spans both columns and is added last, so it is drawn above both
        // labels.
        Grid.SetColumn(overlay, 0);
        Grid.SetColumnSpan(overlay, 2);

        var grid = new Grid()
           {
               ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(32)), new ColumnDefinition(GridLength.Star)),
               ColumnSpacing = 8,
               HeightRequest = 32,
               GestureRecognizers =
               {
                   tapGesture
               },
               Children =
               {
                   iconLabel,
                   textLabel,
                   overlay
               }
           };
        // The labels inherit this binding context, which lets their "Selected" trigger bindings
        // resolve against the templated parent.
        grid.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));
        return grid;
    }
}
