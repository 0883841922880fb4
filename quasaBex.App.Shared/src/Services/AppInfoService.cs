/*
 * Reports the app's full version string from MAUI AppInfo and a major.minor form built by
 * AppVersionHelper.
 */
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Helpers;

namespace quasaBex.App.Shared.Services
{
    public class AppInfoService : IAppInfoService
    {
        public string AppVersionMajorMinor => AppVersionHelper.GetAppVersionMajorMinor();
        public string AppVersion => AppInfo.VersionString;
    }
}
