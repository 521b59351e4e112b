/*
 * Shows a count only when it is positive, leaving the text empty otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class IntGreaterThanZeroToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null becomes 0. Fractions are rounded by Convert.ToInt32, with 2.5 giving 2.
            var count = System.Convert.ToInt32(value ?? 0);
            // Zero and negative counts give an empty string rather than "0".
            return count > 0 ? count.ToString(culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
