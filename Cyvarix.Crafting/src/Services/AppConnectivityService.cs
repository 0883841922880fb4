/*
 * Forwards connectivity changes as ConnectivityMessage through WeakReferenceMessenger and answers
 * on-demand connectivity checks. The constructor subscribes to the static Connectivity event, so
 * every instance keeps receiving changes until Dispose unsubscribes it.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using System.Linq;

namespace Cyvarix.Crafting.Services
{
    public class AppConnectivityService : IAppConnectivityService
    {
        public AppConnectivityService()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access counts as connected; ConstrainedInternet or Local access
            // is reported as false.
            var isConnected = e.NetworkAccess == NetworkAccess.Internet;
            WeakReferenceMessenger.Default.Send(new ConnectivityMessage()
            {
                IsConnected = isConnected
            });
        }

        /// <summary>
        /// Requires both Internet access and at least one connection profile; either check failing
        /// gives false.
        /// </summary>
        public bool IsConnected()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            var profiles = Connectivity.ConnectionProfiles;
            if (profiles.Count() == 0)
                return false;

            return true;
        }

        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
    }
}
