using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class VehicleConnectionDataToPluginStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ConnectedVehicleData data) || !data.IsPluginDeviceDisconnected)
                return null;
            var text = new FormattedString();
            text.Spans.Add(new Span { Text = StringResources.DeviceDisconnectedTitle });
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
