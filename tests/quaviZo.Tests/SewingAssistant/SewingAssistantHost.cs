using System.Reflection;
using MauiHost;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.SewingAssistant;

/// <summary>
/// The sewing assistant's services as the app joins them (Plugin.SetupServices/SetupPages plus what
/// MauiProgram registers for it), over Essentials in a new temp data folder, with the package
/// database set up. Navigation is recorded instead of shown.
/// </summary>
public sealed class SewingAssistantHost
{
    public IServiceProvider Services { get; }
    public List<(string Page, IDictionary<string, object> Parameters)> Navigations { get; } = new();

    public SewingAssistantHost(bool setupDatabase = true)
    {
        HeadlessPlatform.Init(Directory.CreateTempSubdirectory("sa-tests").FullName);
        // An existing image folder means no image download is needed.
        Directory.CreateDirectory(Constants.SewingAssistantImageFolderPath);
        var builder = MauiApp.CreateBuilder();
        quasaBex.SewingAssistant.Plugin.SetupServices(builder);
        quasaBex.SewingAssistant.Plugin.SetupPages(builder);
        builder.Services.AddSingleton(Preferences.Default);
        builder.Services.AddSingleton<ISettingsService, SettingsService>();
        builder.Services.AddTransient<IDatabaseConnection, DatabaseConnection>();
        builder.Services.AddSingleton<IMachineRepository, MachineRepository>();
        builder.Services.AddSingleton<IAnalytics, Analytics>();
        builder.Services.AddSingleton<IWalkthroughPreference, WalkthroughPrefernce>();
        builder.Services.AddSingleton(RecordingNavigation.Create(this));
        Services = builder.Services.BuildServiceProvider();
        if (setupDatabase)
            Get<IDatabaseSetup>().UpgradeTablesIfNecessary().GetAwaiter().GetResult();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>Waits for work the view models start without awaiting it.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    public class RecordingNavigation : DispatchProxy
    {
        SewingAssistantHost _host;

        public static INavigationService Create(SewingAssistantHost host)
        {
            var proxy = Create<INavigationService, RecordingNavigation>();
            ((RecordingNavigation)(object)proxy)._host = host;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name.StartsWith("Navigate") && args.Length > 0 && args[0] is string page)
                _host.Navigations.Add((page, args.Length > 1 ? args[1] as IDictionary<string, object> : null));
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType != typeof(void) && method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
