using System;
using System.Globalization;
using DalleVik.Portable.Models.Gauge;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Only the gauges that open a page when tapped (trouble codes, next service) show a chevron.
    /// </summary>
    public class GaugeValueToChevronConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IGaugeValues gauge && (gauge.GaugeType == GaugeType.DtcCode || gauge.GaugeType == GaugeType.NextService);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
