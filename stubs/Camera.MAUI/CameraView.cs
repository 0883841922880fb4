// Stand-in for Camera.MAUI's CameraView. This host has no camera device: the camera list stays
// empty, starting reports that no camera is selected and a photo or snapshot is null.
using System.Collections.ObjectModel;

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

        bool _started;

        public CameraView() => Loaded += (_, _) => CamerasLoaded?.Invoke(this, EventArgs.Empty);

        public Task<CameraResult> StartCameraAsync(Size resolution = default)
        {
            if (Camera == null || !Cameras.Contains(Camera))
                return Task.FromResult(CameraResult.NoCameraSelected);
            if (resolution != default && !Camera.AvailableResolutions.Contains(resolution))
                return Task.FromResult(CameraResult.ResolutionNotAvailable);
            _started = true;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            var result = _started ? CameraResult.Success : CameraResult.NotInitiated;
            _started = false;
            return Task.FromResult(result);
        }

        /// <summary>Null: no camera delivers a picture here.</summary>
        public Task<Stream> TakePhotoAsync(ImageFormat imageFormat = ImageFormat.JPEG) => Task.FromResult<Stream>(null);

        public ImageSource GetSnapShot(ImageFormat imageType = ImageFormat.PNG) => null;
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }
}

// Imported by callers for barcode options they do not use on this host.
namespace Camera.MAUI.ZXingHelper { internal static class NamespaceAnchor { } }
