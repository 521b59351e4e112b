/*
 * Handles Firebase Cloud Messaging callbacks. New registration tokens go to Localytics, and data
 * messages that carry a "message" entry become a local notification that opens MainActivity when
 * tapped. LocalServices.NotificationHelpers chooses the channel and builds the notification; this
 * class supplies the tap intent and posts the result.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;

using Firebase.Messaging;

using LocalyticsXamarin.Android;

namespace DalleVik.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            Localytics.PushRegistrationId = token;
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data != null)
            {
                // Only a "message" key produces a notification. The attachment URL and the
                // notification id fall back to empty strings when absent.
                if (message.Data.ContainsKey("message"))
                {
                    var attachment = message.Data.ContainsKey("ll_attachment_url") ? message.Data["ll_attachment_url"] : string.Empty;
                    var channelId = LocalServices.NotificationHelpers.GetChannelIdFromNotificationData(this, message.Data);
                    var notificationId = message.Data.ContainsKey("notificationId") ? message.Data["notificationId"] : string.Empty;
                    ShowNotification(notificationId, message.Data["message"], attachment, channelId);
                }
                
                // Runs for every data message, including those without a "message" key.
                Localytics.HandlePushNotificationOpened(new Intent(ApplicationContext, typeof(MainActivity)));
            }
        }

        private void ShowNotification(string notificationId, string message, string attachment, string channelId)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Intent intent = new Intent(ApplicationContext, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                // The notification id travels as an extra so MainActivity can read it after a tap.
                // ClearTop closes any activities above an existing MainActivity instead of
                // stacking a new one.
                intent.PutExtra("NotificationId", notificationId);

                // Request code 0 with UpdateCurrent means a newer notification's extras overwrite
                // the pending intent of an older one. OneShot lets the intent fire only once.
                PendingIntent pIntent = PendingIntent.GetActivity(ApplicationContext, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);

                var builder = LocalServices.NotificationHelpers.BuildNotification(this, pIntent, message, attachment, channelId);

                var manager = (NotificationManager)GetSystemService(NotificationService);
                // Fixed id 0 makes each new notification replace the previous one.
                manager.Notify(0, builder);
            }
        }
    }
}
