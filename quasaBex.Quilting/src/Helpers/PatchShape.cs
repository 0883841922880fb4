namespace quasaBex.Quilting.Helpers;

/// <summary>
/// Quilt patch geometry type.
/// </summary>
public enum PatchShape
{
    /// <summary>
    /// Explicit values fix each member's stored number; reordering must not renumber them.
    /// </summary>
    Rectangle = 0,
    Triangle  = 1,
    Diamond   = 2,
    Polygon   = 3
}
