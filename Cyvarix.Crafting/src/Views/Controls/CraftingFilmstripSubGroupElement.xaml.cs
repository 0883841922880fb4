/*
 * Code-behind for a XAML data template whose canvas-paint and pan-gesture handlers pass their
 * arguments unchanged to shared static helpers, keeping drawing and dragging logic outside this
 * class.
 */
using CommunityToolkit.Maui.Core.Primitives;
using Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;
using CraftingDocumentNS;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;


namespace Cyvarix.Crafting.Views.Controls;

public partial class CraftingFilmstripSubGroupElement : DataTemplate
{
    public CraftingFilmstripSubGroupElement()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The original sender is kept so the shared painter can act on whichever canvas raised the
    /// event.
    /// </summary>
    void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        CraftingFilmStripDragHelper.HandleFramePanGesture(sender, e);
    }
}
