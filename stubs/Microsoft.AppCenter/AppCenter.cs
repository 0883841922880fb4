// Stand-in for App Center crash reporting and analytics: nothing is sent anywhere; each report
// is kept in memory for the running process and written to the console.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            Console.WriteLine($"AppCenter: started with {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        static readonly List<Exception> _reported = new();

        /// <summary>Errors reported so far in this process.</summary>
        public static IReadOnlyList<Exception> Reported { get { lock (_reported) return _reported.ToList(); } }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (_reported) _reported.Add(exception);
            Console.Error.WriteLine($"AppCenter crash report: {exception}" +
                (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.WriteLine($"AppCenter event: {name}" +
                (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
    }
}
