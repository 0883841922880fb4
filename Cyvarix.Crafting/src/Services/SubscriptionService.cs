using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Watches the signed-in user's subscriptions: while started it asks the login server for the user
/// every CheckInterval and, when the subscription features differ from the ones kept offline, keeps
/// the new record and raises ChangesDetected on the main thread. Nothing here buys or grants a
/// subscription: without a server answer the user stays unpaid.
/// </summary>
public class SubscriptionService : ISubscriptionService
{
    readonly IApi _api;
    readonly IOfflineService _offlineService;
    CancellationTokenSource _cancellation;

    public TimeSpan CheckInterval { get; set; } = TimeSpan.FromMinutes(5);

    public event Action<User> ChangesDetected;

    public SubscriptionService(IApi api, IOfflineService offlineService)
    {
        _api = api;
        _offlineService = offlineService;
    }

    public void Initialize()
    {
        StopTask();
        var cancellation = _cancellation = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!cancellation.IsCancellationRequested)
            {
                await CheckForChangesAsync();
                try { await Task.Delay(CheckInterval, cancellation.Token); }
                catch (OperationCanceledException) { }
            }
        });
    }

    public void StopTask()
    {
        _cancellation?.Cancel();
        _cancellation = null;
    }

    /// <summary>
    /// One check; true when the subscriptions changed.
    /// </summary>
    public async Task<bool> CheckForChangesAsync()
    {
        try
        {
            var user = await _api.GetUserAsync();
            if (user == null)
                return false;
            var known = await _offlineService.GetUserSubscriptionsAsync();
            if (known != null && known.EnumerateSubscriptionFeatures().OrderBy(f => f).SequenceEqual(user.EnumerateSubscriptionFeatures().OrderBy(f => f)))
                return false;
            await _offlineService.UpdateUserSubscriptionsAsync(user);
            MainThread.BeginInvokeOnMainThread(() => ChangesDetected?.Invoke(user));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
