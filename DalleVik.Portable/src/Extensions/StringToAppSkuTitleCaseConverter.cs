/*
 * One-way converter that shows strings in title case when AppConfig.AppSku is GEM and in upper
 * case otherwise. Non-string values pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class StringToAppSkuTitleCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? (AppConfig.AppSku == AppSku.GEM ? text.ToTitleCase() : text.ToUpper()) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
