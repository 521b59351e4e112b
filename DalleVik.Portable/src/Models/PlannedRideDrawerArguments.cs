/*
 * Carries the data a planned-ride drawer is opened with. GetModelType sorts the attached Model
 * into a ModelTypes category. It matches either the runtime class name of Model or, when Model is
 * a string, the string itself, against the type-name and search-name constants. It falls back to
 * the type given to the constructor, or to None.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models
{
    public class PlannedRideDrawerArguments
    {
        public const string ControlPointType = "controlPointPrecisionMode";

        /// <summary>
        /// nameof gives the bare class name, so these constants match Model.GetType().Name for
        /// instances of exactly those classes.
        /// </summary>
        public const string WaypointArgsType = nameof(Models.Waypoint);
        public const string PublicWaypointType = nameof(Models.PublicWaypoint);
        public const string PointOfInterestType = nameof(Models.PointOfInterest);
        public const string DealerType = "Dealer";
        public const string RideAreaType = nameof(TrailSystem);
        public const string NamedAdhocType = nameof(DalleVik.Portable.Models.NamedAdhocLocation);
        public const string SponsorType = nameof(Models.Sponsor);

        public const string PublicWaypointSearch = "PublicWaypointSearch";
        public const string WaypointSearch = "WaypointSearch";
        public const string TrailSystemSearch = "TrailSystemSearch";
        public const string PoiSearch = "PoiSearch";
        public const string SponsorSearch = "SponsorSearch";
        public const string PlacesSearch = "PlacesSearch";

        private ModelTypes modelType;

        public PlannedRideDrawerArguments()
        {
        }

        public PlannedRideDrawerArguments(ModelTypes modelType)
        {
            this.modelType = modelType;
        }

        public PlannedRideFeature PlannedRideFeature { get; set; }

        public string Id { get; set; }

        public object Model { get; set; }

        public ILatLon Position { get; set; }

        public RidePlanningSummaryViewType SummaryViewType { get; set; }

        public bool? IsFeatureInPlannedRide { get; set; }

        /// <summary>
        /// For example, the string "PoiSearch" and a Sponsor instance both give PointOfInterest,
        /// and a TrailSystem instance gives RideArea. A subclass whose own name is not listed falls
        /// through to the constructor's type. The switch never returns PublicWaypoint; that value
        /// can only come back through the fallback.
        /// </summary>
        public ModelTypes GetModelType()
        {
            if (Model != null)
            {
                var typeName = Model.GetType() == typeof(string) ? (string) Model : Model.GetType().Name;
                switch (typeName)
                {
                    case DealerType:
                        return ModelTypes.Dealer;
                    case PointOfInterestType:
                    case SponsorType:
                    case PlacesSearch:
                    case PoiSearch:
                    case SponsorSearch:
                        return ModelTypes.PointOfInterest;
                    case RideAreaType:
                    case NamedAdhocType:
                    case TrailSystemSearch:
                        return ModelTypes.RideArea;
                    case WaypointArgsType:
                    case PublicWaypointType:
                    case WaypointSearch:
                    case PublicWaypointSearch:
                        return ModelTypes.Waypoint;
                    default:
                        return modelType;
                }
            }
            else
            {
                return modelType;
            }
        }

        /// <summary>
        /// AdHoc shares the value 0 with None, so the two compare equal.
        /// </summary>
        public enum ModelTypes
        {
            None,
            AdHoc = None,
            Dealer,
            PointOfInterest,
            RideArea,
            Waypoint,
            PublicWaypoint
        }
    }
}
