/*
 * Backs a compiled XAML data template for a filmstrip group. It holds no state of its own: canvas
 * paint events go to the same shared routine the empty-start template uses.
 */
using Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingFilmstripGroup : DataTemplate
{
    public CraftingFilmstripGroup()
    {
        InitializeComponent();
    }

    private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }

    /// <summary>
    /// Each pan update goes straight to the static drag helper, together with the element that
    /// raised it.
    /// </summary>
    private void PanGestureRecognizer_PanUpdated(object sender, Microsoft.Maui.Controls.PanUpdatedEventArgs e)
    {
        CraftingFilmStripDragHelper.HandleFramePanGesture(sender, e);
    }
}
