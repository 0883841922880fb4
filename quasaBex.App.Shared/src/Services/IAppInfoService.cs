/*
 * Declares read-only access to the app's full and major.minor version strings.
 */
namespace quasaBex.App.Shared.Services
{
    public interface IAppInfoService
    {
        string AppVersionMajorMinor
        {
            get;
        }

        string AppVersion
        {
            get;
        }
    }
}
