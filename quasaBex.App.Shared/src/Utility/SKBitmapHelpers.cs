/*
 * Produces an upright copy of a bitmap from its encoded orientation (SKEncodedOrigin). Each case
 * picks the output size and a canvas transform about the output's centre. All cases then share one
 * drawing step that applies the transform and draws the original stretched into the output
 * rectangle. TopLeft needs no change and returns null, so callers keep the original; every other
 * value returns a new bitmap and leaves the original untouched.
 */
using SkiaSharp;

namespace quasaBex.App.Shared.Utility
{
    public static class SKBitmapHelpers
    {
        public static SKBitmap? RotateForOrientation(SKBitmap original, SKEncodedOrigin encodedOrigin)
        {
            var useWidth = original.Width;
            var useHeight = original.Height;

            // Starts as a no-op, so an origin value matched by no case gives an unchanged copy.
            var rotateAction = new Action<SKCanvas>(canvas => { });

            switch (encodedOrigin)
            {
                case SKEncodedOrigin.TopLeft:
                    return null;
                case SKEncodedOrigin.TopRight:
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Flip Horizontal
                        canvas.Scale(-1, 1, useWidth / 2, useHeight / 2);
                    });
                    break;
                case SKEncodedOrigin.BottomRight:
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Rotate 180
                        canvas.RotateDegrees(180f, useWidth / 2, useHeight / 2);
                    });
                    break;
                case SKEncodedOrigin.BottomLeft:
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Flip Vertical
                        canvas.Scale(1, -1, useWidth / 2, useHeight / 2);
                    });
                    break;

                case SKEncodedOrigin.LeftTop:
                    // Quarter-turn cases swap the output's width and height; the lambdas read
                    // useWidth and useHeight only when invoked below, so they see the swapped
                    // values.
                    useWidth = original.Height;
                    useHeight = original.Width;
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Rotate 90
                        canvas.RotateDegrees(90f, useWidth / 2, useHeight / 2);
                        // Flip Vertical
                        canvas.Scale(
                            (float)useHeight / useWidth,
                            -(float)useWidth / useHeight,
                            useWidth / 2,
                            useHeight / 2
                        );
                    });
                    break;

                case SKEncodedOrigin.RightTop:
                    useWidth = original.Height;
                    useHeight = original.Width;
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Rotate 90
                        canvas.RotateDegrees(90f, useWidth / 2, useHeight / 2);
                        // The original is drawn into a rectangle that is the wrong way round, so
                        // it needs this stretch. For a 400×300 original, the 300×400 rectangle is
                        // scaled by 4/3 and 3/4 about (150, 200) to a 400×300 one. The 90-degree
                        // turn then makes it 300×400 again, filling the output.
                        canvas.Scale(
                            (float)useHeight / useWidth,
                            (float)useWidth / useHeight,
                            useWidth / 2,
                            useHeight / 2
                        );
                    });
                    break;

                case SKEncodedOrigin.RightBottom:
                    useWidth = original.Height;
                    useHeight = original.Width;
                    // Rotate 90
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        canvas.RotateDegrees(90f, useWidth / 2, useHeight / 2);
                        // Flip Vertical
                        canvas.Scale(
                            -(float)useHeight / useWidth,
                            (float)useWidth / useHeight,
                            useWidth / 2,
                            useHeight / 2
                        );
                    });
                    break;

                case SKEncodedOrigin.LeftBottom:
                    useWidth = original.Height;
                    useHeight = original.Width;
                    // Rotate 270
                    rotateAction = new Action<SKCanvas>(canvas =>
                    {
                        // Negating both scale factors is a 180-degree turn, so together with the
                        // 90-degree rotation the total is the 270 degrees named above.
                        canvas.RotateDegrees(90f, useWidth / 2, useHeight / 2);
                        canvas.Scale(
                            -(float)useHeight / useWidth,
                            -(float)useWidth / useHeight,
                            useWidth / 2,
                            useHeight / 2
                        );
                    });
                    break;
            }

            // The output is created opaque and sized to the possibly swapped dimensions.
            var rotated = new SKBitmap(useWidth, useHeight, true);

            using (var surface = new SKCanvas(rotated))
            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.FilterQuality = SKFilterQuality.High;

                // The transform must be set before DrawBitmap, because the canvas applies it only
                // to later drawing.
                rotateAction.Invoke(surface);

                surface.DrawBitmap(
                    original,
                    new SKRect(0, 0, useWidth, useHeight),
                    paint
                );

                surface.Flush();
            }

            return rotated;
        }

    }
}
