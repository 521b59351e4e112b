/*
 * Gives the text shown for an Explore filter chip.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterToDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings pass through unchanged, and a filter set shows no text. A filter shows its
            // own display text, and anything else, including null, gives null.
            return value is string text ? text : value is ExploreFilterSet ? null : (value as IExploreFilter)?.GetDisplayText();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
