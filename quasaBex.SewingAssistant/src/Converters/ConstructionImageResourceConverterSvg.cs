using System.Globalization;

namespace quasaBex.SewingAssistant.Converters;

/// <summary>
/// Turns a lesson image name into its image, as the models' ImagePath does: from the image host while the local
/// image cache is out of date, else from the cache folder. A full web address is loaded as it is.
/// </summary>
public class ConstructionImageResourceConverterSvg : BaseOneWayValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is not string name || name.Length == 0 ? null
        : Uri.TryCreate(name, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? ImageSource.FromUri(uri)
        : DataCache.IsImageUpdateNeeded ? ImageSource.FromUri(new Uri(Constants.ImageUrlCloudFormat + name))
        : ImageSource.FromFile(Path.Combine(Constants.SewingAssistantImageFolderPath, name));
}
