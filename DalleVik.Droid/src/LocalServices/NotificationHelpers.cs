using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;

namespace DalleVik.Droid.LocalServices
{
    public static partial class NotificationHelpers
    {
        /// <summary>
        /// Builds a notification.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="pendingIntent">The pending intent to launch the activity.</param>
        /// <param name="message">Body of notification</param>
        /// <param name="attachment">Image URL for large image</param>
        public static Notification BuildNotification(Context context, PendingIntent pendingIntent, string message, string attachment, string channelId)
        {
            // The big picture style is applied only on API 26 and above. Older builds show plain
            // text.
            Notification.BigPictureStyle style = new Notification.BigPictureStyle();

            if (!string.IsNullOrEmpty(attachment))
            {
                // The image is fetched synchronously here, so this call blocks until the download
                // finishes or fails.
                Bitmap myBitmap = GetBitmapfromUrl(attachment);
                if(myBitmap != null) style.BigPicture(myBitmap);
            }

            Notification notification;
            // From API 26 on, a notification must name a channel. The compat path ignores
            // channelId.
            if((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                notification = new Notification
                                    .Builder(context, channelId)
                                    .SetContentTitle(context.GetString(Resource.String.app_name))
                                    .SetContentText(message)
                                    .SetSmallIcon(Resource.Mipmap.Icon)
                                    .SetContentIntent(pendingIntent)
                                    .SetStyle(style)
                                    .Build();
            }
            else
            {
                notification = new NotificationCompat
                                    .Builder(context)
                                    .SetContentTitle(context.GetString(Resource.String.app_name))
                                    .SetContentText(message)
                                    .SetSmallIcon(Resource.Mipmap.Icon)
                                    .SetContentIntent(pendingIntent)
                                    .Build();
            }

            // Flags are replaced, not combined: AutoCancel is the only flag set, so tapping
            // dismisses the notification.
            notification.Flags = NotificationFlags.AutoCancel;

            return notification;
        }

        /// <summary>
        /// Gets notification channel ID from notification data, or returns a default value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">Notification data as a dictionary.</param>
        public static string GetChannelIdFromNotificationData(Context context, IDictionary<string, string> data)
        {
            return context.GetString(Resource.String.default_notification_channel_id);
        }

        /// <summary>
        /// Downloads and decodes the image at the URL; null if either fails.
        /// </summary>
        static Bitmap GetBitmapfromUrl(string imageUrl)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                using (var stream = client.GetStreamAsync(imageUrl).GetAwaiter().GetResult())
                    return BitmapFactory.DecodeStream(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
