// Stands in for the platform's UI thread and MAUI dispatcher (on plain net10.0 Dispatcher and MainThread throw).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace MauiHost;

/// <summary>The app's main thread: one dedicated thread running queued work in order, with its own
/// SynchronizationContext (awaits come back to it) and the MAUI dispatcher over it.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    public static UiThread Current { get; } = new();

    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int running;

    /// <summary>Runs on the UI thread after each piece of work and when idle (the starter watches the shown page here).</summary>
    internal event Action AfterWork;
    /// <summary>An exception thrown by work on the UI thread (a platform would crash the app).</summary>
    public event Action<Exception> UnhandledException;

    UiThread()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    internal static void Install()
    {
        DispatcherProvider.SetCurrent(Current);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, [(Func<bool>)(() => Current.IsUiThread), (Action<Action>)(a => Current.Dispatch(a))]);
    }

    void Run()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            var work = queue.TryTake(out var w, 50) ? w : null;
            Interlocked.Exchange(ref running, 1);
            Guard(work);
            Guard(AfterWork);
            Interlocked.Exchange(ref running, 0);
        }
    }

    void Guard(Action work)
    {
        try { work?.Invoke(); }
        catch (Exception e)
        {
            if (UnhandledException == null) Console.Error.WriteLine($"[host] unhandled on UI thread: {e}");
            UnhandledException?.Invoke(e);
        }
    }

    public bool IsUiThread => Thread.CurrentThread == thread;
    /// <summary>True when nothing is queued or running.</summary>
    public bool IsIdle => queue.Count == 0 && Volatile.Read(ref running) == 0;

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsUiThread) d(state);
        else InvokeAsync(() => { d(state); return 0; }).GetAwaiter().GetResult();
    }
    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => !IsUiThread;
    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    /// <summary>The ticker of the animations: as a platform's frame callback, it fires on the UI thread (MAUI's own fires on
    /// pool threads, where it races the UI thread over the animations it keeps and an awaited animation can end unheard).</summary>
    public ITicker CreateTicker() => new UiTicker(this);
    /// <summary>As on a platform: the UI thread has the dispatcher, other threads none.</summary>
    IDispatcher IDispatcherProvider.GetForCurrentThread() => IsUiThread ? this : null;

    public Task<T> InvokeAsync<T>(Func<Task<T>> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(async () =>
        {
            try { done.SetResult(await work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }
    public Task<T> InvokeAsync<T>(Func<T> work) => InvokeAsync(() => Task.FromResult(work()));
    public Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return 0; });

    sealed class UiTicker(UiThread ui) : ITicker
    {
        IDispatcherTimer timer;
        public bool IsRunning => timer != null;
        public bool SystemEnabled => true;
        public int MaxFps { get; set; } = 60;
        public Action Fire { get; set; }

        public void Start()
        {
            if (timer != null) return;
            timer = ui.CreateTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000 / MaxFps);
            timer.Tick += (_, _) => Fire?.Invoke();
            timer.Start();
        }
        public void Stop()
        {
            timer?.Stop();
            timer = null;
        }
    }

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => ui.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
        void OnTick()
        {
            if (!IsRunning) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
