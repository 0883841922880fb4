/*
 * Builds the item template for a list of crafting materials and assigns it to MaterialItemTemplate
 * when the page is constructed. Each item becomes a ViewCell holding a themed Border that wraps a
 * Label bound to the item's Text. Data triggers recolour the cell from the item's IsSelected and
 * IsActive values.
 */
using Cyvarix.Crafting.ViewModels;

using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.PrepareProject;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrepareProjectMaterialOption : ContentPage
{
    public PrepareProjectMaterialOption()
    {
        loadDataTemplate();
    }

    private void loadDataTemplate()
    {
        // The factory lambda runs once for each item the list realises, so every cell gets its own
        // Border, Label and triggers rather than sharing one view tree.
        MaterialItemTemplate = new DataTemplate(() =>
        {
            var viewCell = new ViewCell();

            // Create Border Panel
            var defaultView = new Border
            {
                HeightRequest = 44,
                Margin = new Thickness(4),
                Padding = new Thickness(0),

            };
            // SetDynamicResource keeps the background linked to the resource key, so a later
            // change to that resource, such as a theme switch, updates existing cells.
            defaultView.SetDynamicResource(BackgroundColorProperty, "EmbroideryMenuButtonColor");

            // While the bound item's IsSelected matches "True", the Border takes the selected
            // colour. When it stops matching, the dynamic background set above returns.
            defaultView.Triggers.Add(new DataTrigger(typeof(Border))
            {
                Binding = new Binding("IsSelected"),
                Value = "True",
                Setters = {
                    new Setter
                    {
                        Property = Border.BackgroundColorProperty,
                        Value = new DynamicResource("EmbroideryMenuButtonIconColor")
                    }
                }
            });

            // Create Label
            var plainLabel = new Label
            {
                AutomationId = "automation_Label_lbl_prepareprojectmaterialoption",
                StyleClass = new List<string>(1) { "LabelBody2" },

                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start,                
                Margin = new Thickness(8,0,8,0),
            };

            // nameof ties the binding path to CraftingMaterialItem.Text at compile time, so
            // renaming that property updates this path too.
            plainLabel.SetBinding(Label.TextProperty, new Binding(nameof(CraftingMaterialItem.Text)));

            plainLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True",
                Setters = {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = new DynamicResource("EmbroideryMenuButtonActiveIconColor")
                    }
                }
            });

            // Greys the text of items whose IsActive matches "False".
            plainLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsActive"),
                Value = "False",
                Setters = {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = new DynamicResource("PanelButtonInactiveText")
                    }
                }
            });


            // Set up the "default" appearance by nesting the label in the Border panel.
            defaultView.Content = plainLabel;


            // The Border is the cell's whole visual tree.
            viewCell.View = defaultView;
            return viewCell;
        });
    }
}
