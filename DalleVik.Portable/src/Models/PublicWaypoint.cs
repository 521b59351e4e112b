/*
 * A Waypoint that also records the ride types it applies to. It adds a copying constructor, a type
 * name for map layers, and a feature conversion that marks the result as coming from a public
 * waypoint.
 */
namespace DalleVik.Portable.Models
{
    public class PublicWaypoint : Waypoint
    {
        private AppSku[] rideTypes;

        public PublicWaypoint()
        {
        }

        /// <summary>
        /// Equals on arrays compares references, so a new array with the same contents still counts
        /// as a change and sets IsChanged.
        /// </summary>
        public AppSku[] RideTypes
        {
            get => rideTypes;
            set
            {
                if (Equals(RideTypes, value))
                {
                    return;
                }

                rideTypes = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RideTypes));
            }
        }


        /// <summary>
        /// A null source leaves a default instance. The RideTypes array is assigned, not cloned, so
        /// both objects share it.
        /// </summary>
        public PublicWaypoint(PublicWaypoint waypoint) : this()
        {
            if (waypoint == null)
            {
                return;
            }

            GeoCoordinate = waypoint.GeoCoordinate;
            Snapshots = waypoint.Snapshots;
            Guid = waypoint.Guid;
            AppType = waypoint.AppType;
            CreationDate = waypoint.CreationDate;
            DeletionDate = waypoint.DeletionDate;
            Description = waypoint.Description;
            LastModifiedDate = waypoint.LastModifiedDate;
            Name = waypoint.Name;
            RouteId = waypoint.RouteId;
            Type = waypoint.Type;
            UserId = waypoint.UserId;
            IsPublic = waypoint.IsPublic;
            WaypointType = waypoint.WaypointType;
            ImageUrl = waypoint.ImageUrl;
            RideTypes = waypoint.RideTypes;            
        }

        /// <summary>
        /// The map layers' type value: the first waypoint type's name in lower case, "unknown" when there is none.
        /// </summary>
        public string ToMapboxType() => (WaypointType?.Length > 0 ? WaypointType[0] : Models.WaypointType.Unknown).ToString().ToLowerInvariant();

        /// <summary>
        /// The cast throws if the base feature's properties are not
        /// PlannedRideFeatureWaypointProperties.
        /// </summary>
        public override V2.PlannedRideFeature ToPlannedRideFeature()
        {
            var feature =  base.ToPlannedRideFeature();

            ((V2.PlannedRideFeatureWaypointProperties)feature.Properties).OriginalType = "publicWaypoint";

            return feature;
        }
    }
}
