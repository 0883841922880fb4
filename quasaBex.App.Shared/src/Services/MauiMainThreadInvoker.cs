/*
 * Forwards an action to MAUI's MainThread so it runs on the UI thread.
 */
namespace quasaBex.App.Shared.Services;

public class MauiMainThreadInvoker : IMainThreadInvoker
{
    public void BeginInvokeOnMainThread(Action action)
    {
        MainThread.BeginInvokeOnMainThread(action);
    }
}
