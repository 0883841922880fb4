namespace quasaBex.App.Shared.Enums
{
    /// <summary>
    /// Top and bottom placements come first, then left and right ones.
    /// </summary>
    public enum CoachMarkPointerPosition
    {
        // Corners
        TopLeft,
        TopCentered,
        TopRight,
        BottomLeft,
        BottomCentered,
        BottomRight,

        // Edges
        LeftTop,
        LeftCentered,
        LeftBottom,
        RightTop,
        RightCentered,
        RightBottom,

        // A side alone points from its middle; Up is Top; None shows no pointer
        Up,
        Top,
        Bottom,
        Left,
        Right,
        None
    }
}
