/*
 * Turns a bound image name into an image source string for the running platform. On WinUI it
 * appends ".png"; elsewhere the name passes through unchanged. Null, empty or non-string values
 * yield null.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class PlatformImageExtensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fillColor = value as string;

            // Returning null here keeps an empty name from turning into a bare ".png" on WinUI.
            if (string.IsNullOrEmpty(fillColor))
                return null;

            var device = DeviceInfo.Platform;
            // For example "needle" becomes "needle.png" on WinUI and stays "needle" on every other
            // platform.
            if (device == DevicePlatform.WinUI)
            {
                return fillColor + ".png";
            }

            return fillColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
