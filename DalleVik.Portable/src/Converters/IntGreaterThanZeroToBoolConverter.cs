/*
 * True when the bound number is positive, and false for null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class IntGreaterThanZeroToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null becomes 0, so false. Convert.ToInt32 rounds fractions to the nearest even
            // value, so 0.6 counts as 1 and 0.5 counts as 0.
            return System.Convert.ToInt32(value ?? 0) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
