using SkiaSharp;
using System;
using System.Linq;

namespace Cyvarix.Crafting.Embroidery
{
    [Obsolete("RotationOperation is now available in a common location - please use quasaBex.App.Shared.Embroidery.RotationOperation instead.", false)]
    public class RotationOperation : MatrixOperationBase
    {
        /// <summary>
        /// Same capture pair as in ScaleOperation, refreshed on every CalculateRotation call.
        /// </summary>
        private SKPoint _pivotFromPhaseOne;
        private SKPoint _pivotInvFromPhaseOne;

        /// <summary>
        /// This method is used in case of an interactive rotation operation begins with the requirement to set the pivot point of the scaling operation,
        /// For example when the user draws a rectangle with the mouse and that drawing indicates the size of the scale target size, then the pivot
        /// point needs to be set to the position where the user starts drawing the rectangle.
        /// </summary>
        public void SetRotationPoint(SKPoint pivot)
        {
            // Calculate the transformation matrix using the original object center from the instance of the matrix that was used to start the operation.
            SKMatrix currentKompensatingMatrix = this.CalculateMatrix();

            // Calculate the inverse transformation matrix to map coordinates relative to the original object's center.
            SKMatrix invCurrentKompensatingMatrix = currentKompensatingMatrix.Invert();

            // Store the original object's center coordinates.
            _pivotFromPhaseOne = pivot;

            // Store the inverse-transformed coordinates of the original object's center.
            _pivotInvFromPhaseOne = invCurrentKompensatingMatrix.MapPoint(pivot);
        }

        /// <summary>
        /// Returns the angle swept around Pivot since MouseDragLast. Atan2 gives values in [-PI,
        /// PI], so the difference can be near ±2PI when the drag crosses the negative x axis. A
        /// drag point on the pivot counts as angle 0.
        /// </summary>
        public float CalculateRotation()
        {
            // Create transformation matrices to undo current transfromation using the original object's center and inverse matrix.
            SKMatrix currentKompensatingMatrix = this.CalculateMatrix();
            // Captured from the matrix before this rotation is applied, for the later translation
            // correction.
            SKMatrix invCurrentKompensatingMatrix = currentKompensatingMatrix.Invert();

            // Store the original object's center coordinates.
            _pivotFromPhaseOne = this.Pivot;

            // Store the inverse-transformed coordinates of the original object's center.
            _pivotInvFromPhaseOne = invCurrentKompensatingMatrix.MapPoint(this.Pivot);

            // Calculate last mouse point vs pivot point angle
            float lastmAngle = (float)Math.Atan2(this.MouseDragLast.Y - this.Pivot.Y, this.MouseDragLast.X - this.Pivot.X);

            // Calculate mouse point vs pivot point angle
            float mAngle = (float)Math.Atan2(this.MouseDrag.Y - this.Pivot.Y, this.MouseDrag.X - this.Pivot.X);

            // Return the rotation determined from the angles calculated above
            return mAngle - lastmAngle;
        }

        public (float X, float Y) CalculateTranslationCorrection()
        {
            // Must reflect the matrix after the rotation, so the object-space pivot lands where it
            // now is and the difference moves it back.
            SKMatrix currentKompensatingMatrix = CalculateMatrix();

            // Map the initial pivot point using the transformation matrix to get the original position in the current context.
            SKPoint pivot = currentKompensatingMatrix.MapPoint(_pivotInvFromPhaseOne);

            // Calculate the translation correction needed to place the pivot point back
            // in its original position in the transformed context.
            return (_pivotFromPhaseOne.X - pivot.X, _pivotFromPhaseOne.Y - pivot.Y);

        }    
    }
}
