using System.IO;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Abstraction for OS printing dialogs. UWP uses PrintDocument/Xps; MAUI platforms can
/// implement via their native printing APIs (e.g. PrintManager on Android).
/// </summary>
public interface IPrintService
{
    /// <summary>
    /// materialSize is a string here, separate from the millimetre hint set through
    /// SetPrintingPaperSizeHint.
    /// </summary>
    Task Print(Stream inputStream, string fileName, string jobName, string materialSize);

    /// <summary>
    /// Same inputs as Print plus a platform object typed as object, which the implementation must
    /// cast back.
    /// </summary>
    Task PrintForWindows(Stream inputStream, string fileName, string jobName, string materialSize, object platformSpecificInput);

    // Input params are in millimeters and optional margins
    void SetPrintingPaperSizeHint(float widthInMm, float heightInMm, (float top, float bottom, float left, float right)? marginInMm = null);
}
