// Stand-in for XLabs.Platform's network service: a host is reachable when its name resolves within the timeout.
using System;
using System.Net;
using System.Threading.Tasks;

namespace XLabs.Platform.Services
{
    public enum NetworkStatus { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork, ReachableViaUnknownNetwork }

    public interface INetwork
    {
        event Action<NetworkStatus> ReachabilityChanged;

        Task<bool> IsReachable(string host, TimeSpan timeout);
    }

    public class Network : INetwork
    {
        // This machine's connection does not change while the app runs, so nothing raises it.
        public event Action<NetworkStatus> ReachabilityChanged;

        public async Task<bool> IsReachable(string host, TimeSpan timeout)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            var lookup = Dns.GetHostAddressesAsync(host);
            try
            {
                return await Task.WhenAny(lookup, Task.Delay(timeout)) == lookup && (await lookup).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
