/*
 * Forwards the canvas paint and pan events raised by this data template's views to shared static
 * handlers, passing sender and arguments unchanged.
 */
using Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;

using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.Views.Controls;

public partial class CraftingFilmstripElement : DataTemplate
{
    public CraftingFilmstripElement()
    {
        InitializeComponent();
    }

    private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }
    /// <summary>
    /// The sender may be null; it is passed on as is to the drag helper.
    /// </summary>
    private void PanGestureRecognizer_PanUpdated(object? sender, PanUpdatedEventArgs e)
    {
        Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip.CraftingFilmStripDragHelper.HandleFramePanGesture(sender,e);
    }
}
