using Newtonsoft.Json;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// Keeps the user's subscriptions (encrypted) and the last time the server was reached, so that
/// access can be checked offline. Login refuses after MaxOfflineDays offline days (see
/// VerifyLogin); from WarningOfflineDays on, a warning is raised once per login check.
/// </summary>
public class OfflineService : IOfflineService
{
    public const int MaxOfflineDays = 30;
    public const int WarningOfflineDays = MaxOfflineDays - 7;
    const string UserKey = "OfflineUser";
    const string LastOnlineKey = "LastOnlineTime";

    private readonly IPreferences _preferences;
    private readonly IDataStorageService _dataStorageService;
    private string _warningMessage;

    public OfflineService(IPreferences preferences, IDataStorageService dataStorageService)
    {
        _preferences = preferences;
        _dataStorageService = dataStorageService;
    }

    public Task UpdateUserSubscriptionsAsync(User user)
    {
        _dataStorageService.SetData(UserKey, JsonConvert.SerializeObject(user));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null when no user was stored or the stored value cannot be read.
    /// </summary>
    public Task<User> GetUserSubscriptionsAsync()
    {
        try
        {
            var json = _dataStorageService.GetData(UserKey);
            return Task.FromResult(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<User>(json));
        }
        catch (JsonException)
        {
            return Task.FromResult<User>(null);
        }
    }

    /// <summary>
    /// A connected check records now; the first unconnected check starts the count.
    /// </summary>
    public Task UpdateLastOnlineTime(bool connected)
    {
        if (connected || !_preferences.ContainsKey(LastOnlineKey))
            _preferences.Set(LastOnlineKey, DateTime.UtcNow.Ticks);
        return Task.CompletedTask;
    }

    public Task<int> GetOfflineDaysCount()
    {
        var lastOnline = new DateTime(_preferences.Get(LastOnlineKey, DateTime.UtcNow.Ticks), DateTimeKind.Utc);
        var days = Math.Max(0, (int)(DateTime.UtcNow - lastOnline).TotalDays);
        if (days >= WarningOfflineDays)
            _warningMessage = days >= MaxOfflineDays
                ? $"You have been offline for {days} days. Connect to the internet to continue."
                : $"You have been offline for {days} days. Connect to the internet within {MaxOfflineDays - days} days to keep your subscriptions.";
        return Task.FromResult(days);
    }

    public void ResetOfflineWarningFlag() => _warningMessage = null;

    public bool OfflineWarningNeedsDisplaying(out string msg)
    {
        msg = _warningMessage;
        return msg != null;
    }
}
