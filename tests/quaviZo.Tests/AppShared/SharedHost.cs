using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;
using NavigationType = quasaBex.App.Shared.Services.NavigationType;

namespace quaviZo.Tests.AppShared;

/// <summary>
/// One headless app for these tests: App.Shared's services and a Shell rooted at "DummyRootPage",
/// whose OnNavigated reports to the navigation interceptor as the app's AppShell does.
/// </summary>
static class SharedHost
{
    static Task<HeadlessApp> _app;
    public static Task<HeadlessApp> App => _app ??= Start();

    static Task<HeadlessApp> Start() => HeadlessApp.StartAsync(CreateApp, Directory.CreateTempSubdirectory("appshared").FullName);

    static MauiApp CreateApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>();
        builder.Services.AddSingleton<NavigationService>();
        builder.Services.AddSingleton<INavigationService>(c => c.GetRequiredService<NavigationService>());
        builder.Services.AddSingleton<INavigationInterceptor>(c => c.GetRequiredService<NavigationService>());
        builder.Services.AddSingleton(Preferences.Default);
        quasaBex.App.Shared.Plugin.SetupServices(builder);
        return builder.Build();
    }

    class TestApp : Application
    {
        readonly INavigationInterceptor _interceptor;

        public TestApp(INavigationInterceptor interceptor)
        {
            _interceptor = interceptor;
            // What the app's resources give the toast pages.
            Resources["FontIcons"] = "FontIcons";
            foreach (var key in new[] { "ToastSuccessStyle", "ToastErrorStyle" })
                Resources[key] = new Style(typeof(Border));
            Resources["ToastErrorLabelStyle"] = new Style(typeof(Label));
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
