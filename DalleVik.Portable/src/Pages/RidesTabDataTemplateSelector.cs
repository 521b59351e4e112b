/*
 * Picks the list cell template for each selectable list item by the exact runtime type of the
 * model it wraps. Five templates are built once in the constructor, and each creates a new cell
 * bound to the shared page model; anything not matched gets the planned ride template.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Pages
{
    public class RidesTabDataTemplateSelector<T> : DataTemplateSelector where T : ModelBase, Synchronizer2.ISynchronizable
    {
        readonly DataTemplate plannedRideTemplate;
        readonly DataTemplate rideRecordingTemplate;
        readonly DataTemplate waypointTemplate;
        readonly DataTemplate collectionTemplate;
        readonly DataTemplate geofenceTemplate;
		
        public RidesTabDataTemplateSelector(ItemListPageModelBase<T> ridesPageModel, ILocationService locationService)
        {
            // Each factory runs whenever the template is used, so every cell instance is new but
            // shares the same page model.
            plannedRideTemplate = new DataTemplate(() => { return new PlannedRideCell<T>(ridesPageModel, false, true); });
            rideRecordingTemplate = new DataTemplate(() => { return new RideRecordingCell<T>(ridesPageModel, false, true); });
            waypointTemplate = new DataTemplate(() => { return new WaypointCell<T>(ridesPageModel, locationService, false, true); });
            collectionTemplate = new DataTemplate(() => { return new CollectionCell<T>(ridesPageModel, false, true); });
            geofenceTemplate = new DataTemplate(() => { return new GeofenceCell<T>(ridesPageModel, false, true); });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item == null)
			{
				return null;
			}

            // The cast throws if the item is not a SelectableListItem<ModelBase>; a null wrapped
            // model gives no template.
            var type = ((SelectableListItem<ModelBase>)item).TModelBase?.GetType();
            if (type == null)
            {
                return null;
            }

            // Types are compared exactly, so a subclass of these models does not match and falls
            // through to the planned ride template.
            if (type == typeof(RideRecording) || type == typeof(ConnectedRideRecording))
			{
				return rideRecordingTemplate;
			}
            if (type == typeof(Waypoint))
            {
                return waypointTemplate;
            }
            if (type == typeof(Collection))
            {
                return collectionTemplate;
            }
            if (type == typeof(Geofence))
            {
                return geofenceTemplate;
            }
			// Default for any other model type, including PlannedRide.
			return plannedRideTemplate;

        }
    }
}
