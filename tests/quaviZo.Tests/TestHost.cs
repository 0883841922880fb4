using System.Reflection;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui;
using Cyvarix.FabricStash.ViewModels;
using Cyvarix.FabricStash.Views;
using CommunityToolkit.Maui.Storage;
using MauiHost;
using Mopups.Interfaces;
using Mopups.Services;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.Quilting.Services;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;
using quasaBex.Quilting.Views;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Services;
using IEncryptionService = quasaBex.App.Shared.Services.IEncryptionService;
using NavigationType = quasaBex.App.Shared.Services.NavigationType;

namespace quaviZo.Tests;

/// <summary>
/// The one headless app of the test process (Essentials, Application.Current, Shell routes and the data folder are
/// process-wide): quaviZo itself (MauiProgram, App, AppShell) started as stubs/MauiHost starts it, on a new data folder,
/// with the sewing assistant's package database set up.
/// </summary>
static class TestHost
{
    static readonly Lazy<Task<HeadlessApp>> app = new(Start);
    internal static ServiceDescriptor[] Registrations;
    public static Task<HeadlessApp> App => app.Value;
    public static T Get<T>() => App.Result.Services.GetRequiredService<T>();

    static async Task<HeadlessApp> Start()
    {
        // The test runner keeps two pool threads waiting for the whole run (xunit's assembly run and the test host's
        // message loop): the app gets the pool's usual minimum beside them, or on two cores its work waits for the pool
        // to add threads (half a second or more each, past the cutter's reply wait).
        ThreadPool.GetMinThreads(out var workers, out var ports);
        ThreadPool.SetMinThreads(workers + 2, ports);
        var folder = Directory.CreateTempSubdirectory("quavizo-tests").FullName;
        // "ready-to-sync" and the crafting fonts live under local application data.
        // The folder exists, or .NET does not take it (GetFolderPath answers "" and the files land in the working folder).
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(folder, "local")).FullName);
        var host = await HeadlessApp.StartAsync(CreateApp, folder);
        // The app's own start (loading page, then the onboarding) is over before a test begins.
        await host.WaitUntilSettledAsync(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(60));
        // The app's own upgrade (on Window.Created) is over: its table versions are written and its package copy deleted.
        var versions = host.Services.GetRequiredService<ITableVersionsRepository>();
        await Until(async () => (await versions.GetAll()).Count > 0 && !File.Exists(Path.Combine(FileSystem.AppDataDirectory, "SewingAssistentInitialDatabase.db3")));
        return host;
    }

    static MauiApp CreateApp()
    {
        // An existing image folder means no sewing assistant image download is needed.
        Directory.CreateDirectory(quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath);
        var app = quaviZo.MauiProgram.CreateMauiApp();
        // What the app registered, for RecordingHost (the container keeps its descriptors internally).
        var callSites = app.Services.GetType().GetProperty("CallSiteFactory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Services);
        Registrations = (ServiceDescriptor[])callSites.GetType().GetField("_descriptors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(callSites);
        return app;
    }

    /// <summary>Presses a button the app guards with its double-click filter (ClickHandler drops a press within a second of
    /// its last one, which may come from work an earlier test left running): the press waits that second out.</summary>
    public static async Task Press(System.Windows.Input.ICommand button)
    {
        var last = typeof(Cyvarix.Crafting.Utility.ClickHandler).GetField("lastClickTime", BindingFlags.NonPublic | BindingFlags.Instance);
        while (DateTime.Now - (DateTime)last.GetValue(Cyvarix.Crafting.Utility.ClickHandler.Instance) < TimeSpan.FromMilliseconds(1100))
            await Task.Delay(25);
        button.Execute(null);
    }

    /// <summary>A tap on a view, through its tap recognizer as the platform raises it.</summary>
    public static void Tap(View view) => typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(view.GestureRecognizers.OfType<TapGestureRecognizer>().Single(), [view, null]);

    /// <summary>Waits for work the view models start without awaiting it and that tells of its end only by its state.</summary>
    public static Task Until(Func<bool> condition) => Until(() => Task.FromResult(condition()));

    public static async Task Until(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 1200 && !await condition(); i++)
            await Task.Delay(25);
        Assert.True(await condition());
    }
}

/// <summary>The app's services for one test (its own singletons), with navigation recorded instead of shown:
/// (method, page route or null, parameters) for each call.</summary>
public sealed class RecordingHost
{
    public IServiceProvider Services { get; }
    public List<(string Call, string Page, IDictionary<string, object> Parameters)> Navigations { get; } = new();
    /// <summary>What GetParameters answers: the parameters the page being made was navigated to with.</summary>
    public Dictionary<string, object> Parameters { get; set; }

    public RecordingHost()
    {
        TestHost.App.Wait();
        var services = new ServiceCollection();
        foreach (var registration in TestHost.Registrations)
            ((ICollection<ServiceDescriptor>)services).Add(registration);
        var recorder = DispatchProxy.Create<INavigationService, Recorder>();
        ((Recorder)recorder)._host = this;
        Services = services.AddSingleton(recorder).BuildServiceProvider();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public class Recorder : DispatchProxy
    {
        internal RecordingHost _host;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "GetParameters") return _host.Parameters;
            lock (_host.Navigations) _host.Navigations.Add((method.Name, args.FirstOrDefault() as string, args.OfType<IDictionary<string, object>>().FirstOrDefault()));
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType != typeof(void) && method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
