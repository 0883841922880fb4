using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NetworkConnection
{
    /// <summary>
    /// Wi-Fi access where the app cannot list or join networks itself (the desktop hosts): no
    /// network is offered or joined, so machine setup goes through the IP address or USB.
    /// </summary>
    public class WifiConnector : IWifiConnector
    {
        public Task<IEnumerable<string>> GetAvailableNetworksAsync(bool discard5GHz) => Task.FromResult(Enumerable.Empty<string>());
        public Task<IEnumerable<string>> GetConnectedSSIDsAsync() => Task.FromResult(Enumerable.Empty<string>());
        public Task<bool> ConnectToWifi(string ssid, string password) => Task.FromResult(false);
        public Task<bool> IsDeviceOnDesiredNetworkAsync(string ssid) => Task.FromResult(false);
        public void ReleaseNetworkBinding() { }
        public bool ObtainPermissionToLocationIfNeeded() => true;
    }
}
