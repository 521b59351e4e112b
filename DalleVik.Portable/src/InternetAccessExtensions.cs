using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable
{
    public static class InternetAccessExtensions
    {
        /// <summary>
        /// A call is tried unless the internet is known to be out of reach.
        /// </summary>
        public static bool CanMakeNetworkCall(this InternetAccess access) => access != InternetAccess.Unavailable;

        public static InternetAccess ToInternetAccess(this NetworkAccess access) =>
            access == NetworkAccess.Internet || access == NetworkAccess.ConstrainedInternet ? InternetAccess.Available
            : access == NetworkAccess.Unknown ? InternetAccess.Unknown : InternetAccess.Unavailable;
    }
}
