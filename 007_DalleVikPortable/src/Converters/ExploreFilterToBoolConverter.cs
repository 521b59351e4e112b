using System;
using System.Globalization;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is ExploreFilterSet) == (parameter?.ToString() == bool.TrueString.ToLowerInvariant() || true.Equals(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
