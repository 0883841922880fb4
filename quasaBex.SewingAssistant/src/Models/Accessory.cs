/*
 * Holds one accessory as both a row in the local SQLite store and a record read from JSON, and
 * links it to machines through the MachineAccessory join table. The two path properties are left
 * out of the table and choose an image source each time they are read. While
 * DataCache.IsImageUpdateNeeded is set, they return a remote UriImageSource built from the stored
 * file name. Otherwise they return a path under the local image folder.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace quasaBex.SewingAssistant.Models
{
    public partial class Accessory : ObservableObject, ISewingResource
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "identifier")]
        public string ID { get; set; }

        [NotNull]
        public string Name { get; set; }

        /// <summary>
        /// Stored in a column named Desc and filled from the JSON "step" field. In the other models
        /// "step" fills Steps instead.
        /// </summary>
        [NotNull]
        [Column("Desc")]
        [JsonProperty(PropertyName = "step")]
        public string Description { get; set; }

        [NotNull]
        public string Image { get; set; }

        public string Thumbnail { get; set; }

        /// <summary>
        /// Typed as object so a binding can receive either a UriImageSource or a plain string path,
        /// depending on the flag at the moment of the read.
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
        /// Same choice as ImagePath, but built from Thumbnail, which is not marked NotNull.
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
        [ManyToMany(typeof(MachineAccessory))]
        public List<Machine> Machines { get; set; }

        /// <summary>
        /// The toolkit generates a public IsSelected property from this field, and setting it
        /// raises PropertyChanged for list selection.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;
    }
}
