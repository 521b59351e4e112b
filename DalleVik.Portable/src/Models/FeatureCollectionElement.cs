/*
 * Pairs a planned ride feature with its index in a collection; both values are set once in the
 * constructor.
 */
namespace DalleVik.Portable.Models
{
    public class FeatureCollectionElement
    {
        public FeatureCollectionElement(int position, Models.V2.PlannedRideFeature feature)
        {
            this.PositionInCollection = position;
            this.Feature = feature;
        }

        public int PositionInCollection { get; private set; }

        public Models.V2.PlannedRideFeature Feature { get; private set; }
    }
}
