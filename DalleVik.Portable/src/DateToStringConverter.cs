/*
 * Formats a bound DateTime with ToShortDateFormat. A null value or any value that is not a
 * DateTime gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The as cast yields null for any value that is not a boxed DateTime.
            var date = value as DateTime?;
            if (date is null || date.Value == null)
            {
                return string.Empty;
            }
            return date.Value.ToShortDateFormat();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
