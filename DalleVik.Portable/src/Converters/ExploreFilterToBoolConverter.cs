/*
 * Decides from an Explore filter item whether a bound element shows, with the parameter choosing
 * between two modes.
 */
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
            // A filter set is always false, even when the parameter is "true".
            if (value is ExploreFilterSet)
                return false;
            // With parameter "true", only an enabled filter passes. Otherwise every other value,
            // including null, is true.
            return parameter?.ToString() == "true" ? value is IExploreFilter filter && filter.IsEnabled : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
