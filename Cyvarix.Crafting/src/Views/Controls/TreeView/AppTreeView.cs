/*
 * Configures the base tree view so that each node row is built as a TreeNodeView and each header
 * as a TreeCardView. Both are stretched to full width, aligned to the top and given zero margin
 * and padding. The factories are invoked whenever the base view needs a new row or header.
 */
namespace Cyvarix.Crafting.Views.Controls.TreeView;

public class AppTreeView : TreeView
{
    public AppTreeView()
    {
        NodeCreationFactory = () => new TreeNodeView
        {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
            Margin = new Microsoft.Maui.Thickness(0),
            Padding = new Microsoft.Maui.Thickness(0),
        };
        HeaderCreationFactory = () => new TreeCardView
        {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
            Margin = new Microsoft.Maui.Thickness(0),
            Padding = new Microsoft.Maui.Thickness(0),
        };
        HeaderCreationFactory = () => new TreeCardView
        {
            HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
            VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Start,
            Margin = new Microsoft.Maui.Thickness(0),
            Padding = new Microsoft.Maui.Thickness(0),
        };
    }
}
