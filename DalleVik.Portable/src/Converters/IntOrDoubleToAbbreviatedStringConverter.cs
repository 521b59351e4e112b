/*
 * Abbreviates counts with M and K suffixes, rounding to at most one decimal place.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Shortens large counts: 1234 shows as 1.2K, 2500000 as 2.5M.
    /// </summary>
    public class IntOrDoubleToAbbreviatedStringConverter : IValueConverter
    {
        /// <summary>
        /// Uses the absolute value for the thresholds, so -2500 gives "-2.5K". Null counts as 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = System.Convert.ToDouble(value ?? 0d);
            if (Math.Abs(number) >= 1000000)
                return (number / 1000000d).ToString("0.#", culture) + "M";
            if (Math.Abs(number) >= 1000)
                return (number / 1000d).ToString("0.#", culture) + "K";
            // Below 1000 the number is only rounded: 999 shows as "999" and 12.34 as "12.3".
            return number.ToString("0.#", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
