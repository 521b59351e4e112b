/*
 * Maps an EntityColor value to its palette colour through ColorPalette.EntityColor; null or any
 * other type falls back to Color.Default.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EntityColorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is EntityColor color ? ColorPalette.EntityColor(color) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
