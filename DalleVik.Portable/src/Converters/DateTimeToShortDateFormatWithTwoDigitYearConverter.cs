/*
 * Shows a DateTime through ToShortDateFormatWithTwoDigitYear without local-time conversion;
 * DateTime.MinValue, null or any non-DateTime value gives an empty string, so unset dates stay
 * blank.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class DateTimeToShortDateFormatWithTwoDigitYearConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date && date != DateTime.MinValue ? date.ToShortDateFormatWithTwoDigitYear() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
