/*
 * Formats TimeSpan values for Xamarin.Forms bindings in one of two fixed styles chosen at
 * construction; conversion is one-way, and any value that is not a TimeSpan shows as an empty
 * string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public enum Granularity
    {
        HoursMinutesSeconds,
        DaysHours,
    }

    /// <summary>
    /// Shows a TimeSpan as 01:30:00 (hours, minutes, seconds) or as 2d 5h (days, hours).
    /// </summary>
    public class TimeSpanConverter : IValueConverter
    {
        private readonly Granularity granularity;

        public TimeSpanConverter(Granularity granularity)
        {
            this.granularity = granularity;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan span))
                return string.Empty;
            if (granularity == Granularity.HoursMinutesSeconds)
                return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
            // Minutes and seconds are dropped; under a day only the hours show, e.g. 5h.
            return span.Days > 0 ? $"{span.Days}d {span.Hours}h" : $"{span.Hours}h";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
