using Cyvarix.Crafting.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using MauiHost;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>
/// One headless app with the crafting services registered as 016's MauiProgram registers them. Its
/// data (preferences, secure storage, app data and local application data) is in a temporary folder.
/// </summary>
static class CraftingHost
{
    static Task<HeadlessApp> _app;
    public static Task<HeadlessApp> App => _app ??= Start();

    public static T Get<T>() => App.Result.Services.GetRequiredService<T>();

    static Task<HeadlessApp> Start()
    {
        var folder = Directory.CreateTempSubdirectory("crafting").FullName;
        // "ready-to-sync" and the installed fonts live under local application data.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "local"));
        return HeadlessApp.StartAsync(CreateApp, folder);
    }

    static MauiApp CreateApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>();
        var s = builder.Services;
        s.AddSingleton(Preferences.Default);
        s.AddSingleton(SecureStorage.Default);
        s.AddSingleton<quasaBex.App.Shared.Services.IEncryptionService, AesEncryptionService>();
        s.AddSingleton<DataStorageService>();
        s.AddSingleton<IDataStorageService, DataStorageService>();
        s.AddSingleton<IApi, API>();
        s.AddSingleton<IOfflineService, OfflineService>();
        s.AddSingleton<Cyvarix.Crafting.Services.ApiConfig>();
        s.AddSingleton<II18n, I18n>();
        s.AddSingleton<ISubscriptionService, SubscriptionService>();
        s.AddSingleton<IRecentFilesService, RecentFilesService>();
        s.AddSingleton<IRemoteConfig, RemoteConfigStatic>();
        s.AddSingleton<ILibraryAPI, LibraryAPI>();
        s.AddSingleton<ILibraryFontsService, LibraryFontsService>();
        s.AddSingleton<ICraftingMachinesService, CraftingMachinesService>();
        s.AddSingleton<IAppFileService, AppFileService>();
        s.AddSingleton<ICraftingFontProvider, CraftingFontProvider>();
        s.AddSingleton<ICraftingFontDownloaderService, CraftingFontDownloaderService>();
        s.AddSingleton<ICraftingMaterialsService, CraftingMaterialsService>();
        s.AddSingleton<LibraryApiSetup>();
        s.AddSingleton<IMomentoUsbFactory, MomentoUsbFactory>();
        return builder.Build();
    }

    class TestApp : Application
    {
        protected override Window CreateWindow(IActivationState activationState) => new(new ContentPage());
    }
}

[CollectionDefinition(nameof(CraftingHost), DisableParallelization = true)]
public class CraftingHostCollection { }
