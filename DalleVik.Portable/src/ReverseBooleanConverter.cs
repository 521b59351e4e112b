/*
 * Inverts a bool in both directions. Null and any non-bool value count as false, so they come out
 * as true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ReverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
