/*
 * Stores accessory records in a string-keyed dictionary of AccessoryItem values. It offers per-key
 * access to the usage count, the alert threshold, the mute state and a reminder countdown.
 * SaveAccessoryData and ReadAccessoryData move the whole dictionary at once, while the other
 * members read or change one key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IAccessoryDataService
{
    Task SaveAccessoryData(Dictionary<string, AccessoryItem> accessoryData);
    Task<Dictionary<string, AccessoryItem>> ReadAccessoryData();
    Task<bool> UpdateAccessoryUsage(string key, int incrementValue);
    Task<bool> ResetAccessoryUsage(string key, int resetValue);
    Task InitializeAccessoryData();
    Task<int> GetAccessoryUsage(string key);
    Task<int> GetAccessoryThreshold(string key);
    Task<bool> GetAccessoryMuteState(string key);
    Task SetAccessoryThreshold(string key, int threshold);
    Task SetAccessoryMuteState(string key, bool isMuted);
    Task SetAccessoryReminderCountdown(string key, int countdownValue);
    Task DecreaseAccessoryReminderCountdown(string key);
    Task<int> GetAccessoryReminderCountdown(string key);
}
