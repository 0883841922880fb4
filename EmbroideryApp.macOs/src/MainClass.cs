/*
 * Entry point: initialises AppKit, installs AppDelegate and runs the application loop.
 */
using AppKit;

namespace EmbroideryApp.macOs
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }
    }
}
