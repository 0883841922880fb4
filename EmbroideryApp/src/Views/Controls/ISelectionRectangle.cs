/*
 * Contract for a selection rectangle on the canvas. It reports its bounds and corner points, and
 * converts a new width or height into an x/y scale pair, either as an absolute length in Dmm or as
 * a percentage. It also rotates, hit-tests its handles against points in document coordinates and
 * paints itself on a SkiaSharp canvas.
 */
using System;
using SkiaSharp;

namespace EmbroideryApp.Views.Controls
{
    public interface ISelectionRectangle
    {
        SKRect Bounds { get; }
        /// <summary>
        /// This point is settable, unlike the other points, so the pivot used for rotation can be
        /// moved.
        /// </summary>
        SKPoint RotationAxisPoint { get; set; }

        SKPoint CenterPoint { get; }

        SKPoint BottomRightPoint { get; }

        SKPoint BottomLeftPoint { get; }

        SKPoint TopLeftPoint { get; }

        SKPoint TopRightPoint { get; }

        float WidthInDmm();

        float HeightInDmm();

        float WidthPercentage();

        float HeightPercentage();

        float OriginalHeightInDmm { get; }

        float OriginalWidthInDmm { get; }

        bool ScaleProportionally();

        float Rotation();

        (float x, float y) CalculateScaleFromWidth(double newSelectionWidth);

        (float x, float y) CalculateScaleFromHeight(double newSelectionHeight);

        (float x, float y) CalculateScaleFromWidthPercentage(double widthPercent);

        (float x, float y) CalculateScaleFromHeightPercentage(double heightPercent);

        void SetScaleProportionally(bool scaleProportionally);

        float RotateToAngle(double angleInRadians);

        /// <summary>
        /// Returns null when the point is on no corner scale handle; otherwise it returns the
        /// corner that was hit.
        /// </summary>
        PathHandleType? HitCornerTest(SKPoint ptDocument);

        bool HitRotationHandleTest(SKPoint ptDocument);

        bool HitRotationAxisTest(SKPoint ptDocument);

        bool HitFlipHorizontal(SKPoint ptDocument);

        bool HitFlipVertical(SKPoint ptDocument);

        bool HitTest(SKPoint ptDocument);

        void Paint(SKCanvas canvas);

        /// <summary>
        /// Write-only: the owner supplies the conversion from real millimetres to document units.
        /// </summary>
        Func<float, float> RealWorldMmAsDocumentUnit { set; }
    }
}
