/*
 * Produces coverage-expiry text from a bound DateTime. When the short date format is blank it
 * shows the "never expires" text; otherwise it shows the "expires" text followed by the date.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class VehicleNotificationCoverageExpiresDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, or the cast throws.
            var localValue = DateTimeFormatExtensions.ToShortDateFormat((DateTime)value);
            if (string.IsNullOrWhiteSpace(localValue))
            {
                // Whenever ToShortDateFormat returns blank, that is read as coverage that never
                // expires.
                return StringResources.VehicleNotificationCoverageNeverExpires;
            }
            return StringResources.VehicleNotificationCoverageExpires + " " + localValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
