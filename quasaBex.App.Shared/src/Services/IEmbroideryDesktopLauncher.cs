using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    /// <summary>
    /// Platform hook for opening desktop embroidery software from the app.
    /// </summary>
    public interface IEmbroideryDesktopLauncher
    {
        /// <summary>
        /// Callers switch on these to choose which message to show the user.
        /// </summary>
        public enum Result
        {
            Success,
            FailedSoftwareNotFound,
            FailedCouldntLaunch,
            NotImplemented,
            // Names the home page switches on.
            OkSoftwareLaunched = Success,
            AppNotInstalled = FailedSoftwareNotFound,
            FeatureUnsupported = NotImplemented,
            StoreNoLongerAvailable
        }

        /// <summary>
        /// Failures come back as Result values instead of exceptions, and NotImplemented is
        /// returned where the platform has no launcher.
        /// </summary>
        Task<Result> LaunchEmbroiderySoftware();

        /// <summary>
        /// If the app platform supports launching embroidery software.
        /// 
        /// Always false on some platforms (e.g. iPadOS)
        /// Only relevant for embroidery machines.
        /// </summary>
        bool IsAvailableInPlatform
        {
            get;
        }

        /// <summary>
        /// If the embroidery software is actually installed.
        /// 
        /// If platform does not support it (see <see cref="IsAvailableInPlatform"/>),
        /// then receiving false means there are not conflicting softwares installed.
        /// </summary>
        bool IsSoftwarePresent();
    }
}
