// Stands in for the Localytics Android SDK binding: analytics and push registration are kept in memory; nothing is sent.
using System.Collections.Generic;
using Android.Content;

namespace LocalyticsXamarin.Android
{
    public static class Localytics
    {
        static readonly Dictionary<string, object> options = new Dictionary<string, object>();
        public static string PushRegistrationId { get; set; }
        public static void SetOption(string key, string value) => options[key] = value;
        public static void AutoIntegrate(global::Android.App.Application application) { }
        public static bool HandlePushNotificationOpened(Intent intent) => intent != null;
    }
}
