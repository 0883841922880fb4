/*
 * Holds one asset's values; the required modifier forces ID and Title to be set at creation, while
 * description, images and settings stay optional.
 */
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Models
{
	public class Assets
	{
        public required string ID { get; set; }
        public required string Title { get; set; }
        public string Description { get; set; }
		public object Image {  get; set; }
		public string StitchesImage { get; set; }
        public ICollection<ISewableSetting> Settings { get; set; }
    }
}
