// Stand-in for ZXing.Net.Maui's camera barcode reader. This host has no camera: unless the environment variable
// QUAVIZO_CAMERA_IMAGE names a picture file, no frame is ever read and BarcodesDetected fires only when
// OnBarcodesDetected is called. With it, the camera shows that picture: while the view is loaded, its frames (a few a
// second) are decoded with ZXing.Net while detecting, and the codes found are raised as BarcodesDetected.
using SkiaSharp;
using ZXing;

namespace ZXing.Net.Maui
{
    public enum CameraLocation { Rear, Front }

    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;
        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;
        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty IsDetectingProperty = BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true);
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(CameraBarcodeReaderView), false);
        public static readonly BindableProperty CameraLocationProperty = BindableProperty.Create(nameof(CameraLocation), typeof(CameraLocation), typeof(CameraBarcodeReaderView), CameraLocation.Rear);

        public bool IsDetecting { get => (bool)GetValue(IsDetectingProperty); set => SetValue(IsDetectingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public CameraLocation CameraLocation { get => (CameraLocation)GetValue(CameraLocationProperty); set => SetValue(CameraLocationProperty, value); }

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        /// <summary>The picture the camera shows (QUAVIZO_CAMERA_IMAGE), or null.</summary>
        readonly string _picture = Environment.GetEnvironmentVariable("QUAVIZO_CAMERA_IMAGE");
        CancellationTokenSource _camera;

        public CameraBarcodeReaderView()
        {
            if (!File.Exists(_picture)) return;
            Loaded += (_, _) =>
            {
                _camera?.Cancel();
                _camera = new CancellationTokenSource();
                _ = ReadFramesAsync(_camera.Token);
            };
            Unloaded += (_, _) => _camera?.Cancel();
        }

        // As the camera's frame thread: each frame read while detecting, codes found raised from here.
        async Task ReadFramesAsync(CancellationToken stop)
        {
            var reader = new BarcodeReaderGeneric();
            while (!stop.IsCancellationRequested)
            {
                try { await Task.Delay(200, stop); }
                catch (OperationCanceledException) { return; }
                if (!IsDetecting) continue;
                using var frame = SKBitmap.Decode(_picture);
                if (frame == null) continue;
                var format = frame.ColorType == SKColorType.Rgba8888 ? RGBLuminanceSource.BitmapFormat.RGBA32 : RGBLuminanceSource.BitmapFormat.BGRA32;
                var codes = reader.DecodeMultiple(new RGBLuminanceSource(frame.Bytes, frame.Width, frame.Height, format));
                if (codes?.Length > 0)
                    OnBarcodesDetected(new BarcodeDetectionEventArgs(codes.Select(c => new BarcodeResult(c.Text)).ToArray()));
            }
        }

        /// <summary>Called by the camera when it has read codes; ignored while detection is off.</summary>
        protected virtual void OnBarcodesDetected(BarcodeDetectionEventArgs e)
        {
            if (IsDetecting)
                BarcodesDetected?.Invoke(this, e);
        }
    }
}
