/*
 * Picks the banner icon for a bound notification type, wrapped as a ColorableImageSource so the
 * view can tint it.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ActiveAlertBannerIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Three types share the pending icon; any other value, including null or a value that
            // is not the enum, gets the warning icon.
            switch (value as NotificationTypeEnum?)
            {
                case NotificationTypeEnum.IgnitionSecurityUpdated:
                case NotificationTypeEnum.RemoteWakeIsProcessing:
                case NotificationTypeEnum.SecuritySettingChangePending:
                    return new ColorableImageSource("IconLocationAlertPending.png");
                default:
                    return new ColorableImageSource("IconWarningTintable.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
