/*
 * Wraps Xamarin.Essentials connectivity to expose the current internet access, a preferred network
 * type, and the cellular carrier name. Derived classes supply the carrier name. The class
 * subscribes to connectivity changes at construction and compares each change, after mapping it to
 * InternetAccess, with the last known value. It reports only real changes, both through an
 * event-hub message and through the InternetAccessChanged event.
 */
using System;
using System.Linq;
using Splat;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable
{
    public abstract class NetworkConnectivityService : INetworkConnectivityService, IEnableLogger
    {
        private readonly IEventHub eventHub;
        private readonly IConnectivity connectivity;
        private string carrier;

        public NetworkConnectivityService(IEventHub eventHub, IConnectivity connectivity)
        {
            this.eventHub = eventHub;
            this.connectivity = connectivity;
            // The baseline is captured before subscribing, so the first change event is compared
            // with the state at construction.
            this.access = this.InternetAccess;
            this.connectivity.ConnectivityChanged += this.Connectivity_ConnectivityChanged;
        }

        public event EventHandler<InternetAccess> InternetAccessChanged;

        public string Carrier
        {
            get
            {
                // The carrier is cached once it is non-blank; a null or whitespace result is
                // queried again on every read.
                if (string.IsNullOrWhiteSpace(this.carrier))
                {
                    this.carrier = this.GetCellularProvider();
                }

                return this.carrier;
            }
        }

        public InternetAccess InternetAccess => this.connectivity.NetworkAccess.ToInternetAccess();

        public NetworkType NetworkType
        {
            get
            {
                var connectionProfiles = this.connectivity.ConnectionProfiles;

                if (connectionProfiles == null || !connectionProfiles.Any())
                {
                    return NetworkType.Unknown;
                }

                // WiFi is preferred over Cellular. Otherwise the first profile is used; for
                // example, [Bluetooth, Ethernet] maps from Bluetooth.
                if (connectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    return ConnectionProfile.WiFi.ToNetworkType();
                }
                else if (connectionProfiles.Contains(ConnectionProfile.Cellular))
                {
                    return ConnectionProfile.Cellular.ToNetworkType();
                }

                return connectionProfiles.First().ToNetworkType();
            }
        }

        public bool CanMakeNetworkCall()
        {
            return this.InternetAccess.CanMakeNetworkCall();
        }

        private InternetAccess access;

        protected abstract string GetCellularProvider();

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var newAccess = e.NetworkAccess.ToInternetAccess();
            // The comparison is made after mapping, so raw access changes that map to the same
            // InternetAccess are not reported.
            if (this.access != newAccess)
            {
                this.eventHub.Publish(new NetworkChangedMessage(this.access, newAccess));
                this.InternetAccessChanged?.Invoke(this, newAccess);
                // The stored value is updated only after both notifications run; if a handler
                // throws, the old value stays as the baseline.
                this.access = newAccess;
            }
        }
    }
}
