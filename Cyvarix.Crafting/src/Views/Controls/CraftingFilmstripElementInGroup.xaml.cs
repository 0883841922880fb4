/*
 * Code-behind for a filmstrip item template shown inside a group. It keeps no logic of its own and
 * hands canvas painting and pan gestures to shared static helpers.
 */
using SkiaSharp.Views.Maui;
using SkiaSharp;

namespace Cyvarix.Crafting.Views.Controls;

public partial class CraftingFilmstripElementInGroup : DataTemplate
{
    public CraftingFilmstripElementInGroup()
    {
        InitializeComponent();
    }

    private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        // This calls the same drag helper as the last-in-group template, so both templates handle
        // pan updates the same way.
        Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip.CraftingFilmStripDragHelper.HandleFramePanGesture(sender, e);
    }
}
