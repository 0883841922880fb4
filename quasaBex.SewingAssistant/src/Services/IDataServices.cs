/*
 * Declares PDF download for a machine, a local file check, and a downloading flag.
 */
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services;

public interface IDataServices
{
    Task<int> FetchPdfAsync(string MachineID, string DownloadUrl);
    bool IsPdfFileExist(string fileName);
    bool IsPdfDownloading { set; get; }
}
