using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Capitalizes each word of a text and lowers the rest ("JOHN'S SHOP" shows as "John's Shop").
    /// </summary>
    public class StringToTitleCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower()) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
