// Stand-in for FFImageLoading's CachedImage/SvgCachedImage: a MAUI Image with the placeholder
// property; loading and caching are left to MAUI's own image sources.
using System.ComponentModel;
using System.Globalization;

namespace FFImageLoading.Maui
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        /// <summary>What is shown while Source loads.</summary>
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
    }

    public class SvgCachedImage : CachedImage
    {
    }

    /// <summary>Turns a string into an image source: a web address or a file/resource name.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is not string text || string.IsNullOrWhiteSpace(text))
                return null;
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(text);
        }
    }
}

// Imported by callers without using a type of them.
namespace FFImageLoading { internal static class NamespaceAnchor { } }
namespace FFImageLoading.Extensions { internal static class NamespaceAnchor { } }
