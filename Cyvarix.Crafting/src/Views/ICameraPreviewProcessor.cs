/*
 * Receives a camera preview image together with its rotation in degrees.
 */
using SkiaSharp;

namespace Cyvarix.Crafting.Views
{
    public interface ICameraPreviewProcessor
    {
        void Process(SKImage bitmap, int rotationDegrees);
    }
}
