/*
 * Turns a flag into one of two colours set on the converter in XAML; anything but a true bool,
 * including null, gets FalseColorIndicatorValue.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class BoolToColorIndicatorConverter : IValueConverter
    {
        /// <summary>
        /// An unset colour property keeps the Color struct's default value.
        /// </summary>
        public Color TrueColorIndicatorValue { get; set; }

        public Color FalseColorIndicatorValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool on && on ? TrueColorIndicatorValue : FalseColorIndicatorValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
