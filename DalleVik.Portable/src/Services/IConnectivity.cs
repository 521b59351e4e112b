using System;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Wrapper over Xamarin.Essentials connectivity so it can be replaced in tests.
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        /// Raised when network access or connection profiles change.
        /// </summary>
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Gets the current network access.
        /// </summary>
        NetworkAccess NetworkAccess { get; }

        /// <summary>
        /// Gets the connection profile(s) for the current network.
        /// </summary>
        /// <returns>The profiles the network connection is using.</returns>
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }
}
