/*
 * One-way Xamarin.Forms converter that turns any bound value into a boolean presence flag.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class ObjectHasValueConverter : IValueConverter
    {
        /// <summary>
        /// Returns boxed true for any non-null value, including an empty string, zero or false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null Testing
            return value == null ? false : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
