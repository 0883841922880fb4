/*
 * Finds the desktop embroidery program on Windows through the 32-bit view of the local-machine
 * registry and starts it. The presence check and the launch both go through IsSoftwarePresent2, so
 * every launch reads the registry and checks the file again. The launch then waits briefly for the
 * new process to show a window. Failures in either step are caught and become false or a failed
 * result instead of an exception.
 */
using quasaBex.App.Shared.Services;

using Microsoft.Win32;

using Microsoft.Maui.Devices;

using System.Threading.Tasks;

namespace quasaBex.App.Shared.Platforms.Windows
{
    class EmbroideryDesktopLauncherWin : IEmbroideryDesktopLauncher
    {
        bool IsSoftwarePresent2(out string? exe)
        {
            const string registryPath = @"SOFTWARE\quasaBex\Embroidery1\Information";

            try
            {
                using (RegistryKey localmachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey informationKey = localmachineKey.OpenSubKey(registryPath))
                {
                    // When the key is absent, OpenSubKey returns null and this call throws, which
                    // the catch below turns into a false result.
                    object? appPath = informationKey.GetValue("ApplicationPath");
                    // The stored path is joined by plain concatenation, so it must already end
                    // with a separator: a value of C:\Apps\Emb\ gives C:\Apps\Emb\Embroidery.exe.
                    string exePath = $"{appPath}Embroidery.exe";
                    if (File.Exists(exePath))
                    {
                        exe = exePath;
                        return true;
                    }
                    else
                    {
                        exe = null;
                        return false;
                    }
                }
            }
            catch
            {
                //swallow any exceptions
            }
            exe = null;
            return false;
        }

        bool IEmbroideryDesktopLauncher.IsSoftwarePresent()
        {
            return IsSoftwarePresent2(out _);
        }

        bool IEmbroideryDesktopLauncher.IsAvailableInPlatform => true;

        async static Task<IEmbroideryDesktopLauncher.Result> DoLaunch(string exe)
        {
            try
            {
                var proc = System.Diagnostics.Process.Start(exe);
                if (proc is not null)
                {
                    //wait up to 20 * 250 ms = 5 seconds for it to get a window handle
                    for (int i = 0; i < 20; ++i)
                    {
                        if (proc.MainWindowHandle != IntPtr.Zero)
                            return IEmbroideryDesktopLauncher.Result.Success;
                        else
                            await System.Threading.Tasks.Task.Delay(250);
                    }
                    //if still not got a window handle, do it anyway
                    return IEmbroideryDesktopLauncher.Result.Success;
                }
            }
            catch
            {
                //swallow any exceptions
            }

            // Reached when Process.Start returns null or throws; a process that did start is
            // reported as Success even if it never showed a window.
            return IEmbroideryDesktopLauncher.Result.FailedCouldntLaunch;
        }

        Task<IEmbroideryDesktopLauncher.Result> IEmbroideryDesktopLauncher.LaunchEmbroiderySoftware()
        {
            if (IsSoftwarePresent2(out string? exe))
            {
                // exe is non-null here because IsSoftwarePresent2 only returns true after setting
                // it.
                return DoLaunch(exe!);
            }

            return Task.FromResult(IEmbroideryDesktopLauncher.Result.FailedSoftwareNotFound);
        }
    }
}
