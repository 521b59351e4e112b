/*
 * Shows a flag as the localized On or Off text and reads that text back for two-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class BooleanToOnOffStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool on && on ? StringResources.On : StringResources.Off;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only text equal to StringResources.On gives true; Off, null or any other text gives
            // false.
            return Equals(value, StringResources.On);
        }
    }
}
