/*
 * Maps a bound notification type to a banner colour: one type gives green, two give gray, and
 * every other value falls through to red.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Banner tint by notification type: green when applied, gray while pending, red otherwise.
    /// </summary>
    public class ActiveAlertBannerColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast to a nullable enum yields null for a null or non-enum value, which matches
            // no case and so lands on red.
            switch (value as NotificationTypeEnum?)
            {
                case NotificationTypeEnum.IgnitionSecurityUpdated:
                    return ColorPalette.Green;
                case NotificationTypeEnum.RemoteWakeIsProcessing:
                case NotificationTypeEnum.SecuritySettingChangePending:
                    return Color.Gray;
                default:
                    return ColorPalette.Red;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
