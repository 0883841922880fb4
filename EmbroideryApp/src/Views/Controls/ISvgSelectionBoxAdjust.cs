using CraftingDocumentNS;

namespace EmbroideryApp.Views.Controls
{
    /// <summary>
    /// Adjusts an SVG selection box's transform: rotation and translation are added as deltas,
    /// while scale is set outright.
    /// </summary>
    internal interface ISvgSelectionBoxAdjust
    {
        void AdjustRotation(float rotationRadiansToAdd);
        void SetScale(float scaleX, float scaleY);
        void AdjustTranslate(float translateDeltaX, float translateDeltaY);
    }
}
