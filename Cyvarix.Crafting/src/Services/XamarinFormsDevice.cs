/*
 * Queues the action on the MAUI main thread and returns without waiting for it.
 */
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services;

public class XamarinFormsDevice : IXamarinFormsDevice
{
    public void BeginInvokeOnMainThread(Action action)
    {
        MainThread.BeginInvokeOnMainThread(action);
    }
}
