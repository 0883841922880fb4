using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Extensions;

public static class TaskExtensions
{
    /// <summary>
    /// Runs the task without awaiting it; an exception it ends with goes to onException, or is
    /// written to the console, instead of being lost or tearing down the app.
    /// </summary>
    public static async void FireAndForgetSafeAsync(this Task task, Action<Exception> onException = null)
    {
        try
        {
            await task;
        }
        catch (Exception ex)
        {
            if (onException != null)
                onException(ex);
            else
                Console.WriteLine($"FireAndForgetSafeAsync: {ex}");
        }
    }

    /// <summary>
    /// As above; continueOnCapturedContext says whether the exception handler runs back on the calling context.
    /// </summary>
    public static async void FireAndForgetSafeAsync(this Task task, bool continueOnCapturedContext, Action<Exception> onException = null)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex)
        {
            if (onException != null)
                onException(ex);
            else
                Console.WriteLine($"FireAndForgetSafeAsync: {ex}");
        }
    }
}
