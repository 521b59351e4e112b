/*
 * Maps an enum to its int value and back again. The unboxing cast only works for enums whose
 * underlying type is int. ConvertBack parses the value's string form, so either a member name or a
 * number is accepted.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class EnumToIntConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            return Enum.Parse(typeof(T), value.ToString());
        }
    }
}
