using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable.Extensions
{
    public static class NetworkAccessExtensions
    {
        public static InternetAccess ToInternetAccess(this NetworkAccess access)
        {
            switch (access)
            {
                case NetworkAccess.Internet:
                    return InternetAccess.Available;
                case NetworkAccess.Unknown:
                    return InternetAccess.Unknown;
                default:
                    return InternetAccess.Unavailable;
            }
        }

        /// <summary>Unknown is tried: only a known lack of access stops a call.</summary>
        public static bool CanMakeNetworkCall(this InternetAccess access) => access != InternetAccess.Unavailable;
    }
}
