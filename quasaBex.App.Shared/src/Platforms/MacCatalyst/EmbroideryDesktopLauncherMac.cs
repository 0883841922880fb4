/*
 * Mac Catalyst implementation of the desktop launcher. The software counts as present when a fixed
 * application bundle directory exists. Launching opens that bundle as a file URL through the
 * shared UIApplication, and it returns separate results for a missing bundle, a false open result
 * and any exception.
 */
using System.IO;
using System.Threading.Tasks;

using Foundation;

using quasaBex.App.Shared.Services;

using UIKit;

namespace quasaBex.App.Shared.Platforms.MacCatalyst
{
    class EmbroideryDesktopLauncherMac : IEmbroideryDesktopLauncher
    {
        bool IEmbroideryDesktopLauncher.IsAvailableInPlatform => true;
        string App => @"/Applications/quasaBex Embroidery.app";

        bool IEmbroideryDesktopLauncher.IsSoftwarePresent()
        {
            return Directory.Exists(App);
        }

        async Task<IEmbroideryDesktopLauncher.Result> IEmbroideryDesktopLauncher.LaunchEmbroiderySoftware()
        {
            // The interface members are explicit, so the presence check has to be called through
            // an interface reference.
            var self = (IEmbroideryDesktopLauncher)this;
            var app = App;
            if (!self.IsSoftwarePresent())
            {
                return IEmbroideryDesktopLauncher.Result.FailedSoftwareNotFound;
            }

            try
            {
                var options = new UIApplicationOpenUrlOptions(new NSDictionary());
                var nsUrl = NSUrl.CreateFileUrl(app);
                if (await UIApplication.SharedApplication.OpenUrlAsync(nsUrl, options))
                {
                    return IEmbroideryDesktopLauncher.Result.Success;
                }
            }
            catch
            {
            }

            return IEmbroideryDesktopLauncher.Result.FailedCouldntLaunch;
        }
    }
}
