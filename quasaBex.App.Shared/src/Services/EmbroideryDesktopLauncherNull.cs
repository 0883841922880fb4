/*
 * Stands in where no embroidery software can be launched: presence and platform availability both
 * report false, and a launch completes at once with NotImplemented.
 */
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
	class EmbroideryDesktopLauncherNull : IEmbroideryDesktopLauncher
	{
		bool IEmbroideryDesktopLauncher.IsSoftwarePresent()
		{
			return false;
		}

		bool IEmbroideryDesktopLauncher.IsAvailableInPlatform => false;

		Task<IEmbroideryDesktopLauncher.Result> IEmbroideryDesktopLauncher.LaunchEmbroiderySoftware()
		{
			return Task.FromResult(IEmbroideryDesktopLauncher.Result.NotImplemented);
		}
	}
}
