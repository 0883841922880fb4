/*
 * Applies the transform implied by a touch update to the selected document elements. It uses the
 * selection rectangle, the shared touch state, x and y, the next point and the absolute document
 * coordinate.
 */
using System.Collections.Generic;
using SkiaSharp;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views.Controls;
using CraftingDocumentNS;

namespace Cyvarix.Crafting.Services;

public interface ICanvasTransformService
{
    CanvasTransformService.ApplySelectionTransformResult ApplySelectionTransform(
        ISelectionRectangle selectionRectangle,
        IEnumerable<ICraftingDocumentElement> selectedObjects,
        CraftingTouchState sharedCraftingTouchState,
        float x, float y,
        SKPoint ptNext,
        SKPoint absDocCoord);
}
