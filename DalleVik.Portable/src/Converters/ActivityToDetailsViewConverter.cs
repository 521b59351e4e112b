/*
 * Creates the activity page's details view for collections, geofences and waypoints, and hands it
 * the bound item so the view can bind to it.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Pages.CommunityTab;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ActivityToDetailsViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as ActivityListItem;
            ActivityPageDetailsViewBase view;
            switch (item?.EntityType)
            {
                case EntityType.Collection: view = new CollectionActivityPageDetailsView(); break;
                case EntityType.Geofence: view = new GeofenceActivityPageDetailsView(); break;
                case EntityType.Waypoint: view = new WaypointActivityPageDetailsView(); break;
                // Other entity types, and a value that is not an ActivityListItem, return null
                // here, before the Item assignment, so view is never used unassigned.
                default: return null;
            }
            view.Item = item;
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
