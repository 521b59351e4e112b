/*
 * Renders an event's start, converted to local time, optionally followed by " - " and its local
 * end; non-Event values give an empty string.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EventToCommunityDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to true; set it to false to show only the start even when EndDate has a value.
        /// </summary>
        public bool IncludeEndDateTime { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Event e))
                return string.Empty;
            var start = e.StartDate.ToLocalTime().ToPartialFullDateShortTime();
            return IncludeEndDateTime && e.EndDate.HasValue ? $"{start} - {e.EndDate.Value.ToLocalTime().ToPartialFullDateShortTime()}" : start;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
