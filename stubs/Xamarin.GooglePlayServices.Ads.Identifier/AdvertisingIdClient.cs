// Stands in for Google Play services' advertising-ID client: Play services are absent here, so asking for the ID fails as it does on a device without them.
using Android.Content;

namespace Google.Ads.Identifier
{
    public class AdvertisingIdClient : Java.Lang.Object
    {
        public static Info GetAdvertisingIdInfo(Context context) => throw new Java.IO.IOException("Google Play services is not available");

        public sealed class Info : Java.Lang.Object
        {
            public string Id { get; }
        }
    }
}
