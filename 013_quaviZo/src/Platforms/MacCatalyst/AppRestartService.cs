/*
 * Restarts the Mac Catalyst app. It reads the bundle's executable path, starts a new process from
 * it, and then exits the current process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EmbroideryApp.Services;
using Foundation;

namespace quaviZo.Platforms.MacCatalyst
{
    public class AppRestartService : IAppRestartService
    {
        [DllImport("CoreServices", EntryPoint = "LSOpenApplication")]
        private static extern int LSOpenApplication(ref Uri appURL, IntPtr param);

        public void RestartApp()
        {
            try
            {
                // If the path is null or empty, the method logs and returns, and the app keeps
                // running.
                var executablePath = NSBundle.MainBundle.ExecutablePath;
                if (string.IsNullOrEmpty(executablePath))
                {
                    Console.WriteLine("Error: Executable path not found.");
                    return;
                }
                Process.Start(new ProcessStartInfo { FileName = executablePath });
                // Exits only after Process.Start returns. If the start throws, the catch logs it
                // and the current process stays alive.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error restarting app: " + ex.Message);
            }
        }
    }
}
