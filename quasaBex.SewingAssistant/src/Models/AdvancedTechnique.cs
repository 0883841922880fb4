/*
 * Holds one advanced technique as a SQLite row and a JSON record, linked to machines through
 * MachineAdvancedTechnique. It matches AdvancedFeature and adds a font icon name. ImagePath and
 * ThumbnailPath are computed, not stored. They give a remote UriImageSource while
 * DataCache.IsImageUpdateNeeded is set, and otherwise a path combined with the local image folder.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models
{
    public class AdvancedTechnique
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "identifier")]
        public string ID { get; set; }

        [NotNull]
        public string Name { get; set; }

        /// <summary>
        /// Column name Desc, matching the column the repositories' SQL selects for localised
        /// descriptions.
        /// </summary>
        [Column("Desc")]
        public string Description { get; set; }

        /// <summary>
        /// The JSON "step" field lands here.
        /// </summary>
        [JsonProperty(PropertyName = "step")]
        public string Steps { get; set; }

        public string Video { get; set; }

        public string Thumbnail { get; set; }

        public string Image { get; set; }

        public string FontIconName { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Object return lets the view bind a UriImageSource or a string path interchangeably.
        /// </summary>
        [Ignore()]
        public object ImagePath
        {
            get
            {
                if (DataCache.IsImageUpdateNeeded)
                    return new UriImageSource
                    {
                        Uri = new Uri($"https://images.example/{this.Image}")
                    };
                else
                    return Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);
            }
        }

        /// <summary>
        /// Same selection as ImagePath, applied to Thumbnail.
        /// </summary>
        [Ignore()]
        public object ThumbnailPath
        {
            get
            {
                if (DataCache.IsImageUpdateNeeded)
                    return new UriImageSource
                    {
                        Uri = new Uri($"https://images.example/{this.Thumbnail}")
                    };
                else
                    return Path.Combine(Constants.SewingAssistantImageFolderPath, this.Thumbnail);
            }
        }

        /// <summary>
        /// <para>More information about many-to-many relationships <see href="https://bitbucket.org/twincoders/sqlite-net-extensions/wiki/ManyToMany">here</see></para>
        /// </summary>
        [ManyToMany(typeof(MachineAdvancedTechnique))]
        public List<Machine> Machines { get; set; }
    }
}
