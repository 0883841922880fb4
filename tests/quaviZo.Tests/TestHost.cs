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
/// process-wide): the parts' services, view models and routes as the app's MauiProgram registers them, a Shell rooted
/// at "DummyRootPage" reporting to the navigation interceptor as AppShell does, and the sewing assistant's package
/// database set up. The app's translations are a small stand-in; the project reader's token is the app's session token, as 016 gives it.
/// </summary>
static class TestHost
{
    static readonly Lazy<Task<HeadlessApp>> app = new(Start);
    internal static ServiceDescriptor[] Registrations;
    public static Task<HeadlessApp> App => app.Value;
    public static T Get<T>() => App.Result.Services.GetRequiredService<T>();

    static async Task<HeadlessApp> Start()
    {
        var folder = Directory.CreateTempSubdirectory("quavizo-tests").FullName;
        // "ready-to-sync" and the crafting fonts live under local application data.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "local"));
        var host = await HeadlessApp.StartAsync(CreateApp, folder);
        await host.Services.GetRequiredService<IDatabaseSetup>().UpgradeTablesIfNecessary();
        return host;
    }

    static MauiApp CreateApp()
    {
        // An existing image folder means no sewing assistant image download is needed.
        Directory.CreateDirectory(quasaBex.SewingAssistant.Constants.SewingAssistantImageFolderPath);
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>();
        var s = builder.Services;
        s.AddSingleton<NavigationService>();
        s.AddSingleton<INavigationService>(c => c.GetRequiredService<NavigationService>());
        s.AddSingleton<INavigationInterceptor>(c => c.GetRequiredService<NavigationService>());
        s.AddSingleton(Preferences.Default);
        s.AddSingleton(SecureStorage.Default);
        s.AddSingleton<IEncryptionService, AesEncryptionService>();
        s.AddSingleton<DataStorageService>();
        s.AddSingleton<IDataStorageService, DataStorageService>();
        quasaBex.App.Shared.Plugin.SetupServices(builder);
        quasaBex.ProjectReader.Plugin.SetupServices(builder);
        quasaBex.ProjectReader.Plugin.SetupPages(builder);
        quasaBex.SewingAssistant.Plugin.SetupServices(builder);
        quasaBex.SewingAssistant.Plugin.SetupPages(builder);
        // Crafting, as 016's MauiProgram registers it.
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
        builder.UseMauiCommunityToolkit();
        s.AddSingleton<IPageDialogService, PageDialogService>();
        s.AddSingleton<ICraftingSamplesOrShapesService, CraftingSamplesOrShapesService>();
        s.AddSingleton<ILibSodium, LibSodiumService>();
        s.AddSingleton<IMsnCryptKeys, QuasaBexCryptKeyService>();
        s.AddSingleton<VaultApiSetup>();
        s.AddSingleton<IVault2API, Vault2API>();
        s.AddSingleton<IVaultSynchronizeService, VaultSynchronizeService>();
        s.AddSingleton<IVaultFileService, VaultFileService>();
        s.AddSingleton<ILibraryFileService, LibraryFileService>();
        s.AddSingleton<IFilesCommonActionsService, FilesCommonActionsService>();
        s.AddTransient<Cyvarix.Crafting.ViewModels.Vault_Library.CraftingMachineVaultPageViewModel>();
        s.AddTransient<Cyvarix.Crafting.ViewModels.Vault_Library.CraftingMachineLibraryPageViewModel>();
        s.AddTransient<CraftingFirmwareUpdatePopupViewModel>();
        s.AddSingleton<ICraftingLastUsedColors, CraftingLastUsedColors>();
        s.AddSingleton<IZeroconf, ZeroCon>();
        s.AddSingleton<IAppColorsWrapperService, AppColorsWrapperService>();
        s.AddSingleton<ICanvasTransformService, CanvasTransformService>();
        s.AddSingleton<IQuasaBexMessageReceiver>(sp => new QuasaBexMessageReceiver(sp.GetRequiredService<ISecureStorage>(), sp.GetRequiredService<IApi>(),
            new Cyvarix.Crafting.Services.ApiConfig(sp.GetRequiredService<IPreferences>()), sp.GetRequiredService<DataStorageService>()));
        s.AddTransient<LoadingPageViewModel>();
        s.AddTransient<CraftingMachineCanvasPageViewModel>();
        s.AddTransient<InsertImagePageViewModel>();
        s.AddTransient<PrepareProjectViewModel>();
        s.AddTransient<CraftingProjectViewModel>();
        s.AddTransient<SendToCutterPopupPageViewModel>();
        s.AddTransient<NewConnectionViewModel>();
        s.AddTransient<ManageMachinesViewModel>();
        s.AddTransient<CraftingAddBorderViewModel>();
        s.AddTransient<CustomSettingsViewModel>();
        s.AddTransient<CraftingFirmwareUpdatePopupViewModel>();
        // Account (the server tests), as 016 registers it.
        s.AddSingleton<IAuth, Auth>();
        s.AddSingleton<IBrowser>(x => Browser.Default);
        s.AddTransient<LoginPageViewModel>();
        s.AddTransient<RegisterAccountPageViewModel>();
        s.AddSingleton<IXamarinFormsDevice, XamarinFormsDevice>();
        s.AddTransient<quasaBex.Monitor.ViewModels.MonitorPageViewModel>();
        // Sewing assistant and project reader, as the app's MauiProgram registers them.
        s.AddSingleton<ISettingsService, SettingsService>();
        s.AddTransient<IDatabaseConnection, DatabaseConnection>();
        s.AddSingleton<IMachineRepository, MachineRepository>();
        s.AddSingleton<IAnalytics, Analytics>();
        s.AddSingleton<IWalkthroughPreference, WalkthroughPrefernce>();
        s.AddSingleton<IStringLocalization, Texts>();
        s.AddSingleton<IGetQuasaBexToken, AppToken>();
        // Fabric stash.
        s.AddSingleton<IFabricStashService, FabricStashService>();
        s.AddTransient<FabricStashImageEditPageViewModel>();
        s.AddTransient<FabricStashImageEditPage>();
        // Quilting.
        s.AddSingleton<IFileService, FileService>();
        s.AddSingleton<IQpfParserService, QpfParserService>();
        s.AddSingleton<IMenuLayoutService, MenuLayoutService>();
        s.AddSingleton<IPlatformInfoService, PlatformInfoService>();
        s.AddSingleton<IStorageService, StorageService>();
        s.AddSingleton<IQuiltLayoutService, QuiltLayoutService>();
        s.AddSingleton(FileSaver.Default);
        s.AddSingleton<IPopupNavigation>(MopupService.Instance);
        s.AddSingleton<IRecentsService, RecentsService>();
        s.AddSingleton<IQuiltBlockDesignService, QuiltBlockDesignService>();
        s.AddSingleton<IStitchingInstructionsService, StitchingInstructionsService>();
        s.AddSingleton<IScreenCaptureService, ScreenCaptureService>();
        s.AddSingleton<IQpfDataSyncService, QpfDataSyncService>();
        s.AddTransient<QuiltTemplatesPopupViewModel>();
        s.AddTransient<QuiltblockDesignViewModel>();
        s.AddTransient<FabricStashViewModel>();
        s.AddTransient<CanvasSaveChangesPopupViewModel>();
        s.AddTransient<PrintInstructionsViewModel>();
        Page<QuiltingHomePage, QuiltingHomePageViewModel>(s);
        Page<QuiltingCanvasPage, CanvasPageViewModel>(s);
        Page<QuiltingProjectOverview, QuiltingProjectOverviewViewModel>(s);
        Page<SendToCraftingOverview, SendToCraftingOverviewViewModel>(s);
        Page<SendToCraftingAnimationPage, SendToCraftingAnimationPageViewModel>(s);
        Page<SendToCraftingPreview, SendToCraftingPreviewViewModel>(s);
        Registrations = s.ToArray();
        return builder.Build();
    }

