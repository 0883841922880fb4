/*
 * Names the four corner scale handles and the combinable display properties of a selection
 * rectangle.
 */
using System;
using SkiaSharp;

namespace EmbroideryApp.Views.Controls
{
    public enum PathHandleType
    {
        scaleLeftTop = 0,
        scaleRightTop,
        scaleLeftBottom,
        scaleRightBottom
    }

    /// <summary>
    /// Each member is a distinct bit, so values combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum SelectionRectangleBaseProperties
    {
        None = 0x00,
        Flippable = 0x01,
        DottedEdge = 0x02,
        DrawMultiDesignBounds = 0x04
    };
}
