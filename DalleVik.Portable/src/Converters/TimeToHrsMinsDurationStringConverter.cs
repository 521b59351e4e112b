using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Shows a duration (a TimeSpan or seconds) as hours and minutes, e.g. 2h 5m.
    /// </summary>
    public class TimeToHrsMinsDurationStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var time = value is TimeSpan span ? span : TimeSpan.FromSeconds(System.Convert.ToDouble(value ?? 0d));
            return $"{(int)time.TotalHours}h {time.Minutes}m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
