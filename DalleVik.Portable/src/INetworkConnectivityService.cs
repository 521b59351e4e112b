/*
 * Reports internet access through a property and an event carrying an InternetAccess value, plus
 * network type, carrier name and a network-call check.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public interface INetworkConnectivityService
    {
        event EventHandler<InternetAccess> InternetAccessChanged;
        InternetAccess InternetAccess { get; }
        NetworkType NetworkType { get; }
        bool CanMakeNetworkCall();
        string Carrier { get; }
    }
}
