namespace quasaBex.SewingAssistant.Services;

/// <summary>
/// Represents a remote configuration that has been deployed with the app itself
/// and as such, is not really "remote" -how ironic! Call it "StaticConfig" then...
/// </summary>
public class RemoteConfigStatic : IRemoteConfig
{
	/// <summary>
	/// Content ships inside the app, so there is nothing to fetch; the flag is ignored and the task
	/// is already complete.
	/// </summary>
	Task IRemoteConfig.InitializeAsync(bool fetchAndActive)
	{
		return Task.CompletedTask;
	}

	string IRemoteConfig.GetString(string key)
	{
		// Unknown keys come back as an empty string, never null, so callers test with
		// IsNullOrEmpty.
		return RemoteConfigFallback.Lookup(key);
	}
}
