/*
 * Holds one fabric as a SQLite row and a JSON record. It is linked many-to-many to techniques
 * through TechniqueDetails and to machines through MachineFabric. ImagePath is computed at read
 * time: a remote UriImageSource while DataCache.IsImageUpdateNeeded is set, otherwise a path in
 * the local image folder.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models
{
    public class Fabric
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "identifier")]
        public string ID { get; set; }

        [NotNull]
        public string Name { get; set; }

        /// <summary>
        /// Named Desc directly, with no Column mapping, so the column carries the same name.
        /// </summary>
        [NotNull]
        public string Desc { get; set; }

        /// <summary>
        /// Filled from the JSON "step" field.
        /// </summary>
        [JsonProperty(PropertyName = "step")]
        public string Steps { get; set; }

        [NotNull]
        public string Image { get; set; }

        /// <summary>
        /// Nullable, so a fabric may have no sort position.
        /// </summary>
        public int? SortName { get; set; }

        /// <summary>
        /// Not stored. The flag is checked on each read to decide between a remote image source and
        /// a local file path.
        /// </summary>
        [Ignore()]
        public object ImagePath
        {
            get
            {
                if (DataCache.IsImageUpdateNeeded)
                    return new UriImageSource()
                    {
                        Uri = new Uri($"https://images.example/{this.Image}")
                    };
                else
                    return Path.Combine(Constants.SewingAssistantImageFolderPath, this.Image);
            }
        }

        /// <summary>
        /// <para>More information about many-to-many relationships <see href="https://bitbucket.org/twincoders/sqlite-net-extensions/wiki/ManyToMany">here</see></para>
        /// </summary>
        [ManyToMany(typeof(TechniqueDetails))]
        public List<Technique> Techniques { get; set; }

        /// <summary>
        /// <para>More information about many-to-many relationships <see href="https://bitbucket.org/twincoders/sqlite-net-extensions/wiki/ManyToMany">here</see></para>
        /// </summary>
        [ManyToMany(typeof(MachineFabric))]
        public List<Machine> Machines { get; set; }
    }
}
