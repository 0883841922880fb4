using System.Runtime.InteropServices;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.CaptureMat;
using Cv2 = OpenCvSharp.Cv2;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.MatDetector;

public class CaptureMatCameraTests
{
    /// <summary>The capture mat page with the camera showing a picture of a gridded mat (QUAVIZO_CAMERA_IMAGE): the camera
    /// view's mat detector finds the mat in the guide and the page takes the grid it returns as the capture.</summary>
    [Fact]
    public async Task MatInTheCameraPicture_IsDetectedAndCaptured()
    {
        // The OpenCV native library is shipped for linux-x64 only.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64) return;
        var picture = Path.Combine(Path.GetTempPath(), $"mat-{Guid.NewGuid():N}.png");
        using (var bitmap = new SKBitmap(1000, 1000))
        using (var canvas = new SKCanvas(bitmap))
        {
            // A green mat 719 px across with a 12 x 12 grid of white lines, on a light table.
            canvas.Clear(new SKColor(235, 235, 235));
            canvas.DrawRect(140, 140, 719, 719, new SKPaint { Color = new SKColor(40, 110, 60) });
            using var line = new SKPaint { Color = SKColors.White, StrokeWidth = 1 };
            for (int i = 0, g0 = 183, gs = 632; i <= 12; i++)
            {
                canvas.DrawLine(g0 + i * gs / 12, g0, g0 + i * gs / 12, g0 + gs, line);
                canvas.DrawLine(g0, g0 + i * gs / 12, g0 + gs, g0 + i * gs / 12, line);
            }
            File.WriteAllBytes(picture, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        // The user lines the mat up with the page's guide, 0.9 of the overlay: the overlay is as large as that needs.
        double overlaySize;
        using (var frame = Cv2.ImRead(picture))
        using (var mat = new global::MatDetector().Detect(frame).WarpedMat)
            overlaySize = Math.Ceiling(mat.Width / 0.9);

        var app = await TestHost.App;
        var navigation = TestHost.Get<INavigationService>();
        // Pages an earlier test opened may still navigate on for a few seconds (the quilt's hand-over animation).
        await app.WaitUntilSettledAsync(TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(30));
        Environment.SetEnvironmentVariable("QUAVIZO_CAMERA_IMAGE", picture);
        try
        {
            await app.InvokeAsync(() => navigation.NavigateAsync(nameof(CaptureMatPage), new() { [PrepareCaptureViewModel.ForCapturingKey] = "12-inch-by-12-inch", ["KEY_CAPTURE"] = "" }));
            await TestHost.Until(() => app.CurrentPage is CaptureMatPage);
            var page = (CaptureMatPage)app.CurrentPage;
            var vm = (CaptureMatViewModel)page.BindingContext;
            // Once the camera runs, the page asks for the mat: the user closes the question, keeping the mat given.
            await TestHost.Until(() => app.CurrentPage is PrepareCapturePopup);
            await app.InvokeAsync(() => TestHost.Press(((PrepareCaptureViewModel)app.CurrentPage.BindingContext).ClosePrepareCaptureCommand));
            await TestHost.Until(() => app.CurrentPage == page);
            // The platform draws the overlay at its size.
            await app.InvokeAsync(() =>
            {
                var overlay = page.FindByName<SKCanvasView>("overlayCanvas");
                overlay.WidthRequest = overlay.HeightRequest = overlaySize;
                overlay.InvalidateSurface();
                return 0;
            });
            await TestHost.Until(() => vm.MatImageBytes != null);

            Assert.True(vm.IsPreviewVisible);
            // The capture is the mat's grid, cut out of the picture.
            using var capture = SKBitmap.Decode(vm.MatImageBytes);
            Assert.InRange(capture.Width, 600, 719);
        }
        finally
        {
            Environment.SetEnvironmentVariable("QUAVIZO_CAMERA_IMAGE", null);
            await app.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage")); // where a new install lands, for the next test
            File.Delete(picture);
        }
    }
}
