using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Height for a width at the aspect (height over width) in the parameter, 16:9 when none is given.
    /// </summary>
    public class WidthToHeightAspectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var aspect = parameter == null ? 9d / 16d : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return System.Convert.ToDouble(value ?? 0d) * aspect;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
