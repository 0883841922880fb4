// Stand-in for Camera.MAUI's CameraView. This host has no camera device: unless the environment variable
// QUAVIZO_CAMERA_IMAGE names a picture file, the camera list stays empty, starting reports that no camera is selected
// and a photo or snapshot is null. With it, one back camera shows that picture: a photo or snapshot is the picture, and
// while the camera runs with mat detection on (the page set MatDetectionRectOverlay and the camera is leveled) each
// frame goes to the project's MatDetector, and the mat it returns is raised as MatDetected.
using System.Collections.ObjectModel;
using SkiaSharp;

namespace Camera.MAUI
{
    public enum CameraResult { Success, AccessDenied, NoCameraSelected, AccessError, NoVideoFormatsAvailable, NotInitiated, ResolutionNotAvailable }
    public enum CameraPosition { Back, Front, Unknown }
    public enum FlashMode { Disabled, Enabled, Auto }
    public enum ImageFormat { JPEG, PNG }

    public class CameraInfo
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public CameraPosition Position { get; set; }
        public List<Size> AvailableResolutions { get; set; } = new();
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(CameraInfo), typeof(CameraView));
        public static readonly BindableProperty FlashModeProperty = BindableProperty.Create(nameof(FlashMode), typeof(FlashMode), typeof(CameraView), FlashMode.Disabled);
        public static readonly BindableProperty MirroredImageProperty = BindableProperty.Create(nameof(MirroredImage), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty BarCodeDetectionEnabledProperty = BindableProperty.Create(nameof(BarCodeDetectionEnabled), typeof(bool), typeof(CameraView), false);

        public CameraInfo Camera { get => (CameraInfo)GetValue(CameraProperty); set => SetValue(CameraProperty, value); }
        public FlashMode FlashMode { get => (FlashMode)GetValue(FlashModeProperty); set => SetValue(FlashModeProperty, value); }
        public bool MirroredImage { get => (bool)GetValue(MirroredImageProperty); set => SetValue(MirroredImageProperty, value); }
        public bool BarCodeDetectionEnabled { get => (bool)GetValue(BarCodeDetectionEnabledProperty); set => SetValue(BarCodeDetectionEnabledProperty, value); }

        public ObservableCollection<CameraInfo> Cameras { get; } = new();
        public int NumCamerasDetected => Cameras.Count;

        /// <summary>Area of the preview, in view pixels, that mat detection looks at.</summary>
        public Rect MatDetectionRectOverlay { get; set; }
        public bool MatDetectionCameraLeveled { get; set; }

        /// <summary>Raised once the device's cameras are listed (none on this host).</summary>
        public event EventHandler CamerasLoaded;
        /// <summary>Raised with the captured picture when a mat is found in the preview.</summary>
        public event EventHandler<Stream> MatDetected;

        /// <summary>The picture the camera shows (QUAVIZO_CAMERA_IMAGE), or null.</summary>
        readonly string _picture = Environment.GetEnvironmentVariable("QUAVIZO_CAMERA_IMAGE");
        CancellationTokenSource _started;

        public CameraView()
        {
            if (File.Exists(_picture) && SKCodec.Create(_picture) is { } codec)
                using (codec)
                    Cameras.Add(new CameraInfo { Name = Path.GetFileName(_picture), DeviceId = _picture, Position = CameraPosition.Back, AvailableResolutions = { new Size(codec.Info.Width, codec.Info.Height) } });
            // The devices are listed in the background once the view is loaded, as on a platform: heard afterwards.
            Loaded += (_, _) => Dispatcher.Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
        }

        public Task<CameraResult> StartCameraAsync(Size resolution = default)
        {
            if (Camera == null || !Cameras.Contains(Camera))
                return Task.FromResult(CameraResult.NoCameraSelected);
            if (resolution != default && !Camera.AvailableResolutions.Contains(resolution))
                return Task.FromResult(CameraResult.ResolutionNotAvailable);
            _started?.Cancel();
            _started = new CancellationTokenSource();
            _ = DetectMatsAsync(_started.Token);
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            var result = _started != null ? CameraResult.Success : CameraResult.NotInitiated;
            _started?.Cancel();
            _started = null;
            return Task.FromResult(result);
        }

        /// <summary>The picture in the format asked for; null without one.</summary>
        public Task<Stream> TakePhotoAsync(ImageFormat imageFormat = ImageFormat.JPEG) => Task.FromResult<Stream>(Photo(imageFormat) is { } photo ? new MemoryStream(photo) : null);

        public ImageSource GetSnapShot(ImageFormat imageType = ImageFormat.PNG) => Photo(imageType) is { } photo ? ImageSource.FromStream(() => new MemoryStream(photo)) : null;

        byte[] Photo(ImageFormat format)
        {
            if (Cameras.Count == 0) return null;
            using var bitmap = SKBitmap.Decode(_picture);
            using var data = bitmap?.Encode(format == ImageFormat.PNG ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 95);
            return data?.ToArray();
        }

        // The preview's frames, a few a second while the camera runs: each one, while mat detection is on, goes to the
        // mat detector (one at a time); a mat it returns is raised on the UI thread as an image stream.
        async Task DetectMatsAsync(CancellationToken stop)
        {
            if (Cameras.Count == 0) return;
            using var detector = new MatDetector();
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(200, stop);
                    var guide = MatDetectionRectOverlay;
                    if (guide == default || !MatDetectionCameraLeveled) continue;
                    var frame = new MemoryStream(await File.ReadAllBytesAsync(_picture, stop));
                    using var mat = await Task.Run(() => detector.DetectMatAndDimensions(frame, guide), stop);
                    if (mat != null && !stop.IsCancellationRequested)
                    {
                        var found = mat.ImEncode(".jpg");
                        Dispatcher.Dispatch(() => MatDetected?.Invoke(this, new MemoryStream(found)));
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e)
                {
                    Console.WriteLine($"[camera] mat detection stopped: {e.Message}");
                    return;
                }
            }
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }
}

// Imported by callers for barcode options they do not use on this host.
namespace Camera.MAUI.ZXingHelper { internal static class NamespaceAnchor { } }
