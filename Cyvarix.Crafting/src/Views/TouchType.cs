/*
 * Internal categories of touch action, ranging from rotation and scaling to scrollbars.
 */
namespace Cyvarix.Crafting.Views;
internal enum TouchType
{
    rotation,
    translate,
    scale,
    rotationAxis,
    selectedOneNoMove,
    flipDoNothing,
    scrollbarHorizontal,
    scrollbarVertical,
}
