using CommunityToolkit.Maui.Storage;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Interfaces;
using Mopups.Services;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Services;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;
using quasaBex.Quilting.Views;

namespace quaviZo.Tests.Quilting;

/// <summary>
/// A headless app with the quilting services, view models and routes registered as the app's MauiProgram does,
/// and a Shell rooted at "DummyRootPage".
/// </summary>
static class QuiltingHost
{
    static Task<HeadlessApp> _app;
    public static Task<HeadlessApp> App => _app ??= HeadlessApp.StartAsync(CreateApp, Directory.CreateTempSubdirectory("quilting").FullName);

    static MauiApp CreateApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>();
        var services = builder.Services;
        services.AddSingleton<NavigationService>();
        services.AddSingleton<INavigationService>(c => c.GetRequiredService<NavigationService>());
        services.AddSingleton<INavigationInterceptor>(c => c.GetRequiredService<NavigationService>());
        services.AddSingleton<IEncryptionService, AesEncryptionService>();
        services.AddSingleton<IDataStorageService, DataStorageService>();
        quasaBex.App.Shared.Plugin.SetupServices(builder);
        services.AddSingleton(Preferences.Default);
        services.AddSingleton(SecureStorage.Default);
        // As in the app's MauiProgram:
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<IQpfParserService, QpfParserService>();
        services.AddSingleton<IMenuLayoutService, MenuLayoutService>();
        services.AddSingleton<IPlatformInfoService, PlatformInfoService>();
        services.AddSingleton<IStorageService, StorageService>();
        services.AddSingleton<IQuiltLayoutService, QuiltLayoutService>();
        services.AddSingleton(FileSaver.Default);
        services.AddSingleton<IPopupNavigation>(MopupService.Instance);
        services.AddSingleton<IRecentsService, RecentsService>();
        services.AddSingleton<IFabricStashService, FabricStashService>();
        services.AddSingleton<IQuiltBlockDesignService, QuiltBlockDesignService>();
        services.AddSingleton<IStitchingInstructionsService, StitchingInstructionsService>();
        services.AddSingleton<IScreenCaptureService, ScreenCaptureService>();
        services.AddSingleton<IQpfDataSyncService, QpfDataSyncService>();
        services.AddTransient<QuiltingHomePage>();
        services.AddTransient<QuiltingHomePageViewModel>();
        Routing.RegisterRoute(nameof(QuiltingHomePage), typeof(QuiltingHomePage));
        services.AddTransient<QuiltingCanvasPage>();
        services.AddTransient<CanvasPageViewModel>();
        services.AddTransient<QuiltTemplatesPopupViewModel>();
        services.AddTransient<QuiltblockDesignViewModel>();
        services.AddTransient<FabricStashViewModel>();
        services.AddTransient<CanvasSaveChangesPopupViewModel>();
        Routing.RegisterRoute(nameof(QuiltingCanvasPage), typeof(QuiltingCanvasPage));
        services.AddTransient<QuiltingProjectOverview>();
        services.AddTransient<QuiltingProjectOverviewViewModel>();
        services.AddTransient<PrintInstructionsViewModel>();
        Routing.RegisterRoute(nameof(QuiltingProjectOverview), typeof(QuiltingProjectOverview));
        services.AddTransient<SendToCraftingOverview>();
        services.AddTransient<SendToCraftingOverviewViewModel>();
        Routing.RegisterRoute(nameof(SendToCraftingOverview), typeof(SendToCraftingOverview));
        services.AddTransient<SendToCraftingAnimationPage>();
        services.AddTransient<SendToCraftingAnimationPageViewModel>();
        Routing.RegisterRoute(nameof(SendToCraftingAnimationPage), typeof(SendToCraftingAnimationPage));
        services.AddTransient<SendToCraftingPreview>();
        services.AddTransient<SendToCraftingPreviewViewModel>();
        Routing.RegisterRoute(nameof(SendToCraftingPreview), typeof(SendToCraftingPreview));
        return builder.Build();
    }

    class TestApp : Application
    {
        public TestApp(INavigationInterceptor interceptor)
        {
            _interceptor = interceptor;
            // What the app's resources give the quilting pages.
            foreach (var key in new[] { "BackgroundGrayColor", "Black", "QuiltDarkPageSecondaryBackground", "QuiltDarkPrimary", "QuiltDarkResource", "ThemeColor", "White",
                "AccentColor", "LightPrimaryTextColor", "SendToCraftingAnimationTextColor" })
                Resources[key] = Colors.Gray;
            foreach (var key in new[] { "LabelSmallHeading", "QuiltingLabelCaptionLight", "IconDefault", "LabelDefault", "LabelHeadingStyle",
                "SendToCraftAnimationIconStyle", "SendToCraftAnimationLoaderTextStyle", "SendToCraftAnimationTextStyle" })
                Resources[key] = new Style(typeof(Label));
            foreach (var key in new[] { "DefaultButton", "DeleteDownloadButtonStyle", "OpenInCanvasButtonStyle", "QuiltingHelpButtonStyle", "QuiltingOutlineButtonStyle" })
                Resources[key] = new Style(typeof(Button));
            Resources["EntryNormalStyle"] = new Style(typeof(Entry));
            Resources["RoundedBorderStyle"] = new Style(typeof(Border));
            Resources["SpanLabelSmallHeading"] = Resources["SpanLabelDefault"] = Resources["SpanXSLabelHeadingStyle"] = new Style(typeof(Span));
            Resources["AppThemeRoundedBorderStyle"] = new Style(typeof(Border));
            Resources["ThemeGrid"] = new Style(typeof(Grid));
            Resources["FontIcons"] = "FontIcons";
            Resources.MergedDictionaries.Add(new quasaBex.Quilting.Converters.QuiltingConverters());
            Resources["Base"] = Resources["S"] = Resources["SM"] = 14d;
        }

        readonly INavigationInterceptor _interceptor;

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
            var type = args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot ? quasaBex.App.Shared.Services.NavigationType.Pop : quasaBex.App.Shared.Services.NavigationType.Push;
            await _interceptor.OnNavigatedTo(CurrentPage?.BindingContext, type);
        }
    }
}
