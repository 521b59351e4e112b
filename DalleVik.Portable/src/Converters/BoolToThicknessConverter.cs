/*
 * Switches a margin or padding between two Thickness values set on the converter; a true bool
 * picks TrueThickness, and false, null or other values pick FalseThickness.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class BoolToThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Left unset, either property is a zero thickness on every side.
        /// </summary>
        public Thickness TrueThickness { get; set; }

        public Thickness FalseThickness { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? TrueThickness : FalseThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
