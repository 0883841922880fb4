/*
 * Answers synchronously whether the app currently has a network connection.
 */
namespace Cyvarix.Crafting.Services;

public interface IAppConnectivityService
{
    bool IsConnected();
}
