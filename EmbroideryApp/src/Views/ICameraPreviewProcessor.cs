/*
 * Handles one camera preview image together with its rotation in degrees.
 */
using quasaBex.App.Shared.Camera;

namespace EmbroideryApp.Views;

public interface ICameraPreviewProcessor
{
    void Process(SkiaSharp.SKImage bitmap, int rotationDegrees);
}
