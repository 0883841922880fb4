/*
 * Supplies a selection rectangle with the state it is drawn from: transform matrix, original
 * bounds, flips, scale, rotation in radians and display flags. It also provides hit testing and
 * drawing of the bounds of the other designs in a multi-design.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace EmbroideryApp.Views.Controls
{
    public interface ISelectionRectangleBaseDelegate
    {
        SKMatrix Matrix { get; }
        SKRect OriginalRect { get; }
        bool IsVerticalFlipped { get; }
        bool IsHorizontalFlipped { get; }
        float ScaleX { get; }
        float ScaleY { get; }
        bool ProportionalLocked { get; set; }
        float RotationInRadians { get; }
        bool HitTest(SKPoint pt);
        /// <summary>
        /// This is a flags value, so several properties can be set at once.
        /// </summary>
        SelectionRectangleBaseProperties Properties { get; }
        IEnumerable<int> MultiSubDesignsToDraw { get; }
        void DrawOtherMultiDesignBoundsRectangles(SKCanvas canvas, SKPaint rectanglePainter, SKPaint outsideRectanglePainter);
        bool IsInHoop { get; }
        bool IsOutside { get; set; }
        bool IsDisableResize { get; set; }
        bool IsRedCorners { get; set; }
    }
}
