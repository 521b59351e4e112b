/*
 * Wraps the static Xamarin.Essentials connectivity API behind IConnectivity and reads network
 * state live on each access.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services
{
	public class EssentialsConnectivityWrapper : IConnectivity
    {
		public EssentialsConnectivityWrapper()
		{
			// Each instance relays the static event with its original sender and arguments.
			Connectivity.ConnectivityChanged += (s, e) => {
				ConnectivityChanged?.Invoke(s, e);
			};
		}
		
		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

		public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;
		
		public IEnumerable<ConnectionProfile> ConnectionProfiles => Connectivity.ConnectionProfiles;
	}
}
