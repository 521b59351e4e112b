/*
 * Builds a details view for an activity list item according to its entity type, so each cell shows
 * the layout for what it lists.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages.CommunityTab;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ActivityListItemToDetailsViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each conversion creates a new view; entity types without a case here, and values
            // that are not an ActivityListItem, give null, so no view is shown.
            switch ((value as ActivityListItem)?.EntityType)
            {
                case EntityType.Event: return new EventActivityListItemDetailsView();
                case EntityType.PlannedRide: return new PlannedRideActivityListItemDetailsView();
                case EntityType.TrackedRide: return new TrackedRideActivityListItemDetailsView();
                case EntityType.Waypoint: return new WaypointActivityListItemDetailsView();
                case EntityType.Collection: return new CollectionActivityListItemDetailsView();
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
