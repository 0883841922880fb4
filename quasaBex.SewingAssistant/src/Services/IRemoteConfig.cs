using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.Services
{
    /// <summary>
    /// The remote config service interface
    /// </summary>
    public interface IRemoteConfig
    {
        /// <summary>
        /// Initialize the remote config service
        /// Set fetchAndActivate to activate remote values
        /// </summary>
        /// <param name="fetchAndActivate">if true, the remote values are retrieved and activated to use</param>
        Task InitializeAsync(bool fetchAndActivate = true);

        /// <summary>
        /// Call InitializeAsync first, so values read here reflect fetched settings rather than
        /// defaults.
        /// </summary>
        string GetString(string key);
    }
}
