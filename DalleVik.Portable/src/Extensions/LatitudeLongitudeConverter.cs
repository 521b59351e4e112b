/*
 * One-way binding converter that shows either the latitude or the longitude of a GeoCoordinate,
 * chosen by IsLatitude, as text with at most five decimals. Any other value becomes an empty
 * string, and converting back throws.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class LatitudeLongitudeConverter : IValueConverter
    {
        public bool IsLatitude { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GeoCoordinate c ? (IsLatitude ? c.Latitude : c.Longitude).ToString("0.#####", culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
