using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class StringTruncationConverter : IValueConverter
    {
        private readonly int maxLength;

        public StringTruncationConverter(int maxLength)
        {
            this.maxLength = maxLength;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
