using System.Formats.Tar;
using System.Reflection;
using System.Text;
using Cyvarix.Crafting.Services;
using MauiHost;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.ProjectReader;

/// <summary>
/// The project reader's services as its Plugin registers them, with what the sewing assistant and the
/// app register for them (fabrics and machines from the package database, the cloud API), over
/// Essentials in a new temp data folder. Navigation is recorded; the app's translations and session
/// token are small stand-ins (no token: nothing is sent to a machine).
/// </summary>
public sealed class ProjectReaderHost
{
    public IServiceProvider Services { get; }
    public List<(string Call, IDictionary<string, object> Parameters)> Navigations { get; } = new();

    public ProjectReaderHost()
    {
        HeadlessPlatform.Init(Directory.CreateTempSubdirectory("pr-tests").FullName);
        Directory.CreateDirectory(quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath);
        var builder = MauiApp.CreateBuilder();
        quasaBex.ProjectReader.Plugin.SetupServices(builder);
        quasaBex.ProjectReader.Plugin.SetupPages(builder);
        quasaBex.SewingAssistant.Plugin.SetupServices(builder);
        var s = builder.Services;
        s.AddSingleton(Preferences.Default);
        s.AddSingleton(SecureStorage.Default);
        s.AddSingleton<ISettingsService, SettingsService>();
        s.AddTransient<IDatabaseConnection, DatabaseConnection>();
        s.AddSingleton<IMachineRepository, MachineRepository>();
        s.AddSingleton<IAnalytics, Analytics>();
        s.AddSingleton<IEncryptionService, AesEncryptionService>();
        s.AddSingleton<DataStorageService>();
        s.AddSingleton<IDataStorageService, DataStorageService>();
        s.AddSingleton<IOfflineService, OfflineService>();
        s.AddSingleton<Cyvarix.Crafting.Services.ApiConfig>();
        s.AddSingleton<IApi, API>();
        s.AddSingleton<IStringLocalization, Texts>();
        s.AddSingleton<IGetQuasaBexToken, NoToken>();
        s.AddSingleton(Recorder.Create(this));
        Services = s.BuildServiceProvider();
        Get<IDatabaseSetup>().UpgradeTablesIfNecessary().GetAwaiter().GetResult();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>A .jos (tar holding project.xml and its items) in the reader's download cache.</summary>
    public static void PutInCache(string projectID, string projectXml, params (string Name, byte[] Data)[] items)
    {
        var dir = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "project-reader-jos-cache")).FullName;
        using var tar = new TarWriter(File.Create(Path.Combine(dir, projectID + ".jos")), TarEntryFormat.Pax);
        foreach (var (name, data) in items.Append(("project.xml", Encoding.UTF8.GetBytes(projectXml))))
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(data) });
    }

    class Texts : IStringLocalization
    {
        public void AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, Assembly assembly, string resourceName, bool prepend) { }
        public string GetTranslatedStringFromKey(string key, string hint = null) => hint ?? key;
    }

    class NoToken : IGetQuasaBexToken
    {
        public string GetQuasaBexTokenOrNull() => null;
    }

    public class Recorder : DispatchProxy
    {
        ProjectReaderHost _host;

        public static INavigationService Create(ProjectReaderHost host)
        {
            var proxy = Create<INavigationService, Recorder>();
            ((Recorder)(object)proxy)._host = host;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            _host.Navigations.Add((method.Name, args.OfType<IDictionary<string, object>>().FirstOrDefault()));
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType != typeof(void) && method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
