/*
 * A PlacesProperties built either empty or from a PointOfInterest. The second form copies the
 * point's Guid and coordinate, then whatever its PopulateClone writes.
 */
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models
{
    public class Sponsor : PlacesProperties
    {
        public Sponsor()
        {
        }

        public Sponsor(PointOfInterest pointOfInterest)
        {
            Guid = pointOfInterest.Guid;
            GeoCoordinate = pointOfInterest.GeoCoordinate;
            pointOfInterest.PopulateClone(this);
        }
    }
}
