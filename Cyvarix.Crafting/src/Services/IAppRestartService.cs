/*
 * Exposes a single call that restarts the running app.
 */
namespace Cyvarix.Crafting.Services;

public interface IAppRestartService
{
    void RestartApp();
}
