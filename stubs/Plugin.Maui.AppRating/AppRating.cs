// Stand-in for Plugin.Maui.AppRating. There is no app store on this host: a rating request is
// only recorded; no rating dialog is shown and no rating is ever reported as given.
namespace Plugin.Maui.AppRating
{
    public interface IAppRating
    {
        /// <summary>Asks the store to show its rating dialog.</summary>
        Task PerformInAppRateAsync(bool isTestOrDebugMode = false);
    }

    public class AppRating : IAppRating
    {
        public static IAppRating Default { get; } = new AppRating();

        /// <summary>How many times a rating was asked for.</summary>
        public int RequestCount { get; private set; }

        public Task PerformInAppRateAsync(bool isTestOrDebugMode = false)
        {
            RequestCount++;
            Console.WriteLine("AppRating: in-app rating requested (no store on this host)");
            return Task.CompletedTask;
        }
    }
}

// Imported by callers without using a type of them.
namespace Plugin.Maui.AppRating.Enum { internal static class NamespaceAnchor { } }
namespace Plugin.Maui.AppRating.Interfaces { internal static class NamespaceAnchor { } }
namespace Plugin.Maui.AppRating.Helpers { internal static class NamespaceAnchor { } }
