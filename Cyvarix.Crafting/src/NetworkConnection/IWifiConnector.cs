/*
 * Declares Wi-Fi operations: asynchronous listing of available and connected SSIDs, connecting
 * with a password and checking the current network, plus synchronous binding release and
 * location-permission requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NetworkConnection
{
    public interface IWifiConnector
    {
        Task<IEnumerable<string>> GetAvailableNetworksAsync(bool discard5GHz);
        Task<IEnumerable<string>> GetConnectedSSIDsAsync();
        Task<bool> ConnectToWifi(string ssid, string password);
        Task<bool> IsDeviceOnDesiredNetworkAsync(string ssid);
        void ReleaseNetworkBinding();
        bool ObtainPermissionToLocationIfNeeded();
    }
}
