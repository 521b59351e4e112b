/*
 * Chooses the list cell for a favourited item from the type of the model it wraps. Each selector
 * instance builds its templates once and hands the same instance back for every item of a kind.
 * Every cell is created with a null argument, and the waypoint cell also gets the location
 * service, resolved from the container each time a cell is made. Items that are not favourites, or
 * whose model matches no case, get an empty ViewCell.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ModelToCellDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate rideRecordingTemplate = new DataTemplate(() => new RideRecordingCell<RideRecording>(null));
        private readonly DataTemplate plannedRideTemplate = new DataTemplate(() => new PlannedRideCell<PlannedRide>(null));
        private readonly DataTemplate v2PlannedRideTemplate = new DataTemplate(() => new PlannedRideCell<Models.V2.PlannedRide>(null));
        /// <summary>
        /// The lambda runs each time a cell is created, so the service is resolved per cell, not
        /// when the selector is built.
        /// </summary>
        private readonly DataTemplate waypointTemplate = new DataTemplate(() => new WaypointCell<Waypoint>(null, AppIoC.Resolve<ILocationService>()));
        private readonly DataTemplate collectionTemplate = new DataTemplate(() => new CollectionCell<Collection>(null));
        private readonly DataTemplate geofenceTemplate = new DataTemplate(() => new GeofenceCell<Geofence>(null));
        private readonly DataTemplate eventTemplate = new DataTemplate(() => new EventCell());
        /// <summary>
        /// A blank cell that keeps the list from failing on unknown or null models.
        /// </summary>
        private readonly DataTemplate emptyTemplate = new DataTemplate(typeof(ViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only FavoritedItem carries a model. Any other item, or a null model, reaches the
            // default.
            switch ((item as FavoritedItem)?.TModelBase)
            {
                case RideRecording _: return rideRecordingTemplate;
                // The V2 planned ride case is tested before the other planned ride case, so if
                // either type derived from the other, the first matching case would decide.
                case Models.V2.PlannedRide _: return v2PlannedRideTemplate;
                case PlannedRide _: return plannedRideTemplate;
                case Waypoint _: return waypointTemplate;
                case Event _: return eventTemplate;
                case Collection _: return collectionTemplate;
                case Geofence _: return geofenceTemplate;
                default: return emptyTemplate;
            }
        }
    }
}
