using SkiaSharp;
using System;
using System.Linq;

namespace Cyvarix.Crafting.Embroidery
{
    [Obsolete("MatrixOperationBase is now available in a common location - please use quasaBex.App.Shared.Embroidery.MatrixOperationBase instead.", false)]
    public class MatrixOperationBase
    {
        /// <summary>
        /// Invoked without a null check by every operation method, so it must be set before any of
        /// them runs.
        /// </summary>
        public Func<SKMatrix> CalculateMatrix { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public SKPoint Pivot { get; set; }
        public SKPoint MouseDrag { get; set; }
        public SKPoint MouseDragLast { get; set; }
        public float RotationInRadians { get; set; }
    }

    [Obsolete("ScaleOperation is now available in a common location - please use quasaBex.App.Shared.Embroidery.ScaleOperation instead.", false)]
    public class ScaleOperation : MatrixOperationBase
    {
        /// <summary>
        /// Captured pair: the pivot in view coordinates and the same point mapped back through the
        /// inverse of the matrix at capture time. CalculateTranslationCorrection compares them
        /// later.
        /// </summary>
        private SKPoint _pivotFromPhaseOne;
        private SKPoint _pivotInvFromPhaseOne;

        /// <summary>
        /// This method is used in case of an interactive scaling operation begins with the requirement to set the pivot point of the scaling operation,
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

        public (float ScaleX, float ScaleY)? CalculateScaleProportional(float oldScaleX, float oldScaleY, float scaleXProportion)
        {
            // scaleXProportion 1 follows the x drag only, 0 the y drag only, and values between
            // blend the two.
            return CalculateScale(true, oldScaleX, oldScaleY, scaleXProportion);
        }


        public (float ScaleX, float ScaleY)? CalculateScaleNonProportional()
        {
            // With the flag false the old scales and weight are ignored, so these placeholders
            // have no effect.
            return CalculateScale(false, 1f, 1f, 1f);
        }


        /// <summary>
        /// Calculate the scaling factors. In case the user/app wants to do a proportional scaling, then one provides scaleXProportion as 0f
        /// if y-scaling is used and as 1f if x-scaling is to be used for calculating the new scale values.
        /// Any value in between will generate a proportionally scale value.
        /// If scaleXProportion is not in the interval [0f,1f], no check is made here.
        /// This must be checked by the caller.
        /// </summary>
        private (float ScaleX, float ScaleY)? CalculateScale(bool proportionallyScale, float oldScaleX, float oldScaleY, float scaleXProportion)
        {
            // Create transformation matrices using the original object's center and inverse matrix.
            SKMatrix currentKompensatingMatrix = this.CalculateMatrix();
            SKMatrix invCurrentKompensatingMatrix = currentKompensatingMatrix.Invert();

            // Store the original object's center coordinates.
            _pivotFromPhaseOne = this.Pivot;

            // Store the inverse-transformed coordinates of the original object's center.
            _pivotInvFromPhaseOne = invCurrentKompensatingMatrix.MapPoint(this.Pivot);

            // Create a rotation matrix to undo the object's rotation.
            SKMatrix kompensatingMatrix = SKMatrix.CreateRotation(-this.RotationInRadians);
            // All points are rotated by the same angle about the origin, so drag distances from
            // the pivot are measured along the object's own axes.
            SKPoint pivot = kompensatingMatrix.MapPoint(this.Pivot);

            // Last Mouse Down or +-Drag position (where scaling operation started with the user input)
            SKPoint lastDrag = kompensatingMatrix.MapPoint(this.MouseDragLast);
            SKPoint drag = kompensatingMatrix.MapPoint(this.MouseDrag);


            // Calculate scaling factors based on mouse drag positions.
            float scaleX = (this.ScaleX * (drag.X - pivot.X)) / ((lastDrag.X - pivot.X));
            // The new scale is the current one times the ratio of drag distances: ScaleX 2,
            // pivot.X 0, lastDrag.X 10 and drag.X 15 give 3. Dragging across the pivot gives a
            // negative scale, and lastDrag level with the pivot divides by zero.
            float scaleY = (this.ScaleY * (drag.Y - pivot.Y)) / ((lastDrag.Y - pivot.Y));

            if (proportionallyScale)
            {
                //calculate proportional scaling factor
                float suggestedScaleXProportion = (scaleX / oldScaleX);
                // An old scale of zero gives infinity or NaN here.
                float suggestedScaleYProportion = (scaleY / oldScaleY);

                //these conditions return null if the scale X or Y values are negative or if
                //the scale All values are negative. This should be checked by the caller and re-init
                //the operation (for example SetRotationPoint). Here, we assume the caller knows what to do in that case.
                if ((scaleXProportion == 1 && suggestedScaleXProportion <= 0)
                    ||
                    (scaleXProportion == 0 && suggestedScaleYProportion <= 0)
                    ||
                    ((0 < scaleXProportion && scaleXProportion < 1)
                    && ((suggestedScaleXProportion < 0) || (suggestedScaleYProportion < 0))))
                {
                    // At weight 1 or 0, a zero or negative ratio on the used axis is rejected; in
                    // between, only negative ratios are. Weights outside [0,1] never return null.
                    return null;
                }

                //calculate uniform proportion, parameter scaleXProportion determines how
                //this value is weighted to calculate a scale value.
                float scaleProportion = suggestedScaleXProportion * scaleXProportion + suggestedScaleYProportion * (1 - scaleXProportion);

                //store calculated result
                scaleX = scaleProportion * oldScaleX;
                // Weight 0.5 with ratios 1.2 and 1.4 gives 1.3, and both old scales are multiplied
                // by it, keeping their aspect ratio.
                scaleY = scaleProportion * oldScaleY;
            }

            // The pivot pair was recaptured from the matrix before this scale is applied. Call
            // CalculateTranslationCorrection only after CalculateMatrix reflects the new scale.
            return (scaleX, scaleY);
        }

        /// <summary>
        /// Captures the pivot pair for a scale set without dragging; call it before the matrix
        /// changes.
        /// </summary>
        public void SetupForFixedScaleBeforeTransform()
        {
            // Calculate the transformation matrix using the original object center from the instance of the matrix that was used to start the operation.
            SKMatrix currentKompensatingMatrix = CalculateMatrix();

            // Calculate the inverse transformation matrix to map coordinates relative to the original object's center.
            SKMatrix invCurrentKompensatingMatrix = currentKompensatingMatrix.Invert();

            // Store the original object's center coordinates.
            _pivotFromPhaseOne = this.Pivot;

            // Store the inverse-transformed coordinates of the original object's center.
            _pivotInvFromPhaseOne = invCurrentKompensatingMatrix.MapPoint(this.Pivot);
        }

        public (float X, float Y) CalculateTranslationCorrection()
        {
            // Must reflect the transform after the change. The stored points stay at their default
            // (0,0) until a capture method runs.
            SKMatrix currentKompensatingMatrix = CalculateMatrix();

            // Map the initial pivot point using the transformation matrix to get the original position in the current context.
            SKPoint pivot = currentKompensatingMatrix.MapPoint(_pivotInvFromPhaseOne);

            // Calculate the translation correction needed to place the pivot point back
            // in its original position in the transformed context.
            float x = _pivotFromPhaseOne.X - pivot.X;
            // A pivot at (10,10) captured under a 2x scale is (5,5) in object space; under a 3x
            // scale it maps to (15,15), so the correction is (-5,-5).
            float y = _pivotFromPhaseOne.Y - pivot.Y;

            return (x, y);
        }
    }
}
