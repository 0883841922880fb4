using System.Collections.Generic;
using CraftingDocumentNS;
using Cyvarix.Crafting.Embroidery;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using SkiaSharp;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Applies one step of a one-finger drag on a selection (as the canvas page does): the touch type
/// chosen when the touch began decides whether the pivot moves, or the selected elements are
/// translated, scaled at a corner or rotated about the pivot.
/// </summary>
public class CanvasTransformService : ICanvasTransformService
{
    public enum ApplySelectionTransformResult { success, rejectedPoint, notHandled }

    public ApplySelectionTransformResult ApplySelectionTransform(ISelectionRectangle selectionRectangle, IEnumerable<ICraftingDocumentElement> selectedObjects,
        CraftingTouchState sharedCraftingTouchState, float x, float y, SKPoint ptNext, SKPoint absDocCoord)
    {
        // The touch type was fixed when the touch began, so one drag does only one kind of change.
        switch (sharedCraftingTouchState.TouchType)
        {
            case TouchType.rotationAxis:
                // Only the pivot moves; no element is changed.
                selectionRectangle.RotationAxisPoint = absDocCoord;
                return ApplySelectionTransformResult.success;
            case TouchType.translate:
                // Null entries in the selection are skipped.
                foreach (var elt in selectedObjects)
                    elt?.TranslateElement(x, y);
                return ApplySelectionTransformResult.success;
            case TouchType.scale:
                return Scale(selectionRectangle, selectedObjects, sharedCraftingTouchState, ptNext);
            case TouchType.rotation:
                return Rotate(selectionRectangle, selectedObjects, sharedCraftingTouchState, ptNext);
            default:
                return ApplySelectionTransformResult.notHandled;
        }
    }

    static ApplySelectionTransformResult Scale(ISelectionRectangle selectionRectangle, IEnumerable<ICraftingDocumentElement> selectedObjects, CraftingTouchState touchState, SKPoint ptNext)
    {
        // Scaling needs a box that implements both interfaces and a corner handle. A box with
        // resizing disabled rejects the point.
        if (selectionRectangle is not (ISvgSelectionBoxAdjust box and ISelectionRectangleBaseDelegate del) || touchState.RectCorner is not PathHandleType corner
            || del.IsDisableResize)
            return ApplySelectionTransformResult.rejectedPoint;
        // This is captured before the box changes, so the elements get only this step's change.
        var before = del.Matrix;
        // CalculateMatrix reads the box live, so the translation correction below sees the scale
        // already set. Any handle other than the three named corners uses the top right point as
        // pivot.
        var operation = new ScaleOperation
        {
            CalculateMatrix = () => del.Matrix,
            MouseDragLast = touchState.TouchPoint,
            MouseDrag = ptNext,
            Pivot = corner switch
            {
                PathHandleType.scaleRightBottom => selectionRectangle.BottomRightPoint,
                PathHandleType.scaleLeftBottom => selectionRectangle.BottomLeftPoint,
                PathHandleType.scaleLeftTop => selectionRectangle.TopLeftPoint,
                _ => selectionRectangle.TopRightPoint,
            },
            RotationInRadians = del.RotationInRadians,
            ScaleX = del.ScaleX,
            ScaleY = del.ScaleY,
        };
        // Scale factors of 1e-7 or less are rejected: zero, negative from dragging past the pivot,
        // or tiny. This keeps the box from flipping or collapsing and its matrix invertible.
        if (operation.CalculateScaleNonProportional() is not (float sx, float sy) || sx <= 0.0000001f || sy <= 0.0000001f)
            return ApplySelectionTransformResult.rejectedPoint;
        box.SetScale(sx, sy);
        (float tx, float ty) = operation.CalculateTranslationCorrection();
        box.AdjustTranslate(tx, ty);
        TransformElements(before, del.Matrix, selectedObjects);
        return ApplySelectionTransformResult.success;
    }

    static ApplySelectionTransformResult Rotate(ISelectionRectangle selectionRectangle, IEnumerable<ICraftingDocumentElement> selectedObjects, CraftingTouchState touchState, SKPoint ptNext)
    {
        // Unlike Scale, a box that lacks the interfaces reports notHandled.
        if (selectionRectangle is not (ISvgSelectionBoxAdjust box and ISelectionRectangleBaseDelegate del))
            return ApplySelectionTransformResult.notHandled;
        var before = del.Matrix;
        var operation = new RotationOperation
        {
            CalculateMatrix = () => del.Matrix,
            MouseDragLast = touchState.TouchPoint,
            MouseDrag = ptNext,
            Pivot = selectionRectangle.RotationAxisPoint,
            RotationInRadians = del.RotationInRadians,
            ScaleX = del.ScaleX,
            ScaleY = del.ScaleY,
        };
        // The rotation is applied before the correction is computed, because the correction reads
        // the updated matrix.
        box.AdjustRotation(operation.CalculateRotation());
        var (tx, ty) = operation.CalculateTranslationCorrection();
        box.AdjustTranslate(tx, ty);
        TransformElements(before, del.Matrix, selectedObjects);
        return ApplySelectionTransformResult.success;
    }

    // The elements get only the change of the box from before this step to after it.
    static void TransformElements(SKMatrix before, SKMatrix after, IEnumerable<ICraftingDocumentElement> selectedObjects)
    {
        // A box matrix that cannot be inverted leaves the elements unchanged for this step.
        if (!before.TryInvert(out var inverse))
            return;
        // The inverse of before is applied first, then after. For example, before translate(10,0)
        // and after translate(15,0) give delta translate(5,0).
        var delta = after.PreConcat(inverse);
        foreach (var elt in selectedObjects)
            elt?.TransformElement(delta);
    }
}
