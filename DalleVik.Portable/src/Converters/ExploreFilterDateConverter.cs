/*
 * Builds a date-range label from today to the end of this week or this month, inserting both dates
 * as month/day into the bound format string, or into "{0} - {1}" when none is bound.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var today = DateTime.Today;
            // ThisMonth ends on the month's last day; otherwise the range ends on Saturday: a
            // Wednesday adds 6 - 3 = 3 days, a Sunday adds 6, and a Saturday adds 0.
            var last = parameter is DateType type && type == DateType.ThisMonth
                ? new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month))
                : today.AddDays(DayOfWeek.Saturday - today.DayOfWeek);
            return string.Format(culture, value as string ?? "{0} - {1}", today.ToString("M/d", culture), last.ToString("M/d", culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
