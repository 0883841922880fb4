using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;

namespace Cyvarix.Crafting;

/// <summary>
/// Whether a function may be offered: by the user's subscription features (as kept offline after
/// the last sign-in) or by the device's region (a comma separated list of region codes in the
/// remote configuration). Without the app's services, a user or a list, nothing is allowed.
/// </summary>
public static class AllowFunction
{
    static IServiceProvider Services => IPlatformApplication.Current?.Services ?? Application.Current?.Handler?.MauiContext?.Services;

    public static async Task<bool> AllowBySubscriptionOnly(string feature)
    {
        var offline = Services?.GetService<IOfflineService>();
        var user = offline == null ? null : await offline.GetUserSubscriptionsAsync();
        return user.EnumerateSubscriptionFeatures().Contains(feature);
    }

    public static bool CheckRegion(string regionsKey)
    {
        var regions = Services?.GetService<IRemoteConfig>()?.GetString(regionsKey);
        if (string.IsNullOrEmpty(regions))
            return false;
        var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        return regions.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Any(r => r.Equals(region, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The region check as the older screens call it.
    /// </summary>
    public static bool AllowOld(string regionsKey) => CheckRegion(regionsKey);
}
