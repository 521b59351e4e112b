using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// The character of the text at the index in the parameter, blank past its end.
    /// </summary>
    public class StringElementAtOrDefaultToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var index = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
            return index < text.Length ? text[index].ToString() : string.Empty;
        }

        // The targets bind TwoWay by default, so Xamarin.Forms calls this after each Convert; the source is left as it is.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
