/*
 * Reduces the app's version string to major.minor and uses "0" for any missing part, so "2.5.1"
 * gives "2.5" and "3" gives "3.0".
 */
using Microsoft.Maui.ApplicationModel;


namespace quasaBex.App.Shared.Helpers;

public static class AppVersionHelper
{
    public static string GetAppVersionMajorMinor()
    {
        var versionParts = AppInfo.VersionString.Split('.');
        var major = versionParts.ElementAtOrDefault(0) ?? "0";
        var minor = versionParts.ElementAtOrDefault(1) ?? "0";
        return $"{major}.{minor}";

    }

}
