/*
 * Declares one call that resizes image data, taking and returning raw bytes.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Services
{
    public interface IImageService
    {
        byte[] ResizeImage(byte[] imageData);
    }
}
