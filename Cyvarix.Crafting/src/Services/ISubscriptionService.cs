using System;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// NoChange is last, so the default value 0 is Upgrade, not NoChange.
/// </summary>
public enum SubscriptionState
{
    Upgrade,
    Downgrade,
    Changed,
    NoChange
}
public interface ISubscriptionService
{

    /// <summary>
    /// Handlers receive a User; Initialize and StopTask bracket the period in which detection runs.
    /// </summary>
    event Action<User> ChangesDetected;

    /// <summary>
    /// initialize the task that uses Maui thread to start aubscription changes detection
    /// </summary>
    void Initialize();

    /// <summary>
    /// stop the task that uses Maui thread from subscription changes detection
    /// </summary>
    void StopTask();
}
