/*
 * Shows a position as a latitude and longitude pair in the given culture.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class LatLonToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each part keeps at most five decimals with trailing zeros dropped, so 47.123456
            // shows as "47.12346". A non-position value gives an empty string.
            return value is ILatLon position ? string.Format(culture, "{0:0.#####}, {1:0.#####}", position.Latitude, position.Longitude) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
