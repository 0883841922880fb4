using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using System;
using System.Linq;
using EmbroideryApp.Models;

namespace EmbroideryApp.Services
{
    /// <summary>
    /// A service to monitor the connectivity of the application on the current device.
    /// </summary>
    public class AppConnectivityService : IAppConnectivityService
    {
        /// <summary>
        /// Creates a new <see cref="AppConnectivityService"/> instance.
        /// </summary>
        public AppConnectivityService()
        {
            // Connectivity is static, so this subscription holds the service alive until Dispose
            // removes it.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        /// <summary>
        /// Handles the connectivity change event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments containing the connectivity state.</param>
        private void OnConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
        {
            bool isConnected = e.NetworkAccess == NetworkAccess.Internet;
            // Only the Internet access level counts as connected here; no connection profile check
            // is made, so a message can report true while IsConnected returns false.
            WeakReferenceMessenger.Default.Send(new ConnectivityMessage() { IsConnected = isConnected });
        }

        /// <summary>
        /// Indicates whether the device can connect to the internet.
        /// </summary>
        /// <returns>Returns <c>true</c> if the device can connect to the internet; otherwise, <c>false</c>.</returns>
        public bool IsConnected()
        {
            if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            // An Internet access level alone is not enough; with no connection profile listed, the
            // device is still reported as offline.
            if (Connectivity.ConnectionProfiles.Count() == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the service and releases resources.
        /// </summary>
        public void Dispose()
        {
            // Must match the handler added in the constructor, or the static event keeps this
            // instance alive.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
    }
}
