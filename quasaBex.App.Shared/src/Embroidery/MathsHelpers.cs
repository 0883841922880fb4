/*
 * Geometry helpers and drag-driven transform calculators for interactive editing with SkiaSharp
 * matrices. The scale and rotation operations read shared inputs from MatrixOperationBase: the
 * caller supplies the current transform through CalculateMatrix, along with the pivot, the
 * previous and current drag points and the existing scale or rotation, then asks for a new scale
 * or angle. Before the transform changes, each operation records the pivot's screen position and
 * its pre-transform position. CalculateTranslationCorrection, called once the new transform is in
 * place, then returns the shift that puts the pivot back where it was. RectF and PointI are plain
 * value types with edge accessors and equality.
 */
namespace quasaBex.App.Shared.Embroidery;
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

public static class MathsHelpers
{
    /// <summary>
    /// Round up to 1 decimal place
    /// </summary>
    public static float RoundUp1dp(float x)
    {
        // Takes the ceiling of ten times the value and divides by ten, always moving toward
        // positive infinity, so 1.21 becomes 1.3 and -1.29 becomes -1.2.
        return (float)(Math.Ceiling(10 * x) / 10);
    }

    /// <summary>
    /// This method takes in angle in radians and ensures that the returned value is
    /// between -pi inclusive and +pi inclusive.<br></br>
    /// angleInRadians: is from -inf till +inf.
    /// </summary>
    public static double CorrectAngleInRadiansToMinusPiPlusPiRange(double angleInRadians, int degreesDecimalPoints = 1)
    {
        // Works in decimal degrees so that rounding and the range checks use exact decimal
        // comparisons.
        var angleInDegrees = Convert.ToDecimal(angleInRadians * 180 / Math.PI);

        // The local function reads angleInDegrees when it is called, so it converts whatever value
        // the steps below leave.
        double ResultFromDec() => (double) angleInDegrees * (Math.PI / 180);

        // Rounding happens before the range test, so with one decimal place 180.04° becomes 180.0°
        // and is returned as +pi rather than wrapped.
        angleInDegrees = Math.Round(angleInDegrees, degreesDecimalPoints);

        if (-180.0m <= angleInDegrees && angleInDegrees <= 180.0m)
            return ResultFromDec();

        if (angleInDegrees > 180.0m)
        {
            // Subtracts enough whole turns to land inside the range: 540° gives ceil(360/360)=1
            // turn and becomes 180°, while 200° gives 1 turn and becomes -160°.
            var modFactor = Math.Ceiling((angleInDegrees - 180.0m) / 360.0m);
            angleInDegrees = angleInDegrees - (modFactor * 360.0m);
        }

        if (angleInDegrees < -180.0m)
        {
            // Mirrors the step above: -540° gives ceil(360/360)=1 turn and becomes -180°, and
            // -340° becomes 20°.
            var radianChange = Math.Ceiling((-angleInDegrees - 180.0m) / 360.0m);
            angleInDegrees = (angleInDegrees + (radianChange * 360.0m));
        }

        return ResultFromDec();
    }

    /// <summary>
    /// Yields minimum X, minimum Y, maximum X and maximum Y, in that order. The source is
    /// enumerated once per yielded value, and an empty source makes Min throw
    /// InvalidOperationException when the first element is requested.
    /// </summary>
    public static IEnumerable<float> BoundOfPointsF<T>(IEnumerable<T> xys, Func<T, float> xGetter, Func<T, float> yGetter)
    {
        yield return xys.Select(v => xGetter(v)).Min();
        yield return xys.Select(v => yGetter(v)).Min();

        yield return xys.Select(v => xGetter(v)).Max();
        yield return xys.Select(v => yGetter(v)).Max();
    }
}

/// <summary>
/// Inputs shared by the drag operations; the derived classes read these properties but never assign
/// them.
/// </summary>
public class MatrixOperationBase
{
    /// <summary>
    /// Must be assigned before any operation method is called; it is invoked on each call, so every
    /// calculation uses the transform as it is at that moment.
    /// </summary>
    public Func<SKMatrix> CalculateMatrix { get; set; }

