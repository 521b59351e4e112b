/*
 * Formats a geofence speed limit, taking the bound value as miles per hour. It shows whole
 * kilometres per hour when the app-wide metric setting is on, and whole miles per hour otherwise.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class GeofenceSpeedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as 0. Strings are parsed with the invariant culture, so "45.5" reads the
            // same in every locale.
            var mph = System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture);
            // Metric multiplies by 1.609344, so 30 mph gives 48.28, which "F0" prints as "48".
            return ModelBase.StaticUseMetricUnits
                ? $"{(mph * 1.609344).ToString("F0", culture)} {StringResources.UnitsKilometerPerHourAbbreviation}"
                : $"{mph.ToString("F0", culture)} {StringResources.MilesPerHourAbbreviationString}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
