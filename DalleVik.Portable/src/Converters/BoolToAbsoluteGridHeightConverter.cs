using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// A row or column takes the size in the parameter (Auto without one) while the value is true, else none.
    /// </summary>
    public class BoolToAbsoluteGridHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool shown && shown))
                return new GridLength(0);
            return parameter == null ? GridLength.Auto : new GridLength(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
