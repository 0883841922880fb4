#if !WINDOWS
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Services
{
    /// <summary>
    /// The printing of platforms without a print dialog here (the Windows piece is under
    /// Platforms/Windows): a job's PDF is spooled as a file into the app data folder "Printed".
    /// </summary>
    public partial class PrintService : IPrintService
    {
        (float widthInMm, float heightInMm) _paperSize;

        public string LastPrintedFile { get; private set; }

        public async Task Print(Stream inputStream, string fileName, string jobName, string materialSize)
        {
            var folder = Path.Combine(FileSystem.AppDataDirectory, "Printed");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(string.IsNullOrEmpty(fileName) ? jobName : fileName));
            inputStream.Position = 0;
            using (var file = File.Create(path))
                await inputStream.CopyToAsync(file);
            LastPrintedFile = path;
        }

        public Task PrintForWindows(Stream inputStream, string fileName, string jobName, string materialSize, object platformSpecificInput)
            => throw new PlatformNotSupportedException();

        public void SetPrintingPaperSizeHint(float widthInMm, float heightInMm, (float top, float bottom, float left, float right)? marginInMm = null)
            => _paperSize = (widthInMm, heightInMm);
    }
}
#endif
