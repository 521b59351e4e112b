using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// The town of the connected data's last known address (the card adds the state), else its coordinates.
    /// </summary>
    public class ConnectedDataToLocationStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as IConnectedData;
            var location = data?.LastRecordedLocation;
            return data?.Address?.City ?? data?.Address?.Locality
                ?? (location == null ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0:F4}, {1:F4}", location.Latitude, location.Longitude));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
