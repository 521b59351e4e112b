/*
 * Turns a bound DateTime into short day-and-time text using the ToDayShortTime extension, and
 * shows an empty string for DateTime.MinValue or for any value that is not a DateTime; ConvertBack
 * always returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class DateTimeToPartialDayShortTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DateTime.MinValue is treated as "no date", so it shows blank rather than a formatted
            // date.
            if (value is DateTime dateTime && dateTime != DateTime.MinValue)
            {
                return dateTime.ToDayShortTime();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No conversion needed
            return null;
        }
    }
}
