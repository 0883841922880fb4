// Stands in for the platform's entry point: starts quaviZo headless.
//   dotnet run --project stubs/MauiHost [--data <folder>] [--time <seconds>] [route]
// Prints each page reached; with a route, navigates there through the app's INavigationService and prints
// where it arrived. Exit 0 when settled or at the time limit; 1 if start-up threw; 2 if the navigation threw.
using System.Reflection;

namespace MauiHost;

public static class Program
{
    // The app this host starts.
    static MauiApp CreateApp() => quaviZo.MauiProgram.CreateMauiApp();

    static int Main(string[] args) => Run(CreateApp, NavigateThroughApp, args);

    // Navigates as the app's pages do: NavigateAsync(route, parameters) of its own INavigationService.
    static Task NavigateThroughApp(IServiceProvider services, string route)
    {
        var navigation = Type.GetType("quasaBex.App.Shared.Services.INavigationService, quasaBex.App.Shared", true);
        return (Task)navigation.GetMethod("NavigateAsync", [typeof(string), typeof(Dictionary<string, object>)])
            .Invoke(services.GetRequiredService(navigation), [route, new Dictionary<string, object>()]);
    }

    /// <summary>Starts the app, waits until it settles, then navigates to the route if one is given.</summary>
    public static int Run(Func<MauiApp> createApp, Func<IServiceProvider, string, Task> navigate, string[] args)
    {
        string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        var limit = TimeSpan.FromSeconds(double.Parse(Option("--time") ?? "30", System.Globalization.CultureInfo.InvariantCulture));
        var route = args.Where((a, i) => !a.StartsWith("--") && (i == 0 || !args[i - 1].StartsWith("--"))).FirstOrDefault();
        var quiet = TimeSpan.FromSeconds(2);

        HeadlessApp host;
        try
        {
            host = HeadlessApp.StartAsync(createApp, Option("--data")).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[host] start-up failed: {(e is TargetInvocationException t ? t.InnerException : e)}");
            return 1;
        }
        if (!host.WaitUntilSettledAsync(quiet, limit).GetAwaiter().GetResult()) Console.WriteLine("[host] time limit reached");
        if (route == null) return 0;

        Console.WriteLine($"[host] navigate: {route}");
        try
        {
            // A page may keep its navigation busy (a download that retries): the time limit holds here too.
            if (!host.InvokeAsync(() => navigate(host.Services, route)).Wait(limit)) Console.WriteLine("[host] time limit reached");
        }
        catch (Exception e)
        {
            if (e is AggregateException a) e = a.InnerException;
            Console.Error.WriteLine($"[host] navigation failed: {(e is TargetInvocationException t ? t.InnerException : e)}");
            return 2;
        }
        if (!host.WaitUntilSettledAsync(quiet, limit).GetAwaiter().GetResult()) Console.WriteLine("[host] time limit reached");
        Console.WriteLine($"[host] arrived: {host.Pages.LastOrDefault()?.ToString() ?? "(no page)"}");
        return 0;
    }
}
