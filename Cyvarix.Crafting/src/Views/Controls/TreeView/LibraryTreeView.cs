/*
 * Tree view for the library whose factories build TreeNodeView nodes and LibraryTreeCardView
 * headers, each set to fill the width, align to the top and have zero margin and padding.
 */
namespace Cyvarix.Crafting.Views.Controls.TreeView;

public class LibraryTreeView : TreeView
{
    public LibraryTreeView()
    {
        NodeCreationFactory = () => new TreeNodeView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };

        // No binding context is set here, since each card gets its own from the service container.
        HeaderCreationFactory = () => new LibraryTreeCardView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };
    }
}
