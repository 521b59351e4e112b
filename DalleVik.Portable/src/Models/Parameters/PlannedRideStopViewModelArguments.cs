/*
 * Carries the route stop, a model object and the summary view type for a planned ride stop view,
 * and works out which kind of stop the model is. GetModelType matches either a string model or the
 * model's runtime type name against the string constants, and falls back to the type given at
 * construction.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models.Parameters
{
    public class PlannedRideStopViewModelArguments
    {
        public const string ControlPointType = "controlPointPrecisionMode";
        public const string WaypointArgsType = "Waypoint";
        public const string PublicWaypointType = "PublicWaypoint";
        public const string PointOfInterestType = "PointOfInterest";
        public const string DealerType = "Dealer";
        public const string RideAreaType = "TrailSystem";
        public const string NamedAdhocType = "NamedAdhocLocation";

        /// <summary>
        /// Unknown is an alias of None, and both are zero, so a default instance reports None.
        /// </summary>
        public enum ModelTypeValue
        {
            None,
            Unknown = None,
            Dealer,
            PointOfInterest,
            RideArea,
            Waypoint,
            PublicWaypoint
        }

        private ModelTypeValue modelType;

        public PlannedRideStopViewModelArguments()
        {
        }

        public PlannedRideStopViewModelArguments(ModelTypeValue modelType)
        {
            this.modelType = modelType;
        }
        public RouteStopViewModel RouteStop { get; set; }
        public object Model { get; set; }
        public RidePlanningSummaryViewType SummaryViewType { get; set; }

        public ModelTypeValue GetModelType()
        {
            if (Model != null)
            {
                // A string model is matched by its text and any other object by its short type
                // name; for example, an object of a class named Dealer gives Dealer, and the
                // string "TrailSystem" gives RideArea.
                switch (Model.GetType() == typeof(string) ? Model as string : Model.GetType().Name)
                {
                    case DealerType:
                        return ModelTypeValue.Dealer;
                    case PointOfInterestType:
                        return ModelTypeValue.PointOfInterest;
                    case RideAreaType:
                    case NamedAdhocType:
                        return ModelTypeValue.RideArea;
                    // Both waypoint names map to Waypoint, so this switch never returns
                    // PublicWaypoint.
                    case PublicWaypointType:
                    case WaypointArgsType:
                        return ModelTypeValue.Waypoint;
                    default:
                        // Unmatched names, such as the control point value, fall back to the
                        // constructor's type, or to None when the parameterless constructor was
                        // used.
                        return modelType;
                }
            }

            // With no model, the result is the same fallback.
            return modelType;
        }
    }
}
