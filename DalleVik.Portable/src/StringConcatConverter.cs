/*
 * Joins the bound string with the converter parameter. The constructor flag decides which one
 * comes first.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class StringConcatConverter : IValueConverter
    {

        /// <summary>
        /// True by default, which puts the parameter after the value. False puts it in front.
        /// </summary>
        bool addAtEnd;
        public StringConcatConverter(bool addAtEnd = true)
        {
            this.addAtEnd = addAtEnd;
        }
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (!addAtEnd)
            {
                // For example, parameter "Distance: " and value "12 km" give "Distance: 12 km".
                // Null strings count as empty.
                return (string)parameter + (string)value;
            }
            return (string)value + (string)parameter;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
