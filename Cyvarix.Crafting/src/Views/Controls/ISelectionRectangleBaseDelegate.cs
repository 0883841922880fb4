using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Cyvarix.Crafting.Views.Controls;

//Delegate interface to communicate back to the Owner.
//A Kind of Communication Back Channel. Also, a Way to restrict the Interface accessible to the Owner.
public interface ISelectionRectangleBaseDelegate
{
    /// <summary>
    /// Owner's side of the selection box, with only the state the box may read plus a few toggles.
    /// </summary>
    public SKMatrix Matrix { get; }

    /// <summary>
    /// Rectangle before Matrix is applied.
    /// </summary>
    public SKRect OriginalRect { get; }

    /// <summary>
    /// Indicates whether rectangle has been flipped on Horizontal Axis.
    /// NOTE: This is meaningful only if this SelectionRectangle has "SelectionRectangleBaseProperties.Flippable" set
    /// </summary>
    public bool IsVerticalFlipped { get; }
    /// <summary>
    /// Indicates whether rectangle has been flipped on Vertical Axis.
    /// NOTE: This is meaningful only if this SelectionRectangle has "SelectionRectangleBaseProperties.Flippable" set
    /// </summary>
    public bool IsHorizontalFlipped { get; }
    /// <summary>
    /// Scale factors applied to OriginalRect.
    /// </summary>
    public float ScaleX { get; }
    public float ScaleY { get; }

    /// <summary>
    /// Only ProportionalLocked is settable here, so the box can toggle locked scaling.
    /// </summary>
    public bool ProportionalLocked { get; set; }

    public float RotationInRadians { get; }

    bool HitTest(SKPoint pt);

    /// <summary>
    /// Flags chosen by the owner that decide drawing and flip behaviour.
    /// </summary>
    public SelectionRectangleBaseProperties Properties { get; }

    /// <summary>
    /// SubIndexes
    /// This is for the feature that numbers are drawn indicating the number repetition of that particular design
    /// when the document is a multi-design document.
    /// </summary>
    public IEnumerable<int> MultiSubDesignsToDraw { get; }

    /// <summary>
    /// Call this to access the parent's method to draw the other multi-design bound similar in appearance
    /// as the specified 'margin'
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="rectanglePainter">Indicate the color, width and other settings for the rectangle to draw</param>
    public void DrawOtherMultiDesignBoundsRectangles(SKCanvas canvas, SKPaint rectanglePainter, SKPaint outsideRectanglePainter);

    /// <summary>
    /// Defines whether a Design is placed inside the hoop space 
    /// </summary>
    public bool IsInHoop { get; }
    /// <summary>
    /// Defines whether a Design is placed outside the hoop space 
    /// </summary>
    public bool IsOutside { get; set; }

    /// <summary>
    /// Defines whether the user cannot scale the Design
    /// </summary>
    public bool IsDisableResize { get; set; }
    /// <summary>
    /// Defines whether to draw warning border for selection rectangle for outside design
    /// </summary>
    public bool IsRedCorners { get; set; }
}
