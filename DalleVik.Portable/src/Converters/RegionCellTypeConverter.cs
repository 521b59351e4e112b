/*
 * Chooses whether the region field of a profile is a picker or free text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class RegionCellTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A picker is shown only when the bound flag is a boxed true. Null or false gives a
            // text input.
            return value is bool hasStateProvince && hasStateProvince ? ProfileInputCellType.Picker : ProfileInputCellType.TextInput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
