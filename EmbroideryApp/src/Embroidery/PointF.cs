/*
 * Defines plain mutable value types for a floating-point point and an integer rectangle, both
 * marked obsolete in favour of shared equivalents.
 */
using System;

namespace EmbroideryApp.Embroidery
{
  /// <summary>
  /// A point struct for floats.
  /// </summary>
  [Obsolete("PointF is now available in a common location - please use quasaBex.App.Shared.Embroidery.PointF instead.")]
  public struct PointF
  {
    public float x;
    public float y;
  }

  [Obsolete("RectI is now available in a common location - please use quasaBex.App.Shared.Embroidery.RectI instead.")]
  public struct RectI
  {
    /// <summary>
    /// The rectangle stores its four edges directly, not a position plus a size.
    /// </summary>
    public int left;
    public int top;
    public int right;
    public int bottom;
  }
}
