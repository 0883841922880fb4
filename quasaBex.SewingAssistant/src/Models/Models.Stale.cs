// Older copies of Fabric, Accessory and Technique that stood in Models.cs; Fabric.cs, Accessory.cs and Technique.cs
// are built instead (this file is left out of the build).
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models
{
  /// <summary>
  /// A fabric table row, also read from JSON, where "identifier" fills ID and "step" fills Steps.
  /// </summary>
  public class Fabric
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }
    [NotNull]
    [JsonProperty("step")]
    public string Steps { get; set; }
    public string Image { get; set; }
    public string AdditionalImages { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Always resolves to the local folder and never uses the remote branch, so the file has to
    /// exist on the device.
    /// </summary>
    [Ignore]
    public string ImagePath => Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    #endregion

    /// <summary>
    /// Filled through the MachineFabric link table when SQLite-Net Extensions loads children, not
    /// by a plain query.
    /// </summary>
    [ManyToMany(typeof(MachineFabric))]
    public List<Machine> Machines { get; set; }
  }

  /// <summary>
  /// Accessory row. JSON "stock_code" fills StockCode.
  /// </summary>
  public class Accessory
  {
    #region Database
    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }
    [NotNull]
    public string Description { get; set; }
    [NotNull]
    public int Quantity { get; set; }
    [JsonProperty("stock_code")]
    public string StockCode { get; set; }
    [NotNull]
    public string Image { get; set; }
    public string ThumbnailImage { get; set; }

    #endregion

    #region Source Image
    /// <summary>
    /// While DataCache.IsImageUpdateNeeded is set, the image comes from the cloud URL, otherwise
    /// from the local folder. The result is either an image source or a path string, hence object.
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"{Constants.ImageUrlCloudFormat}{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    /// <summary>
    /// Same switch for the thumbnail. A null ThumbnailImage makes Path.Combine throw on the local
    /// branch.
    /// </summary>
    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"{Constants.ImageUrlCloudFormat}{this.ThumbnailImage}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.ThumbnailImage);

    #endregion

    [ManyToMany(typeof(MachineAccessory))]
    public List<Machine> Machines { get; set; }
  }

  /// <summary>
  /// Technique row. Here JSON "step" fills Description, while in Fabric it fills Steps.
  /// </summary>
  public class Technique
  {
    #region Database

    [PrimaryKey]
    [JsonProperty("identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }
    [NotNull]
    [JsonProperty("step")]
    public string Description { get; set; }
    [NotNull]
    public string Image { get; set; }
    public string Thumbnail { get; set; }

    #endregion

    #region Source Image

    /// <summary>
    /// Cloud URL while DataCache.IsImageUpdateNeeded is set, local path otherwise, as in Accessory.
    /// </summary>
    [Ignore]
    public object ImagePath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"{Constants.ImageUrlCloudFormat}{this.Image}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);

    [Ignore]
    public object ThumbnailPath => DataCache.IsImageUpdateNeeded
      ? new UriImageSource { Uri = new Uri($"{Constants.ImageUrlCloudFormat}{this.Thumbnail}") }
      : Path.Combine(Constants.SewingAssistantImageFolderPath, this.Thumbnail);

    #endregion

    [ManyToMany(typeof(MachineTechnique))]
    public List<Machine> Machines { get; set; }
  }
}
