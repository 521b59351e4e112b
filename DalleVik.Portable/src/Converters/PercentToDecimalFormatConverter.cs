/*
 * Scales a percentage down by 100 for a progress control.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Turns a percentage (0-100) into a progress value (0-1).
    /// </summary>
    public class PercentToDecimalFormatConverter : IValueConverter
    {
        /// <summary>
        /// Null becomes 0. Values are not clamped, so 50 gives 0.5 but 150 gives 1.5 and -10 gives
        /// -0.1.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value ?? 0d) / 100d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
