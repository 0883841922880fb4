/*
 * Code-behind for another XAML data template with the same forwarding as
 * CraftingFilmstripSubGroupElement: paint and pan events go unchanged to the shared static
 * helpers.
 */
using CommunityToolkit.Maui.Core.Primitives;
using Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;
using CraftingDocumentNS;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;


namespace Cyvarix.Crafting.Views.Controls;

public partial class CraftingFilmstripSubGroupLastElement : DataTemplate
{
    public CraftingFilmstripSubGroupLastElement()
    {
        InitializeComponent();
    }

    void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }

    /// <summary>
    /// Both templates use one drag helper, so drag changes affect both.
    /// </summary>
    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        CraftingFilmStripDragHelper.HandleFramePanGesture(sender, e);
    }
}
