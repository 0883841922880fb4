/*
 * Tree view whose constructor sets factories so each node becomes a TreeNodeView and each header a
 * TreeCardView, both filling the width, aligned to the top, with zero margin and padding.
 */
namespace EmbroideryApp.Views.Controls.TreeView
{
    public class AppTreeView : TreeView
    {
        public AppTreeView() : base()
        {
            NodeCreationFactory = () => new TreeNodeView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            HeaderCreationFactory = () => new TreeCardView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
        }
    }
}
