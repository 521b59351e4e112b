/*
 * Carries an optional PlannedRideFeature. It stays null when the constructor gets no argument, and
 * it can be replaced later through the public setter.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models
{
    public class FinishExitSequenceForAdjustmentModeMessage
    {
        public PlannedRideFeature Feature { get; set; }
        public FinishExitSequenceForAdjustmentModeMessage(PlannedRideFeature feature = null)
        {
            Feature = feature;
        }
    }
}
