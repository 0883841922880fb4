using Microsoft.Maui.Devices;
using System;
using System.IO;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// This service exposes a global variable that indicates whether the app should
/// download binaries from QA instead of the usual production location.
/// </summary>
static class DownloadQAService
{
    static DownloadQAService()
    {
        // Read once when the class is first used, so creating or removing the marker file only
        // takes effect after a restart.
        DownloadQA = File.Exists(Path);
    }

    private static string Filename => "use-qa-download-softwarehelp.txt";
    private static string Path
    {
        get
        {
            string folder;
            // Mac Catalyst looks in the user's Downloads folder, WinUI in the app data folder, and
            // every other platform in local application data.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            }
            else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                folder = FileSystem.Current.AppDataDirectory;
            }
            else
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            return System.IO.Path.Combine(folder, Filename);
        }
    }
    /// <summary>
    /// When true, indicates that the app should download QA binaries instead of
    /// production binaries.
    /// </summary>
    internal static bool DownloadQA { get; private set; }
}
