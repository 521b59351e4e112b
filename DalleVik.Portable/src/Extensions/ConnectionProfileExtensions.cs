/*
 * Maps a Xamarin.Essentials ConnectionProfile onto the app's NetworkType one for one for
 * Bluetooth, Cellular, Ethernet and WiFi. Any other profile becomes NetworkType.Unknown.
 */
using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable.Extensions
{
    public static class ConnectionProfileExtensions
    {
        public static NetworkType ToNetworkType(this ConnectionProfile connectionProfile)
        {
            switch (connectionProfile)
            {
                case ConnectionProfile.Bluetooth:
                    return NetworkType.Bluetooth;
                case ConnectionProfile.Cellular:
                    return NetworkType.Cellular;
                case ConnectionProfile.Ethernet:
                    return NetworkType.Ethernet;
                case ConnectionProfile.WiFi:
                    return NetworkType.WiFi;
                default:
                    return NetworkType.Unknown;
            }
        }
    }
}
