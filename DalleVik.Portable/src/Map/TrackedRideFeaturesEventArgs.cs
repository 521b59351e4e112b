/*
 * Carries the IDs of the user's tracked ride features as event data.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Map
{
    public class TrackedRideFeaturesEventArgs
    {
        public IEnumerable<string> UserTrackedRideFeatureIDs { get; set; }
    }
}
