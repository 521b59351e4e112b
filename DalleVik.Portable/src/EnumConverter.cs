/*
 * Turns an enum value into its display text for one-way bindings; a value that isn't an Enum makes
 * the cast throw.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class EnumConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = ((Enum)value);
            return result.GetDisplayValue();
        }

        /// <summary>
        /// Any binding that pushes values back to the source would reach this throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