    public float ScaleX { get; set; }
    public float ScaleY { get; set; }
    public SKPoint Pivot { get; set; }
    public SKPoint MouseDrag { get; set; }
    public SKPoint MouseDragLast { get; set; }
    public float RotationInRadians { get; set; }
}

public class ScaleOperation : MatrixOperationBase
{
    /// <summary>
    /// The pivot in screen coordinates and the same pivot mapped back through the inverse
    /// transform, captured before the transform changes and consumed by
    /// CalculateTranslationCorrection.
    /// </summary>
    SKPoint _pivotFromPhaseOne;
    SKPoint _pivotInvFromPhaseOne;
    /// <summary>
    /// Captures the given point as the pivot; CalculateScale and SetupForFixedScaleBeforeTransform
    /// overwrite this capture with the Pivot property.
    /// </summary>
    public void SetRotationPoint(SKPoint pivot)
    {
        var sKMatrix = CalculateMatrix();
        var sKMatrixInverse = sKMatrix.Invert();
        _pivotFromPhaseOne = pivot;
        _pivotInvFromPhaseOne = sKMatrixInverse.MapPoint(pivot);
    }

    public (float, float)? CalculateScaleProportional(float oldScaleX,
        float oldScaleY, float scaleXProportion)
    => CalculateScale(true, oldScaleX, oldScaleY, scaleXProportion);

    /// <summary>
    /// The three numeric arguments go unused because proportional scaling is off.
    /// </summary>
    public (float, float)? CalculateScaleNonProportional()
    => CalculateScale(false, 1, 1, 1);

    (float, float)? CalculateScale(bool proportionallyScale,
        float oldScaleX, float oldScaleY, float scaleXProportion)
    {
        var sKMatrix = CalculateMatrix();
        var sKMatrixInverse = sKMatrix.Invert();
        _pivotFromPhaseOne = Pivot;
        _pivotInvFromPhaseOne = sKMatrixInverse.MapPoint(Pivot);
        var forScaleMatrix = SKMatrix.CreateRotation(-RotationInRadians); //This is needed to handle the one axis of scale operation
        var pvtRotated = forScaleMatrix.MapPoint(Pivot);
        var mouseDragLastRotated = forScaleMatrix.MapPoint(MouseDragLast);
        var mouseDragRotated = forScaleMatrix.MapPoint(MouseDrag);

        // Each scale is the existing scale times the ratio of the current to the previous drag
        // distance from the pivot, measured along the rotated axes; with pivot X 0, previous X 10,
        // current X 15 and ScaleX 2, scaleX is 2 × 15 / 10 = 3.
        var scaleX = ScaleX * (mouseDragRotated.X - pvtRotated.X) / (mouseDragLastRotated.X - pvtRotated.X);
        var scaleY = ScaleY * (mouseDragRotated.Y - pvtRotated.Y) / (mouseDragLastRotated.Y - pvtRotated.Y);

        if (proportionallyScale)
        {
            var scaleXProportion1 = scaleX / oldScaleX;
            var scaleYProportion1 = scaleY / oldScaleY;
            // Returns null when the ratio driving the result is zero or negative, meaning the drag
            // has reached or crossed the pivot. With weight 1 only the X ratio counts, with weight
            // 0 only the Y ratio counts, and for weights in between either negative ratio rejects
            // the drag.
            if ((scaleXProportion == 1 && scaleXProportion1 <= 0) ||
                (scaleXProportion == 0 && scaleYProportion1 <= 0) ||
                (0 < scaleXProportion && scaleXProportion < 1 && (scaleXProportion1 < 0 || scaleYProportion1 < 0)))
            {
                return null;
            }

            // Blends the two ratios by the X weight and applies the result to both old scales so
            // the aspect ratio is kept; weight 0.5 with ratios 1.2 and 1.4 gives 1.3.
            var newScale = ((scaleXProportion1 * scaleXProportion) + (scaleYProportion1 * (1 -
                scaleXProportion)));
            scaleX = newScale * oldScaleX;
            scaleY = newScale * oldScaleY;
        }

        return (scaleX, scaleY);
    }

