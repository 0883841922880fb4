/*
 * Turns an image resource name into an ImageSource, both for bindings and for code through static
 * helpers. Convert takes the name from the parameter, or reads it from the bound object through a
 * Binding parameter's Path. It resolves only names ending in .svg, using the
 * LoadSvgImageFromResourceName hook when one is assigned and otherwise an embedded resource on
 * Android or iOS. PNG names go through ImageSourceFromPngResourceName instead.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Reflection;
using System.Globalization;
using Microsoft.Maui.Devices;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui;
using Svg.Skia;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;

namespace EmbroideryApp.Converters;

public class ImageNameToImageSourceConverter : IValueConverter
{
    /// <summary>
    /// This is an optional SVG loader assigned from outside; when it is null, Convert falls back to
    /// the platform-gated resource lookup.
    /// </summary>
    public static Func<string, ImageSource> LoadSvgImageFromResourceName;

    static void OnAndroidOrIOS(Action action)
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
        {
            action.Invoke();
        }
    }

    static void OnWindows(Action action)
    {
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            action.Invoke();
        }
    }

    public static ImageSource ImageSourceFromPngResourceName(string resourceName)
    {
        var assembly = new ImageNameToImageSourceConverter().GetType().Assembly;


        // Resource ids carry namespace prefixes, so names are matched by case-insensitive suffix
        // and the first hit wins; no match returns null.
        var resourceIds = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceName, StringComparison.InvariantCultureIgnoreCase));
        if (resourceIds.Any())
        {
            return ImageSource.FromResource(resourceIds.First(), assembly);
        }
        return null;
    }

    public static ImageSource ImageSourceFromSvgResourceName(string resourceName)
    {
        var converter = new ImageNameToImageSourceConverter();
        // The name is passed as both value and parameter because Convert reads the name from the
        // parameter.
        return converter.Convert(resourceName, null, resourceName ,System.Globalization.CultureInfo.InvariantCulture) as ImageSource;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ImageSource source = null;

        Binding binding = parameter as Binding;

        if (binding != null)
        {
            try
            {
                // This reads the property named by the binding's path. A null value or a missing
                // property throws, the catch leaves parameter as the Binding, and no image
                // results.
                parameter = value.GetType()
                             .GetProperty(binding.Path)
                             .GetValue(value, null);
            }
            catch { }
        }
        if (parameter is string)
        {
            var imageName = (string)parameter;

            // Names without a .svg ending, in any letter case, yield null.
            if (imageName.ToLowerInvariant().EndsWith(".svg"))
            {
                try
                {
                    if (LoadSvgImageFromResourceName != null)
                    {
                        source = LoadSvgImageFromResourceName(imageName);
                    }
                    else
                    {
                        OnAndroidOrIOS(() => {

                            source = ImageSource.FromResource(imageName, (Assembly)null);
                              
                        });
                    }
                }
                catch { }
            }
        }
        return source;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

}
