/*
 * Machine record implementing IProjectReaderMachine; ImagePath is recomputed on every read and
 * turns the stored Image name into an image source.
 */
using quasaBex.SewingAssistant;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Models
{
	public class SendMachine : IProjectReaderMachine
	{
		public string ID { get; set; }
		public string Manufacturer { get; set; }
		public string Name { get; set; }
		public string Nickname { get; set; }
		public string ClientID { get; set; }
		public string Image { get; set; }
        public object ImagePath
        {
            get
            {
                // While DataCache.IsImageUpdateNeeded is true, the getter returns a UriImageSource
                // that appends Image to a remote base address.
                if (DataCache.IsImageUpdateNeeded)
                    return new UriImageSource
                    {
                        Uri = new Uri("https://images.example/" + Image)
                    };

                // Otherwise it returns a plain string path under
                // Constants.SewingAssistantImageFolderPath, so consumers must accept either type.
                return Path.Combine(Constants.SewingAssistantImageFolderPath, Image);
            }
        }
    }
}