    /// <summary>
    /// Captures the pivot from the Pivot property without computing a scale, so a later
    /// CalculateTranslationCorrection can compensate for whatever transform change follows.
    /// </summary>
    public void SetupForFixedScaleBeforeTransform()
    {
        var sKMatrix = CalculateMatrix();
        var sKMatrixInverse = sKMatrix.Invert();

        _pivotFromPhaseOne = Pivot;
        _pivotInvFromPhaseOne = sKMatrixInverse.MapPoint(Pivot);
    }

    /// <summary>
    /// Call after the new transform is in place: it maps the captured pre-transform pivot through
    /// the current matrix and returns its offset from the captured screen pivot, which is the
    /// translation to add so the pivot stays fixed.
    /// </summary>
    public (float translateX, float translateY) CalculateTranslationCorrection()
    {
        var sKMatrixNew = CalculateMatrix();
        var pivot = sKMatrixNew.MapPoint(_pivotInvFromPhaseOne);

        var translateX = _pivotFromPhaseOne.X - pivot.X;
        var translateY = _pivotFromPhaseOne.Y - pivot.Y;
        return (translateX, translateY);
    }
}

public class RotationOperation : MatrixOperationBase
{
    SKPoint _pivotFromPhaseOne;
    SKPoint _pivotInvFromPhaseOne;
    public void SetRotationPoint(SKPoint pivot)
    {
        var sKMatrix = CalculateMatrix();
        var sKMatrixInverse = sKMatrix.Invert();
        _pivotFromPhaseOne = pivot;
        _pivotInvFromPhaseOne = sKMatrixInverse.MapPoint(pivot);
    }

    /// <summary>
    /// This method will calculate the rotation radians martix currentpoint -> mouseDrag (Current - last)!
    /// </summary>
    public float CalculateRotation()
    {
        var sKMatrix = CalculateMatrix();
        var sKMatrixInverse = sKMatrix.Invert();
        _pivotFromPhaseOne = Pivot;
        _pivotInvFromPhaseOne = sKMatrixInverse.MapPoint(Pivot);

        // Returns the change in angle around the pivot from the previous to the current drag
        // point, in radians and not wrapped. For example, previous at 170° and current at -170°
        // gives -340°, which CorrectAngleInRadiansToMinusPiPlusPiRange would map to 20°.
        var rotationInitial = (float) Math.Atan2(MouseDragLast.Y - Pivot.Y, MouseDragLast.X-Pivot.X);
        var rotationFromInitial = ((float) Math.Atan2(MouseDrag.Y - Pivot.Y, MouseDrag.X-Pivot.X) - rotationInitial);
        return rotationFromInitial;
    }

    /// <summary>
    /// This method gives the correction needed to keep the pivot point the same!
    /// </summary>
    public (float translateX, float translateY) CalculateTranslationCorrection()
    {
        var sKMatrix = CalculateMatrix();
        var pivot = sKMatrix.MapPoint(_pivotInvFromPhaseOne);
        return ((_pivotFromPhaseOne.X - pivot.X), (_pivotFromPhaseOne.Y - pivot.Y));
    }
}

public struct PointI
{
    public int x;
    public int y;

    public bool Equals(PointI rhs) => x == rhs.x && y == rhs.y;
}

public struct RectF
{
    public float X;
    public float Y;
    public float Width;
    public float Height;

    public float left
    {
        get => X;
        // Moving the left edge keeps the right edge fixed: with X 10 and Width 20, setting left to
        // 15 gives X 15 and Width 15; top works the same way vertically.
        set { var right = X + Width; X = value; Width = right - value; }
    }
    public float top
    {
        get => Y;
        set { var bottom = Y + Height; Y = value; Height = bottom - value; }
    }
    public float right
    {
        get => X + Width;
        // Moving the right or bottom edge changes only the size, while X and Y stay put.
        set { Width = value - X; }
    }
    public float bottom
    {
        get => Y + Height;
        set { Height = value - Y; }
    }
}
