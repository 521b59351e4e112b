using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// False for a recording still named as it was created ("Ride " and its start time), true once renamed.
    /// </summary>
    public class NonDefaultRideRecordingNameToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            return name != null && !(name.StartsWith("Ride ", StringComparison.Ordinal) && DateTime.TryParse(name.Substring(5), out _));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
