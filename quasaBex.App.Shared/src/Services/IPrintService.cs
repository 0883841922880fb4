/*
 * Declares printing of a MemoryStream, optionally with a window object, and capture of a
 * ScrollView into a stream.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Services
{
    public interface IPrintService
    {
        Task PrintDocument(MemoryStream stream);
        Task PrintDocument(MemoryStream stream, object window);
        Task<MemoryStream> CaptureScrollViewAsync(ScrollView scrollView);
    }
}
