/*
 * ResizeImage returns the very array it receives, with no resizing.
 */
namespace quasaBex.App.Shared.Services
{
    public class ImageService : IImageService
    {
        public byte[] ResizeImage(byte[] imageData)
        {
            return imageData;
        }
    }
}
