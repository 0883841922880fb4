using System.Runtime.InteropServices;
using OpenCvSharp;
using Detector = global::MatDetector;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;

namespace quaviZo.Tests.MatDetector;

public class MatDetectorTests
{
    // A camera frame of a green cutting mat with an n x n grid of white lines, optionally blurred.
    static Mat MakeFrame(int n, int blur)
    {
        var img = new Mat(720, 720, MatType.CV_8UC3, new Scalar(235, 235, 235));
        Cv2.Rectangle(img, new Rect(120, 120, 400, 400), new Scalar(60, 110, 40), -1);
        int g0 = 144, gs = 352;
        for (int i = 0; i <= n; i++)
        {
            int p = g0 + i * gs / n;
            Cv2.Line(img, new Point(p, g0), new Point(p, g0 + gs), Scalar.White, 1);
            Cv2.Line(img, new Point(g0, p), new Point(g0 + gs, p), Scalar.White, 1);
        }
        if (blur > 0)
            Cv2.GaussianBlur(img, img, new Size(blur, blur), 0);
        return img;
    }

    // The on-screen guide the mat is lined up with: the mat's size in the frame (given transposed).
    static Microsoft.Maui.Graphics.Rect Guide(Mat frame)
    {
        var warped = new Detector().Detect(frame).WarpedMat;
        return new Microsoft.Maui.Graphics.Rect(0, 0, warped.Height, warped.Width);
    }

    static Mat DetectInFrame(Mat frame) => new Detector().DetectMatAndDimensions(new MemoryStream(frame.ImEncode(".png")), Guide(frame));

    [Theory]
    [InlineData(12)]
    [InlineData(24)]
    public void GriddedMatIsDetectedWithItsSize(int n)
    {
        // The OpenCV native library is shipped for linux-x64 only.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        using var frame = MakeFrame(n, 0);
        Assert.NotNull(DetectInFrame(frame));
        var detector = new Detector();
        Assert.Equal(((double)n, (double)n), detector.DimensionDetect(detector.Detect(frame).WarpedMat));
    }

    // A mat lined up within the guide's border, a few pixels off its size, is still taken; one far off is not.
    [Theory]
    [InlineData(1, -3, true)]
    [InlineData(40, 0, false)]
    public void MatAFewPixelsOffTheGuideIsDetected(int dw, int dh, bool found)
    {
        // The OpenCV native library is shipped for linux-x64 only.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        using var frame = MakeFrame(12, 0);
        var guide = Guide(frame);
        using var grid = new Detector().DetectMatAndDimensions(new MemoryStream(frame.ImEncode(".png")), new Microsoft.Maui.Graphics.Rect(0, 0, guide.Width + dw, guide.Height + dh));
        Assert.Equal(found, grid != null);
    }

    [Fact]
    public void LandscapeMatKeepsItsOrientation_AndAFrameWithoutAMatFindsNone()
    {
        // The OpenCV native library is shipped for linux-x64 only.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        // A 24 x 12 gridded mat lying landscape in the frame, lined up with a landscape guide of its size.
        using var frame = new Mat(720, 720, MatType.CV_8UC3, new Scalar(235, 235, 235));
        Cv2.Rectangle(frame, new Rect(60, 204, 600, 312), new Scalar(60, 110, 40), -1);
        for (int i = 0; i <= 24; i++)
            Cv2.Line(frame, new Point(72 + i * 24, 216), new Point(72 + i * 24, 504), Scalar.White, 1);
        for (int i = 0; i <= 12; i++)
            Cv2.Line(frame, new Point(72, 216 + i * 24), new Point(648, 216 + i * 24), Scalar.White, 1);
        var detector = new Detector();
        using var warped = detector.Detect(frame).WarpedMat;
        Assert.True(warped.Width > warped.Height, $"{warped.Width} x {warped.Height}");
        using var grid = detector.DetectMatAndDimensions(new MemoryStream(frame.ImEncode(".png")), new Microsoft.Maui.Graphics.Rect(0, 0, warped.Width, warped.Height));
        Assert.True(grid?.Width > grid?.Height, $"{grid?.Width} x {grid?.Height}");
        // the next frame shows no mat
        using var empty = new Mat(720, 720, MatType.CV_8UC3, new Scalar(235, 235, 235));
        Assert.Null(detector.Detect(empty).WarpedMat);
    }

    [Fact]
    public void BlurredMatIsRefused()
    {
        // The OpenCV native library is shipped for linux-x64 only.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        using var frame = MakeFrame(12, 31);
        Assert.True(Detector.CalculateSharpness(new Detector().Detect(frame).WarpedMat) < 30);
        Assert.Null(DetectInFrame(frame));
    }
}
