using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// What is counted for one accessory (mat, blade or tool).
/// </summary>
public class AccessoryItem
{
    public int Usage { get; set; }
    public int Threshold { get; set; }
    public bool IsMuted { get; set; }
    public int ReminderCountdown { get; set; }
}

/// <summary>
/// Keeps the accessory counters as one JSON map in the app preferences, so every instance
/// (the views create their own) reads and writes the same data.
/// </summary>
public class AccessoryDataService : IAccessoryDataService
{
    const string PreferenceKey = "AccessoryData";

    internal static readonly string[] AccessoryKeys =
    {
        "12_12_standard", "12_24_standard", "24_24_standard",
        "12_12_fabric", "12_24_fabric", "24_24_fabric",
        "deepcut_blade", "basic_blade", "rotary_blade",
        "deboss_tool", "engraving_tool"
    };

    public Task SaveAccessoryData(Dictionary<string, AccessoryItem> accessoryData)
    {
        Preferences.Default.Set(PreferenceKey, JsonConvert.SerializeObject(accessoryData));
        return Task.CompletedTask;
    }

    public Task<Dictionary<string, AccessoryItem>> ReadAccessoryData()
    {
        var json = Preferences.Default.Get<string>(PreferenceKey, null);
        var data = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<Dictionary<string, AccessoryItem>>(json);
        return Task.FromResult(data ?? new Dictionary<string, AccessoryItem>());
    }

    public async Task InitializeAccessoryData()
    {
        var data = await ReadAccessoryData();
        foreach (var key in AccessoryKeys.Where(k => !data.ContainsKey(k)))
            data[key] = new AccessoryItem();
        await SaveAccessoryData(data);
    }

    async Task<AccessoryItem> Get(string key) => (await ReadAccessoryData()).TryGetValue(key, out var item) ? item : new AccessoryItem();

    async Task Change(string key, System.Action<AccessoryItem> change)
    {
        var data = await ReadAccessoryData();
        if (!data.TryGetValue(key, out var item))
            data[key] = item = new AccessoryItem();
        change(item);
        await SaveAccessoryData(data);
    }

    public async Task<bool> UpdateAccessoryUsage(string key, int incrementValue)
    {
        if (string.IsNullOrEmpty(key)) return false;
        await Change(key, i => i.Usage += incrementValue);
        return true;
    }

    public async Task<bool> ResetAccessoryUsage(string key, int resetValue)
    {
        if (string.IsNullOrEmpty(key)) return false;
        await Change(key, i => i.Usage = resetValue);
        return true;
    }

    public async Task<int> GetAccessoryUsage(string key) => (await Get(key)).Usage;
    public async Task<int> GetAccessoryThreshold(string key) => (await Get(key)).Threshold;
    public async Task<bool> GetAccessoryMuteState(string key) => (await Get(key)).IsMuted;
    public async Task<int> GetAccessoryReminderCountdown(string key) => (await Get(key)).ReminderCountdown;
    public Task SetAccessoryThreshold(string key, int threshold) => Change(key, i => i.Threshold = threshold);
    public Task SetAccessoryMuteState(string key, bool isMuted) => Change(key, i => i.IsMuted = isMuted);
    public Task SetAccessoryReminderCountdown(string key, int countdownValue) => Change(key, i => i.ReminderCountdown = countdownValue);

    /// <summary>
    /// One step per call (a completed cut), never below zero: at zero a reminder may show again.
    /// </summary>
    public Task DecreaseAccessoryReminderCountdown(string key) => Change(key, i => i.ReminderCountdown = System.Math.Max(0, i.ReminderCountdown - 1));
}

/// <summary>
/// Maps the tool a cut used (its ToolAttachment name, e.g. "Blade_45") to the accessory key
/// counted for it; null for a tool that is not counted (pen, none).
/// </summary>
public class AccessoryLookupService : IAccessoryLookupService
{
    static readonly Dictionary<string, string> Keys = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["Blade_45"] = "basic_blade",
        ["Blade_60"] = "deepcut_blade",
        ["Rotary"] = "rotary_blade",
        ["Deboss"] = "deboss_tool",
        ["Engrave"] = "engraving_tool",
    };

    public string GetAccessoryKey(string description)
        => description != null && Keys.TryGetValue(description.Trim(), out var key) ? key : null;
}
