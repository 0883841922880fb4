using CraftingDocumentNS;
using SkiaSharp;

namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// The selection box around the selected elements of a crafting document. It starts on the bounds of
/// the elements and keeps its own scale, rotation (about its centre) and offset; the canvas page moves
/// the elements by the change of Matrix.
/// </summary>
public class SvgSelectionRectangle : SelectionRectangleBase, ISelectionRectangleBaseDelegate, ISvgSelectionBoxAdjust
{
    readonly List<ICraftingDocumentElement> _elements;
    readonly SKRect _originalRect;
    float _offsetX, _offsetY;

    SvgSelectionRectangle(IEnumerable<ICraftingDocumentElement> elements, bool multi)
    {
        // A null sequence becomes an empty list, so MultiSubDesignsToDraw yields nothing.
        _elements = elements?.ToList() ?? new();
        // With no elements or no bounds, the rect is SKRect.Empty and Matrix pivots on (0,0).
        _originalRect = _elements.CalculateTotalTransformedBounds() ?? SKRect.Empty;
        Properties = SelectionRectangleBaseProperties.Flippable | (multi ? SelectionRectangleBaseProperties.DrawMultiDesignBounds : 0);
        // Resize is disabled if any one element disables it.
        IsDisableResize = _elements.Any(e => e.IsDisableResize);
        Delegate = this;
    }

    public static SvgSelectionRectangle CreateForSingleSelection(ICraftingDocumentElement craftingDocumentElement, bool debug, bool isMetric, bool calculateOrigRectOnly)
    {
        // Assigning IsMetric inside a static factory means it is static, so it changes every
        // existing rectangle too.
        IsMetric = isMetric;
        return new SvgSelectionRectangle(new[] { craftingDocumentElement }, false);
    }

    public static SvgSelectionRectangle CreateForMultiOrGroupSelection(IEnumerable<ICraftingDocumentElement> selectedObjects,
        IEnumerable<ICraftingDocumentElement> elementsToDrawBounded, bool debug, bool isMetric, bool calculateOrigRectOnly)
    {
        IsMetric = isMetric;
        // When elementsToDrawBounded is non-null it replaces selectedObjects entirely.
        return new SvgSelectionRectangle(elementsToDrawBounded ?? selectedObjects, true);
    }

    public SKMatrix Matrix
    {
        get
        {
            float cx = _originalRect.MidX, cy = _originalRect.MidY;
            // Applied right to left: the centre moves to the origin, then is scaled, rotated and
            // moved back plus the offset, so scale and rotation pivot on the box centre. For a
            // rect of (0,0,100,50) at scale 2, the corner (0,0) goes to (-50,-25), then
            // (-100,-50), then back to (-50,-25).
            return SKMatrix.CreateTranslation(cx + _offsetX, cy + _offsetY)
                .PreConcat(SKMatrix.CreateRotation(RotationInRadians))
                .PreConcat(SKMatrix.CreateScale(ScaleX, ScaleY))
                .PreConcat(SKMatrix.CreateTranslation(-cx, -cy));
        }
    }

    public SKRect OriginalRect => _originalRect;
    public float ScaleX { get; private set; } = 1;
    public float ScaleY { get; private set; } = 1;
    public bool IsHorizontalFlipped => ScaleX < 0;
    public bool IsVerticalFlipped => ScaleY < 0;
    public bool ProportionalLocked { get; set; }
    public float RotationInRadians { get; private set; }
    public SelectionRectangleBaseProperties Properties { get; }
    public IEnumerable<int> MultiSubDesignsToDraw => Enumerable.Range(0, _elements.Count);
    public bool IsInHoop => !IsOutside;
    public bool IsOutside { get; set; }
    public bool IsDisableResize { get; set; }
    public bool IsRedCorners { get; set; }

    /// <summary>
    /// The four corners in document units with the handle each one scales.
    /// </summary>
    public IEnumerable<(SKPoint Point, PathHandleType Type)> CornerPathsAndTypes =>
        new[] { PathHandleType.scaleLeftTop, PathHandleType.scaleRightTop, PathHandleType.scaleLeftBottom, PathHandleType.scaleRightBottom }
            .Select(type => (Matrix.MapPoint(CornerOf(type)), type));

    /// <summary>
    /// The default arm serves scaleRightBottom and any other handle type.
    /// </summary>
    SKPoint CornerOf(PathHandleType type) => type switch
    {
        PathHandleType.scaleLeftTop => new SKPoint(_originalRect.Left, _originalRect.Top),
        PathHandleType.scaleRightTop => new SKPoint(_originalRect.Right, _originalRect.Top),
        PathHandleType.scaleLeftBottom => new SKPoint(_originalRect.Left, _originalRect.Bottom),
        _ => new SKPoint(_originalRect.Right, _originalRect.Bottom),
    };

    /// <summary>
    /// The point is mapped back into the space of the starting rect, so a rotated or scaled box is
    /// tested on its real outline. A zero scale makes the matrix singular; TryInvert then fails and
    /// no point hits.
    /// </summary>
    bool ISelectionRectangleBaseDelegate.HitTest(SKPoint pt) =>
        Matrix.TryInvert(out var inverse) && _originalRect.Contains(inverse.MapPoint(pt));

    public void DrawOtherMultiDesignBoundsRectangles(SKCanvas canvas, SKPaint rectanglePainter, SKPaint outsideRectanglePainter)
    {
        // Elements without bounds are skipped. Bounds are drawn as the element reports them, not
        // mapped through Matrix.
        foreach (var element in _elements)
            if (element.getElementBounds() is SKRect bounds)
                canvas.DrawRect(bounds, element.IsOutsideCanvas ? outsideRectanglePainter : rectanglePainter);
    }

    /// <summary>
    /// Rotation accumulates without being wrapped to one turn.
    /// </summary>
    public void AdjustRotation(float rotationRadiansToAdd) => RotationInRadians += rotationRadiansToAdd;

    /// <summary>
    /// This replaces the scale rather than multiplying it. A negative value flips that axis.
    /// </summary>
    public void SetScale(float scaleX, float scaleY) => (ScaleX, ScaleY) = (scaleX, scaleY);

    /// <summary>
    /// The offset of the box from where it started, in document units.
    /// </summary>
    public (float x, float y) Translation
    {
        get => (_offsetX, _offsetY);
        set => (_offsetX, _offsetY) = value;
    }

    /// <summary>
    /// This adds to the offset, whereas the Translation setter replaces it.
    /// </summary>
    public void AdjustTranslate(float translateDeltaX, float translateDeltaY)
    {
        _offsetX += translateDeltaX;
        _offsetY += translateDeltaY;
    }
}
