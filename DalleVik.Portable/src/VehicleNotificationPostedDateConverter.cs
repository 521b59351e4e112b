/*
 * Produces "posted on" text from a bound DateTime, using the month-day-year format. A blank
 * formatted date gives an empty string instead of a bare label.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class VehicleNotificationPostedDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, or the cast throws.
            var localValue = DateTimeFormatExtensions.ToMonthDayYearFormat((DateTime)value);
            if (string.IsNullOrWhiteSpace(localValue))
            {
                return string.Empty;
            }
            return StringResources.VehicleNotificationPostedOn + " " + localValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
