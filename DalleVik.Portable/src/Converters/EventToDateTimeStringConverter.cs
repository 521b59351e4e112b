/*
 * Formats an event's time span for display with the ToPartialFullDateWithYearShortTime extension,
 * after converting both ends to local time.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// An event's local start, and its end when it has one.
    /// </summary>
    public class EventToDateTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Event e))
                return string.Empty;
            var start = e.StartDate.ToLocalTime().ToPartialFullDateWithYearShortTime();
            // Start and end are joined by " - "; with no EndDate only the start appears, and
            // anything that is not an Event gives an empty string.
            return e.EndDate.HasValue ? $"{start} - {e.EndDate.Value.ToLocalTime().ToPartialFullDateWithYearShortTime()}" : start;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
