using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable.Extensions
{
    public static class InternetAccessExtensions
    {
        public static InternetAccess ToInternetAccess(this NetworkAccess access) =>
            access == NetworkAccess.Internet ? InternetAccess.Available : access == NetworkAccess.Unknown ? InternetAccess.Unknown : InternetAccess.Unavailable;

        /// <summary>Unknown access still lets a call be tried; only Unavailable stops it.</summary>
        public static bool CanMakeNetworkCall(this InternetAccess access) => access != InternetAccess.Unavailable;
    }
}
