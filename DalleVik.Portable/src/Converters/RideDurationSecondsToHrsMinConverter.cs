/*
 * Formats a ride duration as hours and minutes, showing a configurable text when there is no
 * value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class RideDurationSecondsToHrsMinConverter : IValueConverter
    {
        public string DisplayIfNull { get; set; } = string.Empty;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return DisplayIfNull;
            var time = value is TimeSpan span ? span : TimeSpan.FromSeconds(System.Convert.ToDouble(value));
            // Hours are truncated total hours, so they pass 24: 5400 seconds gives "1h 30m" and
            // 90000 gives "25h 0m".
            return $"{(int)time.TotalHours}h {time.Minutes}m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
