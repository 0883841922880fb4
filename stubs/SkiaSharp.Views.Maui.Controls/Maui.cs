// Stand-in for SkiaSharp.Views.Maui (SkiaSharp.Views.Maui.Core): paint and touch event arguments and the
// colour conversion the callers use.
namespace SkiaSharp.Views.Maui
{
	public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
	{
		public SKSurface Surface { get; } = surface;
		public SKImageInfo Info { get; } = info;
	}

	public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited, WheelChanged }
	public enum SKTouchDeviceType { Touch, Mouse, Pen }
	public enum SKMouseButton { Unknown, Left, Middle, Right }

	public class SKTouchEventArgs(long id, SKTouchAction type, SKMouseButton mouseButton, SKTouchDeviceType deviceType,
		SKPoint location, bool inContact) : EventArgs
	{
		public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
			: this(id, type, SKMouseButton.Left, SKTouchDeviceType.Touch, location, inContact) { }

		public bool Handled { get; set; }
		public long Id { get; } = id;
		public SKTouchAction ActionType { get; } = type;
		public SKTouchDeviceType DeviceType { get; } = deviceType;
		public SKMouseButton MouseButton { get; } = mouseButton;
		public SKPoint Location { get; } = location;
		public bool InContact { get; } = inContact;
	}

	public static class Extensions
	{
		public static SKColor ToSKColor(this Color color) =>
			new((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * 255));
	}
}

namespace SkiaSharp.Views.Maui.Core { internal static class NamespaceAnchor { } }
