/*
 * Turns a bound distance into a visibility flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// True once a ride has covered some distance.
    /// </summary>
    public class DistanceToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A double must be above zero, so 0 or a negative value gives false; any other
            // non-null value, such as an int, gives true without its size being checked.
            return value is double meters ? meters > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
