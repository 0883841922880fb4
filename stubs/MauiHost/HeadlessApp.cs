// Stands in for a MAUI platform head's start and window: builds the app, creates its window and raises the
// lifecycle a platform raises, without a screen.
using Microsoft.Maui.Hosting;

namespace MauiHost;

/// <summary>A page the app reached (shown in the window), with its view model's type.</summary>
public sealed record PageVisit(Page Page, string Title, Type ViewModel)
{
    public override string ToString() => $"{Page.GetType().FullName} \"{Title}\" vm={ViewModel?.FullName ?? "(none)"}";
}

/// <summary>Starts a MAUI app as a platform head does: builds it, sets the application's handler, creates its
/// Window, raises Created/Activated, and raises Appearing on each page shown (Shell navigation, Window.Page
/// replaced, modal push), printing every page reached.</summary>
public sealed class HeadlessApp : IPlatformApplication, IDisposable
{
    readonly List<PageVisit> pages = new();
    readonly List<Exception> errors = new();
    readonly HashSet<Page> visible = new(), recordedEarly = new();
    readonly HashSet<ShellContent> realized = new();
    DateTime lastChange = DateTime.UtcNow;
    Page shown;

    public MauiApp MauiApp { get; private set; }
    /// <summary>The application's services (its scope, as a platform makes it).</summary>
    public IServiceProvider Services { get; private set; }
    public Application Application { get; private set; }
    IApplication IPlatformApplication.Application => Application;
    public Window Window { get; private set; }
    /// <summary>The page shown now (top modal page, or the innermost current page of Window.Page).</summary>
    public Page CurrentPage => shown;
    public IReadOnlyList<PageVisit> Pages { get { lock (pages) return pages.ToArray(); } }
    /// <summary>Exceptions thrown on the UI thread after start (event handlers, async void, dispatched work).</summary>
    public IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToArray(); } }

    HeadlessApp() { }

    /// <summary>Starts the app on the UI thread. Throws what start-up throws.</summary>
    /// <param name="createApp">The app's MauiProgram.CreateMauiApp.</param>
    /// <param name="dataFolder">Where Preferences, SecureStorage and app data are kept (default ~/.quaviZo).</param>
    public static Task<HeadlessApp> StartAsync(Func<MauiApp> createApp, string dataFolder = null)
    {
        HeadlessPlatform.Init(dataFolder);
        var host = new HeadlessApp();
        UiThread.Current.UnhandledException += host.OnError;
        return UiThread.Current.InvokeAsync(() => host.Start(createApp));
    }

    HeadlessApp Start(Func<MauiApp> createApp)
    {
        MauiApp = createApp();
        var appScope = MauiApp.Services.CreateScope().ServiceProvider;
        Services = appScope;
        foreach (var service in appScope.GetServices<IMauiInitializeScopedService>())
            service.Initialize(appScope);
        IPlatformApplication.Current = this;

        var app = appScope.GetRequiredService<IApplication>();
        Application = app as Application;
        if (Application != null)
        {
            Application.Current = Application;
            Application.PageAppearing += OnPageAppearing;
            Application.PageDisappearing += OnPageDisappearing;
        }
        HeadlessPlatform.AppInfo.ReadFrom(app.GetType().Assembly);
        app.Handler = new HostHandler(new MauiContext(new PlatformServices(appScope)));

        var windowContext = new MauiContext(new PlatformServices(appScope.CreateScope().ServiceProvider));
        var window = app.CreateWindow(new ActivationState(windowContext));
        Window = window as Window;
        window.Handler = new HostHandler(windowContext);
        if (Window?.Page != null) Window.Page.Handler ??= new HostHandler(windowContext);
        window.Created();
        window.Activated();
        UiThread.Current.AfterWork += CheckShownPage;
        CheckShownPage();
        return this;
    }

    void OnError(Exception e)
    {
        lock (errors) errors.Add(e);
        Console.Error.WriteLine($"[host] error: {e}");
    }

    // The chain of pages shown, outermost first: a modal page over the window's page, and the current page of
    // each container (Shell, NavigationPage, FlyoutPage, TabbedPage).
    IEnumerable<Page> ShownChain()
    {
        var page = Window?.Navigation.ModalStack.LastOrDefault() ?? Window?.Page;
        while (page != null)
        {
            yield return page;
            page = page switch
            {
                Shell s => s.CurrentPage,
                NavigationPage n => n.CurrentPage,
                FlyoutPage f => f.Detail,
                TabbedPage t => t.CurrentPage,
                _ => null
            };
        }
    }

    void CheckShownPage()
    {
        // A Shell's content page is created when first shown, as the platform's shell renderer does (once: a page
        // that throws is not made again). Its Appearing may navigate at once, so the chain is read again afterwards.
        foreach (var content in ShownChain().OfType<Shell>().Where(s => s.CurrentPage == null).Select(s => s.CurrentItem?.CurrentItem?.CurrentItem).ToList())
            if (content != null && realized.Add(content)) ((IShellContentController)content).GetOrCreateContent();
        var chain = ShownChain().ToList();
        var now = chain.LastOrDefault();
        if (now == shown) return;
        if (shown != null && !chain.Contains(shown)) ((IPageController)shown).SendDisappearing();
        shown = now;
        lastChange = DateTime.UtcNow;
        if (now == null) return;
        // Laid out to the window's size, as the platform lays out what it shows, then Appearing.
        var size = Window.Width > 0 && Window.Height > 0 ? new Size(Window.Width, Window.Height)
            : new Size(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height) / DeviceDisplay.MainDisplayInfo.Density;
        foreach (var page in chain)
        {
            page.Handler ??= new HostHandler(Window.Handler.MauiContext);
            ((IView)page).Measure(size.Width, size.Height);
            ((IView)page).Arrange(new Rect(Point.Zero, size));
        }
        foreach (var page in chain)
            ((IPageController)page).SendAppearing();
    }

    // Each page that appears (other than containers) is a page reached. The app hears of it after the page's own
    // Appearing handlers ran; one that navigated on at once has disappeared by then and is recorded in its place.
    void OnPageAppearing(object sender, Page page)
    {
        if (page is not (Shell or NavigationPage or FlyoutPage or TabbedPage) && !recordedEarly.Remove(page) && visible.Add(page)) Record(page);
    }

    void OnPageDisappearing(object sender, Page page)
    {
        if (page is (Shell or NavigationPage or FlyoutPage or TabbedPage) || visible.Remove(page)) return;
        recordedEarly.Add(page);
        Record(page);
    }

    void Record(Page page)
    {
        var visit = new PageVisit(page, page.Title, page.BindingContext?.GetType());
        lock (pages) pages.Add(visit);
        lastChange = DateTime.UtcNow;
        Console.WriteLine($"[host] page: {visit}");
    }

    /// <summary>Closes the window (Destroying, as a platform does) and stops watching it.</summary>
    public void Dispose()
    {
        UiThread.Current.AfterWork -= CheckShownPage;
        UiThread.Current.UnhandledException -= OnError;
        if (Window != null) InvokeAsync(() => { ((IWindow)Window).Destroying(); return 0; }).GetAwaiter().GetResult();
    }

    /// <summary>Runs work on the UI thread, as the app's own code runs.</summary>
    public Task InvokeAsync(Func<Task> work) => UiThread.Current.InvokeAsync(work);
    public Task<T> InvokeAsync<T>(Func<T> work) => UiThread.Current.InvokeAsync(work);

    /// <summary>Waits until no page has changed for <paramref name="quiet"/> and the UI thread is idle.
    /// False if <paramref name="limit"/> passed first.</summary>
    public async Task<bool> WaitUntilSettledAsync(TimeSpan quiet, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        while (DateTime.UtcNow < end)
        {
            if (DateTime.UtcNow - lastChange >= quiet && UiThread.Current.IsIdle) return true;
            await Task.Delay(20);
        }
        return false;
    }

    /// <summary>The element handler a platform attaches to the application, window and pages shown: here it holds
    /// the MauiContext and no platform view, and lays out the page's content (views inside have no handler).</summary>
    sealed class HostHandler(IMauiContext context) : IViewHandler
    {
        public IMauiContext MauiContext { get; private set; } = context;
        public IElement VirtualView { get; private set; }
        IView IViewHandler.VirtualView => VirtualView as IView;
        public object PlatformView => null;
        public bool HasContainer { get; set; }
        public object ContainerView => null;
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) =>
            (VirtualView as ICrossPlatformLayout)?.CrossPlatformMeasure(widthConstraint, heightConstraint) ?? Size.Zero;
        public void PlatformArrange(Rect frame) => (VirtualView as ICrossPlatformLayout)?.CrossPlatformArrange(new Rect(Point.Zero, frame.Size));
    }
}
