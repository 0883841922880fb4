namespace quasaBex.App.Shared.Utility;

/// <summary>
/// Display size in device-independent units, and the viewport class the layouts switch on.
/// </summary>
public static class DisplayUtility
{
    public static double PixelsToDp(double pixels)
    {
        var density = DeviceDisplay.Current.MainDisplayInfo.Density;
        return density > 0 ? pixels / density : pixels;
    }

    public static double HeightInCurrentOrientationInDps => PixelsToDp(DeviceDisplay.Current.MainDisplayInfo.Height);

    /// <summary>
    /// Same boundaries as OnViewportExtension: the portrait width (or landscape height) in dp,
    /// up to 600 Compact, up to 840 Medium, above that Extended.
    /// </summary>
    public static ViewportSize ViewportSize
    {
        get
        {
            var info = DeviceDisplay.Current.MainDisplayInfo;
            var size = PixelsToDp(info.Orientation == DisplayOrientation.Portrait ? info.Width : info.Height);
            return size < 601 ? ViewportSize.Compact : size < 841 ? ViewportSize.Medium : ViewportSize.Extended;
        }
    }
}
