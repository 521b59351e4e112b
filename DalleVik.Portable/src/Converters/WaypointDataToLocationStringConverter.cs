using System;
using System.Globalization;
using DalleVik.Portable.Models.V2;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class WaypointDataToLocationStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as PlannedRideFeature)?.Geometry is PlannedRidePointGeometry point
                ? $"{point.Coordinate.Latitude.ToString("F5", culture)}, {point.Coordinate.Longitude.ToString("F5", culture)}"
                : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