    static void Page<TPage, TViewModel>(IServiceCollection services) where TPage : class where TViewModel : class
    {
        services.AddTransient<TPage>();
        services.AddTransient<TViewModel>();
        Routing.RegisterRoute(typeof(TPage).Name, typeof(TPage));
    }

    /// <summary>Waits for work the view models start without awaiting it and that tells of its end only by its state.</summary>
    public static Task Until(Func<bool> condition) => Until(() => Task.FromResult(condition()));

    public static async Task Until(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 600 && !await condition(); i++)
            await Task.Delay(25);
        Assert.True(await condition());
    }

    class Texts : IStringLocalization
    {
        public void AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, Assembly assembly, string resourceName, bool prepend) { }
        public string GetTranslatedStringFromKey(string key, string hint = null) => hint ?? key;
    }

    /// <summary>As 016's GetQuasaBexToken (in the app assembly, not built yet).</summary>
    class AppToken(IApi api) : IGetQuasaBexToken
    {
        public string GetQuasaBexTokenOrNull() => api.SessionToken;
    }

    class TestApp : Application
    {
        readonly INavigationInterceptor _interceptor;

        public TestApp(INavigationInterceptor interceptor)
        {
            _interceptor = interceptor;
            // What the app's resources give the pages shown in these tests.
            foreach (var key in new[] { "BackgroundGrayColor", "Black", "QuiltDarkPageSecondaryBackground", "QuiltDarkPrimary", "QuiltDarkResource", "ThemeColor", "White",
                "AccentColor", "LightPrimaryTextColor", "SendToCraftingAnimationTextColor", "QuiltErrorColor", "QuiltDarkErrorColor",
                "DropDownButtonIconDark", "DropDownButtonIconLight", "InputFieldBorderLight", "InputFieldDark", "TextDescriptionColorLight" })
                Resources[key] = Colors.Gray;
            foreach (var key in new[] { "LabelSmallHeading", "QuiltingLabelCaptionLight", "IconDefault", "LabelDefault", "LabelHeadingStyle", "LabelXSRegularStyle", "ToastErrorLabelStyle",
                "SendToCraftAnimationIconStyle", "SendToCraftAnimationLoaderTextStyle", "SendToCraftAnimationTextStyle" })
                Resources[key] = new Style(typeof(Label));
            foreach (var key in new[] { "DefaultButton", "DeleteDownloadButtonStyle", "OpenInCanvasButtonStyle", "QuiltingHelpButtonStyle", "QuiltingOutlineButtonStyle" })
                Resources[key] = new Style(typeof(Button));
            foreach (var key in new[] { "RoundedBorderStyle", "AppThemeRoundedBorderStyle", "ToastSuccessStyle", "ToastErrorStyle" })
                Resources[key] = new Style(typeof(Border));
            Resources["EntryNormalStyle"] = new Style(typeof(Entry));
            Resources["SpanLabelSmallHeading"] = Resources["SpanLabelDefault"] = Resources["SpanXSLabelHeadingStyle"] = new Style(typeof(Span));
            Resources["ThemeGrid"] = new Style(typeof(Grid));
            Resources["FontIcons"] = "FontIcons";
            Resources["Base"] = Resources["S"] = Resources["SM"] = 14d;
            Resources["IsNullOrEmpty"] = new Cyvarix.FabricStash.Converters.GenericPropertyConverter();
            Resources["IsNotNullOrEmpty"] = new CommunityToolkit.Maui.Converters.IsStringNotNullOrEmptyConverter();
            Resources.MergedDictionaries.Add(new quasaBex.Quilting.Converters.QuiltingConverters());
        }

        protected override Window CreateWindow(IActivationState activationState) => new(new TestShell(_interceptor));
    }

    class TestShell : Shell
    {
        readonly INavigationInterceptor _interceptor;

        public TestShell(INavigationInterceptor interceptor)
        {
            _interceptor = interceptor;
            Items.Add(new ShellContent { Route = "DummyRootPage", Content = new ContentPage() });
        }

        protected override async void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);
            var type = args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot ? NavigationType.Pop : NavigationType.Push;
            await _interceptor.OnNavigatedTo(CurrentPage?.BindingContext, type);
        }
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
        ((Recorder)(object)recorder)._host = this;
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
