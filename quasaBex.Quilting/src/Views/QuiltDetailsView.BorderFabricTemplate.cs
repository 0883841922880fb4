/*
 * Builds the visual for one border fabric item: a card shows the item's Color and Name, with a
 * fixed tile image and an edit icon, and is wrapped in a vertical stack layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Models;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView
{
    #region Data Templates

    private object LoadBorderFabricTemplate()
    {
        var card = new Controls.QuiltItemCardView();
        card.SetValue(Controls.QuiltItemCardView.AspectProperty, Aspect.AspectFit);
        // The source is CanvasRightTabView, so the command is looked up on that view's
        // BindingContext rather than on the item.
        card.SetBinding(Controls.QuiltItemCardView.CommandProperty, new Binding("BindingContext.EditBorderFabricCommand", source: CanvasRightTabView));
        // The path "." passes the whole bound item as the parameter, so the edit command learns
        // which fabric was tapped.
        card.SetBinding(Controls.QuiltItemCardView.CommandParameterProperty, new Binding("."));
        card.SetBinding(Controls.QuiltItemCardView.FabricColorProperty, new Binding("Color"));
        card.SetValue(Controls.QuiltItemCardView.ImageProperty, ImageSource.FromFile("fabric_tile_small.png"));
        card.SetBinding(Controls.QuiltItemCardView.TextProperty, new Binding("Name"));
        card.SetValue(Controls.QuiltItemCardView.UniCodeProperty, FontIcons.Quilt_block_edit_32);
        card.SetValue(Controls.QuiltItemCardView.RightIconToolTipTextProperty, Localization.AppResources.edit_button);

        return new VerticalStackLayout
        {
            Children =
            {
                card
            }
        };
    }

    #endregion
}
