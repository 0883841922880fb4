/*
 * Builds part of the quilt details view: a card for one sashing fabric item, showing that item's
 * name and color, whose tap runs an edit command taken from a named element.
 */
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView : Grid
{
    private object LoadSashingFabricTemplate()
    {
        var layout = new VerticalStackLayout();
        var card = new QuiltItemCardView()
        {
            Aspect = Aspect.AspectFit
        };
        // The command is read from the binding context of the element named CanvasRightTabView,
        // not from the fabric item.
        card.SetBinding(QuiltItemCardView.CommandProperty,
            new Binding("BindingContext.EditSashingFabricCommand", source: FindByName("CanvasRightTabView")));
        // Passes the bound item itself as the parameter, so the command receives the fabric to
        // edit.
        card.SetBinding(QuiltItemCardView.CommandParameterProperty, new Binding("."));
        card.SetBinding(QuiltItemCardView.FabricColorProperty, new Binding("Color"));
        card.Image = ImageSource.FromFile("fabric_tile_small.png");
        card.SetBinding(QuiltItemCardView.TextProperty, new Binding("Name"));
        card.UniCode = FontIcons.Quilt_block_edit_32;
        card.RightIconToolTipText = AppResources.edit_button;
        layout.Children.Add(card);
        return layout;
    }
}
