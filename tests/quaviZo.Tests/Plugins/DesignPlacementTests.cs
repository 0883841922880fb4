using System.Runtime.InteropServices;
using OpenCvSharp;
using quasaBex.DesignPlacement.Services;
using Point = OpenCvSharp.Point;

namespace quaviZo.Tests.Plugins;

public class DesignPlacementTests
{
    /// <summary>
    /// A photo of a tilted, rounded hoop frame on a cloth-grey ground gives its four corners in
    /// image pixels, clockwise from top-left. OpenCV's native part exists for x64 only: elsewhere
    /// the test returns without checking.
    /// </summary>
    [Fact]
    public async Task HoopPhotoGivesItsCorners()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        var corners = new[] { new Point(120, 90), new Point(520, 130), new Point(500, 420), new Point(90, 390) };
        var path = Path.Combine(Path.GetTempPath(), $"hoop-{Guid.NewGuid():N}.jpg");
        using (var photo = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170)))
        {
            Cv2.Polylines(photo, new[] { corners }, true, new Scalar(30, 30, 30), 14, LineTypes.AntiAlias);
            Cv2.Circle(photo, new Point(300, 250), 40, new Scalar(60, 90, 200), -1); // fabric print inside
            Cv2.ImWrite(path, photo);
        }
        try
        {
            var found = await new HoopFinder().FindHoopAsync(path);
            Assert.Equal(4, found.Length);
            for (int i = 0; i < 4; i++)
                Assert.True(Math.Abs(found[i].X - corners[i].X) < 15 && Math.Abs(found[i].Y - corners[i].Y) < 15, $"corner {i}: {found[i]}");

            // No hoop in a plain picture.
            using (var plain = new Mat(480, 640, MatType.CV_8UC3, new Scalar(150, 160, 170))) Cv2.ImWrite(path, plain);
            Assert.Empty(await new HoopFinder().FindHoopAsync(path));
        }
        finally { File.Delete(path); }
    }
}
