/*
 * Turns a byte count, given as any value whose string form parses as a double, into a localized MB
 * or GB text. Null or unparsable input gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class NumberToBytesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value==null)
            {
                return string.Empty;
            }

            if (!double.TryParse(value.ToString(), out double bytes))
            {
                return string.Empty;
            }

            var mb = bytes / 1024 / 1024;
            // The switch happens at 1000 MB, not 1024. For example, 1,073,741,824 bytes is 1024
            // MB, which shows as "1.0" GB.
            if (mb >= 1000)
            {
                var gb = mb / 1024;
                return string.Format(StringResources.GbText, gb.ToString("0.0"));
            }
            else
            {
                // The int cast truncates, so 1.9 MB shows as "1".
                return string.Format(StringResources.MbText, ((int)mb).ToString());
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
