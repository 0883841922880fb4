// Stands in for the platform's app restart (Windows App SDK AppInstance.Restart, the Mac relaunch): the headless
// host starts its own command line again and ends this process. Found by DependencyService, as a platform
// project's [assembly: Dependency] services are.
using System.Diagnostics;

[assembly: Dependency(typeof(MauiHost.AppRestartService))]

namespace MauiHost;

public class AppRestartService : Cyvarix.Crafting.Services.IAppRestartService
{
    public void RestartApp()
    {
        var args = Environment.GetCommandLineArgs();
        // Under `dotnet MauiHost.dll` the first argument is the program itself; an app host takes it as its own path.
        Process.Start(Environment.ProcessPath, Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? args : args.Skip(1));
        Environment.Exit(0);
    }
}
