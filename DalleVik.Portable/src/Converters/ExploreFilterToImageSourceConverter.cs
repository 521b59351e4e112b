/*
 * Picks the icon file name for an Explore filter chip. A parameter of "true" takes priority and
 * shows a close icon; after that come the generic filter string and then the concrete filter type.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked before the value, so with "true" any value, including null, gets the close
            // icon.
            if (parameter?.ToString() == "true")
                return "IconClose.png";
            if (value is string text)
                return text == StringResources.ExploreFilterFilter ? "IconFilter.png" : null;
            switch (value)
            {
                // The cases are tested in order, so if one filter type derived from another, the
                // earlier case would win.
                case DateFilter _: return "IconFilterDate.png";
                case LengthFilter _: return "IconFilterLength.png";
                case LocationFilter _: return "IconFilterLocation.png";
                case RatingFilter _: return "IconRating.png";
                case VehicleTypeFilter _: return "IconFilterVehicleType.png";
                // Unlisted filters and null give no image.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
