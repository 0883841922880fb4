/*
 * Builds the view for one fabric item: a card that takes its name and color from the bound item
 * and has a fixed tile image and edit icon, wrapped in a vertical stack.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView : Grid
{
    private object LoadFabricItemTemplate()
    {
        var card = new QuiltItemCardView();
        card.SetValue(QuiltItemCardView.AspectProperty, Aspect.AspectFit);
        // The source is set because the card's own context is the fabric item, while the edit
        // command lives on the tab view's context.
        card.SetBinding(QuiltItemCardView.CommandProperty, new Binding("BindingContext.EditFabricCommand", source: CanvasRightTabView));
        // "." passes the whole fabric item as the parameter.
        card.SetBinding(QuiltItemCardView.CommandParameterProperty, new Binding("."));
        card.SetBinding(QuiltItemCardView.FabricColorProperty, new Binding("Color"));
        card.SetValue(QuiltItemCardView.ImageProperty, ImageSource.FromFile("fabric_tile_small.png"));
        card.SetBinding(QuiltItemCardView.TextProperty, new Binding("Name"));
        card.SetValue(QuiltItemCardView.UniCodeProperty, FontIcons.Quilt_block_edit_32);
        card.SetValue(QuiltItemCardView.RightIconToolTipTextProperty, AppResources.edit_button);

        var layout = new VerticalStackLayout();
        layout.Children.Add(card);
        return layout;
    }
}
