/*
 * Draws a QR scanner overlay that dims the screen except for a square window with rounded corners,
 * then strokes grey corner brackets around that window.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace quasaBex.SewingAssistant.Drawables
{
    public class QRScannerDrawable : IDrawable
    {
        float height, width, density;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // Dividing pixel size by density gives device-independent units, e.g. 1080 px wide at
            // density 3 gives width 360.
            density = (float)DeviceDisplay.Current.MainDisplayInfo.Density;
            height = (float)DeviceDisplay.Current.MainDisplayInfo.Height / density;
            width = (float)DeviceDisplay.Current.MainDisplayInfo.Width / density;

            // The window starts at 20% of the width and 15% of the height, and its side is 60% of
            // the width, so it is centred horizontally; with width 360 it spans x 72 to 288.
            float frameCutx = width * 0.2F;
            float frameCuty = height * 0.15F;

            float squareWidth = width * 0.6F;

            var path = new PathF();
            path.AppendRoundedRectangle(frameCutx, frameCuty, squareWidth, squareWidth, 10);
            path.AppendRectangle(0, 0, width, height + 100);
            path.Close();

            canvas.FillColor = Color.FromArgb("BF000000");
            // With even-odd filling, the area inside both the full-screen rectangle and the
            // rounded square is left unfilled, which forms the clear window.
            canvas.FillPath(path, WindingMode.EvenOdd);

            float borderFrameX = frameCutx - 12;
            float borderFrameY = frameCuty - 12;
            float squareWidthBolder = squareWidth + 24;

            var clipPath = new PathF();
            clipPath.AppendCircle(borderFrameX + 00, borderFrameY + 00, 50);
            clipPath.AppendCircle(borderFrameX + squareWidthBolder, borderFrameY + 00, 50);
            clipPath.AppendCircle(borderFrameX + 00, borderFrameY + squareWidthBolder, 50);
            clipPath.AppendCircle(borderFrameX + squareWidthBolder, borderFrameY + squareWidthBolder, 50);


            // Clipping to four circles of radius 50, centred on the corners of a frame 12 units
            // outside the window, keeps only the corner parts of the stroked rectangle visible.
            canvas.ClipPath(clipPath);
            canvas.StrokeColor = Color.FromArgb("A1A1A1");
            canvas.StrokeSize = 5;
            canvas.DrawRoundedRectangle(width * 0.17F, borderFrameY, width * 0.66F, width * 0.66F, 20F);
        }
    }
}
