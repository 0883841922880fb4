/*
 * Builds, in code, the visual tree for a selectable option: a 32-unit-high grid with a checkbox
 * glyph column and a text column, whose bindings read from the templated parent. Tapping anywhere
 * on the grid runs the parent's Command with its CommandParameter, and a trigger on the parent's
 * Selected value swaps the unchecked glyph for the checked one.
 */
using Cyvarix.Crafting.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt
{
	private sealed partial class SelectableOptionTemplate
	{
		internal object LoadDataTemplate()
		{
			var grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(new GridLength(32)),
					new ColumnDefinition(GridLength.Star)
				},
				ColumnSpacing = 8,
				HeightRequest = 32
			};
			// Setting the grid's BindingContext to the templated parent lets the trigger's
			// source-less "Selected" binding resolve against that parent through inherited
			// context.
			grid.SetBinding(BindableObject.BindingContextProperty, new Binding(Binding.SelfPath, source: RelativeBindingSource.TemplatedParent));

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Command", source: RelativeBindingSource.TemplatedParent));
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("CommandParameter", source: RelativeBindingSource.TemplatedParent));
			grid.GestureRecognizers.Add(tapGestureRecognizer);

			var iconLabel = new Label
			{
				Text = FontIcons.Box_unchecked,
				FontSize = 32
			};
			iconLabel.SetValue(Grid.ColumnProperty, 0);
			iconLabel.SetDynamicResource(Label.FontFamilyProperty, "FontIcons");
			iconLabel.SetDynamicResource(Label.TextColorProperty, "EmbroideryHighlightColor");

			// The string "True" is compared against the bound Selected value, so a bool true shows
			// Box_checked and false leaves Box_unchecked.
			var selectedTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("Selected"),
				Value = "True"
			};
			selectedTrigger.Setters.Add(new Setter
			{
				Property = Label.TextProperty,
				Value = FontIcons.Box_checked
			});
			selectedTrigger.Setters.Add(new Setter
			{
				Property = Label.TextColorProperty,
				Value = new Microsoft.Maui.Controls.Internals.DynamicResource("EmbroideryHighlightColor")
			});
			iconLabel.Triggers.Add(selectedTrigger);
			grid.Children.Add(iconLabel);

			var textLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				StyleClass = new List<string>(1) { "LabelBody2" }
			};
			textLabel.SetValue(Grid.ColumnProperty, 1);
			textLabel.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));
			textLabel.SetDynamicResource(Label.TextColorProperty, "EmbroideryHighlightColor");
			grid.Children.Add(textLabel);

			// The empty ContentView spans both columns and is added last, so it is drawn above
			// both labels.
			var overlay = new ContentView();
			overlay.SetValue(Grid.ColumnProperty, 0);
			overlay.SetValue(Grid.ColumnSpanProperty, 2);
			grid.Children.Add(overlay);

			return grid;
		}
	}
}
