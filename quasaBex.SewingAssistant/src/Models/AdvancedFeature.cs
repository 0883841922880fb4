/*
 * Holds one advanced feature as a SQLite row and a JSON record, linked to machines through
 * MachineAdvancedFeature. Its image and thumbnail paths are not stored. On each read they resolve
 * to a remote UriImageSource while DataCache.IsImageUpdateNeeded is set, and to a path in the
 * local image folder otherwise.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models
{
    public class AdvancedFeature
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "identifier")]
        public string ID { get; set; }

        [NotNull]
        public string Name { get; set; }

        /// <summary>
        /// Mapped to the column Desc. Unlike Accessory, the JSON "step" field goes to Steps here,
        /// not to Description.
        /// </summary>
        [Column("Desc")]
        public string Description { get; set; }

        /// <summary>
        /// Filled from the JSON "step" field.
        /// </summary>
        [JsonProperty(PropertyName = "step")]
        public string Steps { get; set; }

        public string Video { get; set; }

        public string Thumbnail { get; set; }

        public string Image { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Left out of the table. The branch is taken on every get, so the same object can yield a
        /// remote source or a local path depending on the current flag.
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
        /// Mirrors ImagePath for the thumbnail file name.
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
        [ManyToMany(typeof(MachineAdvancedFeature))]
        public List<Machine> Machines { get; set; }
    }
}
