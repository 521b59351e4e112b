/*
 * Gives a section title for an Explore filter. The listed filter types get fixed localized titles,
 * and any other filter supplies its own display text.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterToTypeDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateFilter _: return StringResources.ExploreFilterDateTitle;
                case LengthFilter _: return StringResources.ExploreFilterLengthTitle;
                case LocationFilter _: return StringResources.ExploreFilterLocationPageText;
                case RatingFilter _: return StringResources.ExploreFilterMinumumRating;
                // A filter type not listed above, such as a vehicle type filter, falls back to its
                // display text. A value that is not a filter gives null.
                default: return (value as IExploreFilter)?.GetDisplayText();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
