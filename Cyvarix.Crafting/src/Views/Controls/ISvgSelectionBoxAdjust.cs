/*
 * Internal contract that adds rotation in radians, adds translation deltas, and sets the scale of
 * a selection.
 */
namespace Cyvarix.Crafting.Views.Controls;

internal interface ISvgSelectionBoxAdjust
{
    void AdjustRotation(float rotationRadiansToAdd);
    void SetScale(float scaleX, float scaleY);

    void AdjustTranslate(float translateDeltaX, float translateDeltaY);
}
