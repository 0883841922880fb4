// Stands in for the embroidery tile's launcher that only the app's Windows head registers (quasaBex.App.Shared's
// EmbroideryDesktopLauncherWin, which finds the desktop embroidery program in the registry and starts it): here the
// program is looked for as "Embroidery" on the PATH. None comes with this host, so a launch answers that it is not found.
using System.Diagnostics;
using quasaBex.App.Shared.Services;
using Result = quasaBex.App.Shared.Services.IEmbroideryDesktopLauncher.Result;

namespace MauiHost;

sealed class HostEmbroideryLauncher : IEmbroideryDesktopLauncher
{
    static string Find() => (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
        .Select(folder => Path.Combine(folder, "Embroidery")).FirstOrDefault(File.Exists);

    public bool IsAvailableInPlatform => true;
    public bool IsSoftwarePresent() => Find() != null;

    public Task<Result> LaunchEmbroiderySoftware()
    {
        if (Find() is not { } program) return Task.FromResult(Result.FailedSoftwareNotFound);
        try { return Task.FromResult(Process.Start(program) != null ? Result.Success : Result.FailedCouldntLaunch); }
        catch (Exception) { return Task.FromResult(Result.FailedCouldntLaunch); }
    }
}
