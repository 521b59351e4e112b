/*
 * Formats a recording's active riding time as hours and two-digit minutes.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class RideRecordingActiveLengthTimeConverter : IValueConverter
    {
        /// <summary>
        /// When set, its active time is shown instead of the bound value.
        /// </summary>
        public RideRecording RideRecording { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Falls back to the bound TimeSpan, or to zero for null or any other type.
            var time = RideRecording?.ActiveLengthTime ?? (value is TimeSpan span ? span : TimeSpan.Zero);
            // Seconds are dropped, so 3725 seconds shows as "1:02".
            return $"{(int)time.TotalHours}:{time.Minutes:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
