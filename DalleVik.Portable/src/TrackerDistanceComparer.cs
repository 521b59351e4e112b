/*
 * Sorts GroupRideStatus entries by the distance in metres from each entry's coordinate to a user
 * coordinate fixed at construction, so the nearest entries come first.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class TrackerDistanceComparer : IComparer<GroupRideStatus>
    {
        /// <summary>
        /// The field is readonly, so sorting against a new position needs a new comparer.
        /// </summary>
        readonly GeoCoordinate userGeoCoordinate;
        public TrackerDistanceComparer(GeoCoordinate userGeoCoordinate)
        {
            this.userGeoCoordinate = userGeoCoordinate;
        }

        /// <summary>
        /// Both distances are computed again on every comparison. Equal distances return 0.
        /// </summary>
        public int Compare(GroupRideStatus albeTia, GroupRideStatus riderY)
        {
            double distanceAlbeTia = albeTia.GeoCoordinate.DistanceInMeters(userGeoCoordinate);
            double distanceRiderY = riderY.GeoCoordinate.DistanceInMeters(userGeoCoordinate);

            // Here return 0 - Left as is, else -1 move up or 1 move down.
            if (distanceAlbeTia < distanceRiderY)
            {
                return -1;
            }
            else if (distanceAlbeTia > distanceRiderY)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
