using OpenCvSharp;
using quasaBex.EmbSupport.Interfaces;
using Point = Microsoft.Maui.Graphics.Point;

namespace quasaBex.DesignPlacement.Services;

/// <summary>
/// Finds the hoop in a photo (OpenCV): the largest closed outline after edge detection that covers
/// at least a tenth of the picture. Its corners come back in image pixels, ordered top-left,
/// top-right, bottom-right, bottom-left; no hoop found gives an empty array.
/// </summary>
public class HoopFinder : IHoopFinder
{
    private const double MinAreaFraction = 0.1;

    public Task<Point[]> FindHoopAsync(string imagePath) => Task.Run(() =>
    {
        using var image = Cv2.ImRead(imagePath, ImreadModes.Grayscale);
        if (image.Empty()) return Array.Empty<Point>();
        using var blurred = image.GaussianBlur(new OpenCvSharp.Size(5, 5), 0);
        using var edges = blurred.Canny(50, 150);
        using var closed = edges.Dilate(Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(5, 5)));
        Cv2.FindContours(closed, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
        var hoop = contours.Select(c => Cv2.ConvexHull(c)).OrderByDescending(c => Cv2.ContourArea(c)).FirstOrDefault();
        if (hoop == null || Cv2.ContourArea(hoop) < MinAreaFraction * image.Width * image.Height)
            return Array.Empty<Point>();
        // A rounded or tilted frame: each corner is the outline point farthest out along its diagonal.
        Point Corner(Func<OpenCvSharp.Point, int> score) { var p = hoop.MaxBy(score); return new Point(p.X, p.Y); }
        return new[] { Corner(p => -p.X - p.Y), Corner(p => p.X - p.Y), Corner(p => p.X + p.Y), Corner(p => p.Y - p.X) };
    });
}
