#if !WINDOWS
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services
{
    /// <summary>
    /// The printing of platforms without a print dialog here (the Windows one is under Platforms/Windows):
    /// the document is spooled as a PDF file into the app data folder "Printed". As on Windows, printing goes
    /// through the overload that takes a window, and capturing a scroll view is not supported.
    /// </summary>
    public class PrintService : IPrintService
    {
        public Task PrintDocument(MemoryStream stream) => throw new NotSupportedException();

        public Task<MemoryStream> CaptureScrollViewAsync(ScrollView scrollView) => throw new NotSupportedException();

        public async Task PrintDocument(MemoryStream inputStream, object window)
        {
            var folder = Path.Combine(FileSystem.AppDataDirectory, "Printed");
            Directory.CreateDirectory(folder);
            inputStream.Position = 0;
            using var file = File.Create(Path.Combine(folder, $"{DateTime.Now:yyyyMMddHHmmssfff}.pdf"));
            await inputStream.CopyToAsync(file);
        }
    }
}
#endif
