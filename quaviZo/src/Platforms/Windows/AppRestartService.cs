/*
 * Restarts the running app through the Windows App SDK lifecycle API with an empty argument
 * string.
 */
using Cyvarix.Crafting.Services;
using Microsoft.Windows.AppLifecycle;

namespace quaviZo.Platforms.Windows;


public class AppRestartService: IAppRestartService
{
    public void RestartApp()
    {
        AppInstance.Restart("");
    }
}
