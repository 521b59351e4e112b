/*
 * Raises a bound integer to a configurable floor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class MinimumIntValueConverter : IValueConverter
    {
        /// <summary>
        /// The floor, set from XAML. It defaults to 0.
        /// </summary>
        public int MinimumValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, -3 with a floor of 1 gives 1 and 7 gives 7. Null counts as 0.
            return Math.Max(System.Convert.ToInt32(value ?? 0), MinimumValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
