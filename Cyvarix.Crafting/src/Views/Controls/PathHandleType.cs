/*
 * Identifies the four corner scale handles, starting at zero for left-top.
 */
namespace Cyvarix.Crafting.Views.Controls;
public enum PathHandleType
{
    scaleLeftTop = 0,
    scaleRightTop,
    scaleLeftBottom,
    scaleRightBottom
}
