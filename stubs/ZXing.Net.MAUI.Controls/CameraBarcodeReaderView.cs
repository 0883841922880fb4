// Stand-in for ZXing.Net.Maui's camera barcode reader. This host has no camera, so no frame is
// ever read and BarcodesDetected fires only when OnBarcodesDetected is called.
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

        /// <summary>Called by the camera when it has read codes; ignored while detection is off.</summary>
        protected virtual void OnBarcodesDetected(BarcodeDetectionEventArgs e)
        {
            if (IsDetecting)
                BarcodesDetected?.Invoke(this, e);
        }
    }
}
