using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Views;

public partial class FabricStashLayout
{
    private void FabricItem_PointerEntered(object sender, PointerEventArgs e)
    {
        // A selected item never gets the hover state, but leaving always clears it, so no hover
        // can stick.
        if ((sender as BindableObject)?.BindingContext is FabricStashItem { IsSelected: false } item)
            item.IsHovered = true;
    }

    private void FabricItem_PointerExited(object sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FabricStashItem item)
            item.IsHovered = false;
    }
}
