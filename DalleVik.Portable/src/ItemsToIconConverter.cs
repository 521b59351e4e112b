/*
 * Picks a tab icon file name for a set of share items and wraps it in a ColorableImageSource. Null
 * or empty input gives an empty file name.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ItemsToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return new ColorableImageSource(GetIconFile(value as IEnumerable<ShareItem>));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string GetIconFile(IEnumerable<ShareItem> items)
        {
            // The as cast in Convert makes any value that is not a ShareItem sequence null, which
            // gives an empty file name here.
            if (items == null || items.Count()==0)
            {
                return string.Empty;
            }

            // Any mix of two or more items uses the collections icon, whatever their types.
            if (items.Count() > 1)
            {
                return "IconTabsCollections.png";
            }

            switch (items.First().Type)
            {
                case EntityType.Collection:
                    return "IconTabsCollections.png";
                case EntityType.PlannedRide:
                    return "IconTabsRoutes.png";
                case EntityType.TrackedRide:
                    return "IconTabsRides.png";
                case EntityType.Waypoint:
                    return "IconTabsPlaces.png";
                // Entity types not listed above fall back to the rides icon.
                default:
                    return "IconTabsRides.png";
            }
        }
    }
}
