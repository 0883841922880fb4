/*
 * Turns the drag position of a scale handle into a proportion from 0 to 1, based on the signed
 * angle between the handle and the pointer as seen from the origin.
 */
using SkiaSharp;
using Cyvarix.Crafting.Views.Controls;

namespace Cyvarix.Crafting.Embroidery
{
    public static class CanvasHelpers
    {
        public static float CalculateScaleXProportion(
            SKPoint ptOrigin,
            SKPoint ptHandleCoordinate,
            SKPoint ptTest,
            PathHandleType scaleDragHandle,
            bool isFlipX, bool isFlipY
            )
        {
            double CalculateAngleInRadians()
            {
                float vecX_1 = ptHandleCoordinate.X - ptOrigin.X;
                float vecY_1 = ptHandleCoordinate.Y - ptOrigin.Y;

                float vecX_2 = ptTest.X - ptOrigin.X;
                float vecY_2 = ptTest.Y - ptOrigin.Y;

                // The cross product divided by both lengths is the sine of the angle from the
                // handle vector to the test vector, so Asin gives -90 to 90 degrees, with the sign
                // showing the side.
                return Math.Asin((vecX_1 * vecY_2 - vecY_1 * vecX_2) / (float)(Math.Sqrt(vecX_1 * vecX_1 + vecY_1 * vecY_1) * Math.Sqrt(vecX_2 * vecX_2 + vecY_2 * vecY_2)));
            }

            double Lerp(double value, double loIn, double hiIn, double loOut, double hiOut)
            {
                double zeroToOne = (value - loIn) / (hiIn - loIn);
                return loOut + (hiOut - loOut) * zeroToOne;
            }

            float CorrectedResult(double resultValue)
            {
                float valueToRange = (float)Lerp(resultValue, -1, 1, 0, 1);
                bool isToFlip = false;

                switch (scaleDragHandle)
                {
                    case PathHandleType.scaleLeftBottom:
                    case PathHandleType.scaleRightBottom:
                        // Bottom handles start inverted, and each flip axis toggles the inversion,
                        // so flipping both X and Y cancels out.
                        isToFlip = true;
                        break;
                }

                if (isFlipX)
                    isToFlip = !isToFlip;
                if (isFlipY)
                    isToFlip = !isToFlip;

                return (isToFlip) ? 1.0f - valueToRange : valueToRange;
            }

            double angleInRadians = CalculateAngleInRadians();

            // A zero-length vector makes the division undefined, and the midpoint 0.5 is returned
            // instead.
            if (Double.IsNaN(angleInRadians) || Double.IsInfinity(angleInRadians))
            {
                return 0.5f;
            }

            double angleInDegrees = angleInRadians * 180 / Math.PI;

            if (angleInDegrees < -5)
            {
                return CorrectedResult(-1);
            }
            else if (angleInDegrees > 5)
            {
                return CorrectedResult(1);
            }
            else
            {
                // Inside ±5 degrees the mapping is linear: 2.5 degrees gives 0.5, then 0.75, or
                // 0.25 for a bottom handle. Beyond ±5 degrees the result is 0 or 1 before any
                // inversion.
                return CorrectedResult(Lerp(angleInDegrees, -5, 5, -1, 1));
            }
        }
    }
}
