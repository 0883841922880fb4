/*
 * Code-behind for the template of the last filmstrip item in a group. Apart from its class name,
 * it matches the in-group template and forwards painting and pan updates to the same helpers.
 */
using SkiaSharp.Views.Maui;
using SkiaSharp;

namespace Cyvarix.Crafting.Views.Controls;

public partial class CraftingFilmstripElementInGroupLast : DataTemplate
{
    public CraftingFilmstripElementInGroupLast()
    {
        InitializeComponent();
    }

    private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
    {
        // This is the same paint routine the in-group template calls.
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip.CraftingFilmStripDragHelper.HandleFramePanGesture(sender, e);
    }
}
