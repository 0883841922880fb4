/*
 * Handles Wi-Fi on macOS through CoreWLAN's shared client, visiting every Wi-Fi interface it
 * reports. Each method does its work synchronously and wraps the result in a completed Task. Scans
 * pass a null name so that all visible networks are returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NetworkConnection;

namespace EmbroideryApp.macOs
{
    public class WifiConnector : IWifiConnector
    {
        public WifiConnector()
        {
        }

        public bool ObtainPermissionToLocationIfNeeded()
        {
            var locationManager = new CoreLocation.CLLocationManager();
            locationManager.RequestAlwaysAuthorization();
            // The status is read right after the request, so a prompt still awaiting the user
            // gives false. Only Authorized counts as granted.
            return CoreLocation.CLLocationManager.Status == CoreLocation.CLAuthorizationStatus.Authorized;
        }

        public Task<IEnumerable<string>> GetConnectedSSIDsAsync()
        {
            var ss = new List<string>();
            // The permission result does not gate the loop. Interfaces with a null or empty Ssid,
            // such as ones not joined to a network, are skipped.
            this.ObtainPermissionToLocationIfNeeded();
            foreach (var interface_ in CoreWlan.CWWiFiClient.SharedWiFiClient.Interfaces)
            {
                var ssid = interface_.Ssid;
                if (!String.IsNullOrEmpty(ssid))
                    ss.Add(ssid);
            }
            return Task.FromResult((IEnumerable<string>)ss);
        }

        public Task<bool> IsDeviceOnDesiredNetworkAsync(string ssid)
        {
            // Returns true for any ssid without checking the current network.
            return Task.FromResult<bool>(true);
        }

        public Task<bool> ConnectToWifi(string ssid, string password)
        {
            var wiFiClient = CoreWlan.CWWiFiClient.SharedWiFiClient;
            bool connected = false;
            Foundation.NSError errors = null;
            // connected holds the outcome of the last association attempt. An interface whose scan
            // returns null resets it to false, so with two interfaces the later one decides the
            // result. Failure details land in errors and are not returned.
            foreach (var interface_ in wiFiClient.Interfaces)
            {
                var networks = interface_.ScanForNetworksWithName(null, out errors); // passin nil means search for all SSID
                if (networks != null)
                {
                    foreach (var network in networks)
                    {
                        if (network.Ssid == ssid)
                        {
                            connected = interface_.AssociateToNetwork(network, password, out errors);
                        }
                    }
                }
                else
                {
                    connected = false;
                }
            }
            return Task.FromResult<bool>(connected);
        }

        public Task<IEnumerable<string>> GetAvailableNetworksAsync(bool discard5GHz)
        {
            var ss = new List<string>();
            Foundation.NSError errors = null;
            foreach (var interface_ in CoreWlan.CWWiFiClient.SharedWiFiClient.Interfaces)
            {
                // Every SSID from every interface is added, so a name seen by two interfaces or by
                // several access points appears more than once. The discard5GHz argument does not
                // affect the list.
                var networks = interface_.ScanForNetworksWithName(null, out errors); // passin nil means search for all SSID
                if (networks != null)
                {
                    foreach (var network in networks)
                    {
                        var ssid = network.Ssid;
                        if (!String.IsNullOrEmpty(ssid))
                            ss.Add(ssid);
                    }
                }
            }
            return Task.FromResult((IEnumerable<string>)ss);
        }

        public void ReleaseNetworkBinding()
        {
            // There is nothing to release here.
            return;
        }
    }
}
