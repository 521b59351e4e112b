/*
 * Maps a search result's type to its list icon. Related result types share one icon, and anything
 * unmatched gets the search icon.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class SearchResultTypeToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a search result gives a null type and falls to the default icon.
            switch ((value as SearchResult)?.Type)
            {
                case SearchTypeEnum.PlannedRide: return "IconRoute.png";
                case SearchTypeEnum.TrackedRide: return "IconTrackedRide.png";
                // Private and public waypoints share one icon.
                case SearchTypeEnum.Waypoint:
                case SearchTypeEnum.PublicWaypoint: return "IconWaypoint.png";
                // Areas and trail systems share one icon.
                case SearchTypeEnum.Area:
                case SearchTypeEnum.TrailSystem: return "IconRideArea.png";
                case SearchTypeEnum.Dealer: return "IconDealer.png";
                case SearchTypeEnum.Collection: return "IconCollection.png";
                // Points of interest and sponsors share one icon.
                case SearchTypeEnum.Poi:
                case SearchTypeEnum.Sponsor: return "IconPoi.png";
                // Unlisted types and null both show the generic search icon.
                default: return "IconSearch.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
