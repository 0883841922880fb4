/*
 * Describes an on-canvas selection box: its bounds and corner points as SkiaSharp values, its size
 * in dmm and as percentages, and its proportional-scale and rotation state. The CalculateScale
 * methods turn a requested width, height or percentage into an X and Y scale pair, RotateToAngle
 * takes radians, every hit test takes a document-space point, and Paint draws the box onto a
 * canvas.
 */
using CraftingDocumentNS;
using SkiaSharp;
using System;

namespace Cyvarix.Crafting.Views.Controls;

public interface ISelectionRectangle
{
    public SKRect Bounds { get; }
    public SKPoint RotationAxisPoint { get; set; }

    public SKPoint CenterPoint { get; }
    public SKPoint BottomRightPoint { get; }
    public SKPoint BottomLeftPoint { get; }
    public SKPoint TopLeftPoint { get; }
    public SKPoint TopRightPoint { get; }

    public float WidthInDmm();
    public float HeightInDmm();

    public float WidthPercentage();
    public float HeightPercentage();

    float OriginalHeightInDmm { get; }
    float OriginalWidthInDmm { get; }

    bool ScaleProportionally();
    float Rotation();

    (float, float) CalculateScaleFromWidth(double newSelectionWidth);
    (float, float) CalculateScaleFromHeight(double newSelectionHeight);
    (float, float) CalculateScaleFromWidthPercentage(double widthPercent);
    (float, float) CalculateScaleFromHeightPercentage(double heightPercent);

    public void SetScaleProportionally(bool scaleProportionally);

    float RotateToAngle(double angleInRadians);

    PathHandleType? HitCornerTest(SKPoint ptDocument);
    bool HitRotationHandleTest(SKPoint ptDocument);
    bool HitRotationAxisTest(SKPoint ptDocument);
    bool HitFlipHorizontal(SKPoint ptDocument);
    bool HitFlipVertical(SKPoint ptDocument);
    bool HitTest(SKPoint ptDocument);

    void Paint(SKCanvas canvas);

    /// <summary>
    /// Write-only, so callers supply the millimetre-to-document-unit conversion and implementations
    /// cannot hand it back.
    /// </summary>
    Func<float,float> RealWorldMmAsDocumentUnit { set; }
}
