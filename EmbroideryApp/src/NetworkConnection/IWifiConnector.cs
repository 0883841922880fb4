using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace NetworkConnection
{
    /// <summary>
    /// Platform contract for listing, joining and checking Wi-Fi networks. Listing available
    /// networks must not be used without an internet connection, and it can drop 5 GHz networks on
    /// request. The connected-SSID query returns a sequence, which may hold several entries or
    /// none. After connecting, ReleaseNetworkBinding undoes the network bind. On Android, the
    /// location permission check is where permission is requested.
    /// </summary>
    public interface IWifiConnector
    {
        /// <summary>
        /// This function will fetch the available networks, do not use when there is no internet connection available.
        /// </summary>
        /// <param name="discard5GHz"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetAvailableNetworksAsync(bool discard5GHz);

        /// <summary>
        /// This function returns the SSID of the current Wifi connection.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<string>> GetConnectedSSIDsAsync();

        /// <summary>
        /// This function will set the device on the desired network with the ssid and password as per function arguments
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<bool> ConnectToWifi(string ssid, string password);

        /// <summary>
        /// This function checks if the device is already on the desired network SSID
        /// </summary>
        /// <param name="ssid"></param>
        /// <returns></returns>
        Task<bool> IsDeviceOnDesiredNetworkAsync(string ssid);

        /// <summary>
        /// This function releases the network bind after making the connection.
        /// </summary>
        void ReleaseNetworkBinding();

        /// <summary>
        /// on android this will request permission element for android devices.
        /// </summary>
        /// <returns></returns>
        bool ObtainPermissionToLocationIfNeeded();
    }
}
