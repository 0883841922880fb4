/*
 * A SQLite-mapped technique record whose primary key ID is read from the JSON "identifier"
 * property, with fabric and machine relations kept in link tables.
 */
using SQLite;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Models;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models;

public class Technique
{
    [PrimaryKey]
    [JsonProperty(PropertyName = "identifier")]
    public string ID { get; set; }

    [NotNull]
    public string Name { get; set; }

    [Column("Desc")]
    [NotNull]
    public string Description { get; set; }

    [NotNull]
    public string Image { get; set; }

    public string FontIconName { get; set; }

    /// <summary>
    /// Properties marked [Ignore] are not table columns.
    /// </summary>
    [Ignore] public bool IsAdvanced { get; set; }

    [Ignore]
    public string Category { get; set; }

    /// <summary>
    /// While DataCache.IsImageUpdateNeeded is set, the image loads from the CDN URI; otherwise
    /// Image is combined with the local image folder path.
    /// </summary>
    [Ignore]
    public object ImagePath
    {
        get
        {
            if (DataCache.IsImageUpdateNeeded)
                return new UriImageSource { Uri = new Uri("https://images.cdn.example/" + Image) };
            return Path.Combine(Constants.SewingAssistantImageFolderPath, Image);
        }
    }

    /// <summary>
    /// Fabrics are linked through TechniqueDetails rows and machines through MachineTechnique rows.
    /// </summary>
    [ManyToMany(typeof(TechniqueDetails))] // Specify the many-to-many relationship
    public List<Fabric> Fabrics { get; set; }

    [ManyToMany(typeof(MachineTechnique))] // Specify the many-to-many relationship
    public List<Machine> Machines { get; set; }
}
