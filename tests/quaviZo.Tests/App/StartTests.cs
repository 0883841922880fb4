using System.Reflection;
using MauiHost;

namespace quaviZo.Tests.App;

/// <summary>The app as the host starts it: MauiProgram.CreateMauiApp, App, AppShell, then its own navigation.</summary>
public class StartTests
{
    static Task<HeadlessApp> Start() =>
        HeadlessApp.StartAsync(quaviZo.MauiProgram.CreateMauiApp, Directory.CreateTempSubdirectory("app").FullName);

    [Fact]
    public async Task Start_WithoutSessionToken_GoesFromDummyRootThroughLoadingToLoginIntro()
    {
        using var host = await Start();
        await host.WaitUntilSettledAsync(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(60));

        Assert.Equal(["DummyRootPage", "LoadingPage", "LoginIntroPage"], host.Pages.Select(p => p.Page.GetType().Name).Take(3));
        Assert.Empty(host.Errors);
    }

    [Fact]
    public async Task EveryRegisteredRoute_BuildsItsPageWithItsViewModel()
    {
        using var host = await Start();
        var routes = ((System.Collections.IDictionary)typeof(Routing).GetField("s_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Keys.Cast<string>().ToList();
        var create = typeof(Routing).GetMethod("GetOrCreateContent", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        var failures = new List<string>();
        foreach (var route in routes)
            await host.InvokeAsync(() =>
            {
                try
                {
                    var page = (Element)create.Invoke(null, [route, host.Services]);
                    // A page that is handed a view model shows it.
                    var viewModel = page.GetType().GetConstructors().SelectMany(c => c.GetParameters()).Select(p => p.ParameterType).FirstOrDefault(t => t.Name.EndsWith("ViewModel"));
                    if (viewModel != null && !viewModel.IsInstanceOfType(page.BindingContext))
                        failures.Add($"{route}: binding context {page.BindingContext?.GetType().Name ?? "null"}, not {viewModel.Name}");
                }
                catch (TargetInvocationException e)
                {
                    failures.Add($"{route}: {e.InnerException}");
                }
                return 0;
            });

        Assert.True(routes.Count > 60, $"{routes.Count} routes");
        Assert.Empty(failures);
    }
}
