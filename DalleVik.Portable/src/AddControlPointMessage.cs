/*
 * Carries a planned-ride feature to add as a control point, plus a ConvertToWaypoint flag that is
 * false unless the caller passes true.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable
{
    public class AddControlPointMessage
    {
        public AddControlPointMessage(PlannedRideFeature feature, bool convertToWaypoint=false)
        {
            this.PlannedRideFeature = feature;
            this.ConvertToWaypoint = convertToWaypoint;
        }

        public PlannedRideFeature PlannedRideFeature { get; private set; }
        public bool ConvertToWaypoint { get; private set; }
    }
}
