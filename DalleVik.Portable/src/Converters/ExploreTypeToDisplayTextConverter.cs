/*
 * Maps an Explore mode to the localized title of its button.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreTypeToDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-enum value is treated as Default, so it shows the general Explore
            // title, as does any enum member without its own case.
            switch (value is ExploreType type ? type : ExploreType.Default)
            {
                case ExploreType.Events: return StringResources.ExploreEventsBtn;
                case ExploreType.Rides: return StringResources.ExploreRidesBtn;
                case ExploreType.Places: return StringResources.ExplorePlacesBtn;
                default: return StringResources.ExploreTitle;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
