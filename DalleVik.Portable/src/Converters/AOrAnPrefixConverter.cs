using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Puts "a" or "an" before a word by its first letter (an event, a ride).
    /// </summary>
    public class AOrAnPrefixConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
                return text;
            return ("aeiou".IndexOf(char.ToLowerInvariant(text[0])) >= 0 ? "an " : "a ") + text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
