/*
 * A bindable tab item whose selection state raises change notifications and whose image source
 * depends on where the image lives.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.SewingAssistant.Models;

public partial class TabModel : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public IsSelected property with change notification from this field.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public required int Position { get; set; }

    public required string TabName { get; set; }
    public string ID { get; set; }

    public string TabLabel { get; set; } = string.Empty;

    public string TabImage { get; set; } = string.Empty;

    /// <summary>
    /// IsLocalImage, which defaults to true, returns TabImage unchanged. Otherwise
    /// IsImageUpdateNeeded picks the CDN URI, and if it is false the local image folder path is
    /// used.
    /// </summary>
    public object TabImagePath
    {
        get
        {
            if (IsLocalImage)
                return TabImage;
            if (DataCache.IsImageUpdateNeeded)
                return new UriImageSource { Uri = new Uri("https://images.cdn.example/" + TabImage) };
            return Path.Combine(Constants.SewingAssistantImageFolderPath, TabImage);
        }
    }

    public bool IsLocalImage { get; set; } = true;
}
