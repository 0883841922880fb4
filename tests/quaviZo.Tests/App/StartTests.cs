using System.Reflection;

namespace quaviZo.Tests.App;

/// <summary>The app as the host starts it (TestHost: HeadlessApp.StartAsync over quaviZo.MauiProgram.CreateMauiApp):
/// App, AppShell, then its own navigation.</summary>
public class StartTests
{
    // A new data folder holds no session token and no visited onboarding: LoadingPageViewModel routes to the
    // onboarding, which leads to the login intro.
    [Fact]
    public async Task Start_OnANewInstall_GoesFromDummyRootThroughLoadingToOnboarding()
    {
        var host = await TestHost.App;
        await TestHost.Until(() => host.Pages.Count >= 3);

        Assert.Equal(["DummyRootPage", "LoadingPage", "SewnetOnboardingPage"], host.Pages.Select(p => p.Page.GetType().Name).Take(3));
    }

    [Fact]
    public async Task EveryRegisteredRoute_BuildsItsPageWithItsViewModel()
    {
        var host = await TestHost.App;
        var routes = ((System.Collections.IDictionary)typeof(Routing).GetField("s_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Keys.Cast<string>().ToList();
        var create = typeof(Routing).GetMethod("GetOrCreateContent", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        var failures = new List<string>();
        // HomePage makes these two itself with the file or address to show (new PDFViewer(fileName)); nothing navigates to their routes.
        foreach (var route in routes.Except(["PDFViewer", "ProductPageView"]))
            await host.InvokeAsync(() =>
            {
                try
                {
                    var page = (Element)create.Invoke(null, [route, host.Services]);
                    // A page that is handed view models shows one of them.
                    var viewModels = page.GetType().GetConstructors().SelectMany(c => c.GetParameters()).Select(p => p.ParameterType).Where(t => t.Name.EndsWith("ViewModel")).ToList();
                    if (viewModels.Count > 0 && !viewModels.Any(t => t.IsInstanceOfType(page.BindingContext)))
                        failures.Add($"{route}: binding context {page.BindingContext?.GetType().Name ?? "null"}, not {viewModels[0].Name}");
                }
                catch (TargetInvocationException e)
                {
                    failures.Add($"{route}: {e.InnerException}");
                }
                return 0;
            });

        // Pages built here start their own work (the monitor's first machine fetch fails and shows its status page): waited
        // out, then back where a new install lands, for the next test.
        await host.WaitUntilSettledAsync(TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(30));
        await host.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));
        Assert.True(routes.Count > 60, $"{routes.Count} routes");
        Assert.Empty(failures);
    }
}
