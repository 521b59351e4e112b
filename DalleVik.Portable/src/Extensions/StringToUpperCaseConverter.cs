/*
 * One-way converter that upper-cases strings using the current culture rather than the culture
 * argument. Null and non-string values give null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class StringToUpperCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
