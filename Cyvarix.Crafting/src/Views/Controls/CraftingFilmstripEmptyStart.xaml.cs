/*
 * Backs a compiled XAML data template that does no drawing itself and hands each canvas paint
 * event to a shared static routine.
 */
using Cyvarix.Crafting.Views.Controls.Crafting.Filmstrip;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingFilmstripEmptyStart : DataTemplate
{


    public CraftingFilmstripEmptyStart()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The sender and arguments pass through unchanged, so the shared routine paints whichever
    /// canvas raised the event.
    /// </summary>
    private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs e)
    {
        CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
    }
}
