/*
 * Decides once, when the class is first used, whether a marker file named
 * use-qa-download-softwarehelp.txt exists, and exposes that answer as DownloadQA for the rest of
 * the process.
 */
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Path = System.IO.Path;

namespace quasaBex.App.Shared.Services
{
    static class DownloadQAService
    {
        static DownloadQAService()
        {
            DownloadQA = File.Exists(Path);
        }

        static string Filename => "use-qa-download-softwarehelp.txt";
        static string Path => System.IO.Path.Combine(folder, Filename);
        /// <summary>
        /// Mac Catalyst looks in the user's Downloads folder, Windows in the app data folder, and
        /// any other platform in local application data.
        /// </summary>
        static string folder => DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) 
            ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
            : DeviceInfo.Platform.Equals(DevicePlatform.WinUI)
                ? Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory
                : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        internal static bool DownloadQA { get; private set; }

    }
}
