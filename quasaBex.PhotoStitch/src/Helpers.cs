namespace quasaBex.PhotoStitch;

public static class EmbConstant
{
    /// <summary>Embroidery units (tenths of a millimetre) in one millimetre.</summary>
    public const double MillimeterToEmbroideryUnit = 10;
}

public static class ActionExtensions
{
    /// <summary>
    /// Wraps an action so that it runs once, on a worker thread, after calls to the wrapper have
    /// stopped for the given time; each call restarts the wait.
    /// </summary>
    public static Action Debounce(this Action action, int milliseconds)
    {
        CancellationTokenSource last = null;
        return () =>
        {
            var cts = new CancellationTokenSource();
            Interlocked.Exchange(ref last, cts)?.Cancel();
            Task.Delay(milliseconds, cts.Token).ContinueWith(t => { if (!t.IsCanceled) action(); }, TaskScheduler.Default);
        };
    }
}
