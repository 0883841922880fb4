/*
 * Per-language instructions, accessory setting and media for one technique on one fabric; each row
 * is also the link row for Technique.Fabrics.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models;

public class TechniqueDetails
{
    [ForeignKey(typeof(Technique))]
    public string TechniqueID { get; set; }
    [ForeignKey(typeof(Fabric))]
    public string FabricID { get; set; }
    public string LanguageCode { get; set; }

    public string Steps { get; set; }

    public string AccessorySetting { get; set; }

    public string Video { get; set; }
    public string Thumbnail { get; set; }

    public string ImageList { get; set; }

    /// <summary>
    /// Follows the same rule as Technique.ImagePath: the CDN URI while IsImageUpdateNeeded is set,
    /// the local file path otherwise.
    /// </summary>
    [Ignore]
    public object ThumbnailPath
    {
        get
        {
            if (DataCache.IsImageUpdateNeeded)
                return new UriImageSource { Uri = new Uri("https://images.cdn.example/" + Thumbnail) };
            return Path.Combine(Constants.SewingAssistantImageFolderPath, Thumbnail);
        }
    }
}
