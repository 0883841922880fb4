using System;

namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// Flags, so values combine; keep each new member a distinct power of two.
/// </summary>
[Flags]
public enum SelectionRectangleBaseProperties
{
    None = 0,

    /// <summary>
    /// Which axises can be flipped if this property is set should be indicated by "IsHorizontalFlipped" and "IsVerticalFlipped"
    /// </summary>
    Flippable = 1,
    DottedEdge=0b10,

    DrawMultiDesignBounds = 0b100,
}
