using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using SkiaSharp;

#pragma warning disable CS0162

namespace EmbroideryApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
    /// <summary>
    /// Calculates the crafting mat matrix for the given canvas size and view model.
    /// </summary>
    static SKMatrix CalculateMatrix(SKMatrix drawMatrix, in (float cw, float ch, CraftingProjectViewModel vm) a) => CalculateMatrix(a.cw, a.ch, a.vm.CraftingMatWidthInMm, a.vm.CraftingMatHeightInMm, drawMatrix);

    /// <summary>
    /// Calculates the crafting mat matrix for the given canvas size.
    /// </summary>
    SKMatrix CalculateMatrix(SKMatrix drawMatrix, in (float canvasWidthInPixels, float canvasHeightInPixels) a) => CalculateMatrix(a.canvasWidthInPixels, a.canvasHeightInPixels, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, drawMatrix);

    /// <summary>
    /// Gets the rectangle bounds for the specified view.
    /// </summary>
    internal static (float left, float top, float right, float bottom) GetViewBounds(View view)
    {
        // X and Y are relative to the parent layout, so these bounds are in the parent's
        // coordinate space, not the page's or the screen's.
        var left = (float)view.X;
        var top = (float)view.Y;
        // Width and Height are -1 until the view has been laid out, which makes right and bottom
        // one less than left and top.
        var right = (float)(view.X + view.Width);
        var bottom = (float)(view.Y + view.Height);

        // Returned as left, top, right, bottom to match SKRect.Create-free construction via new
        // SKRect(l, t, r, b).
        return (left, top, right, bottom);
    }
}

#pragma warning restore CS0162
