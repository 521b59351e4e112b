/*
 * Orders riders by their DistanceInMeters from one user position fixed at construction, so sorting
 * with it puts the nearest rider first.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class BuddyTrackerDistanceComparer : IComparer<BuddyTrackRider>
    {
        GeoCoordinate userGeoCoordinate;

        public BuddyTrackerDistanceComparer(GeoCoordinate userGeoCoordinate)
        {
            this.userGeoCoordinate = userGeoCoordinate;
        }

        #region IComparer[BuddyTrackRider] implementation
        public int Compare(BuddyTrackRider albeTia, BuddyTrackRider riderY)
        {
            double distanceX = albeTia.GeoCoordinate.DistanceInMeters(userGeoCoordinate);
            double distanceY = riderY.GeoCoordinate.DistanceInMeters(userGeoCoordinate);

            // For example, albeTia at 120 m and riderY at 300 m gives -1, and equal distances give
            // 0.
            return distanceX < distanceY ? -1 : distanceX > distanceY ? 1 : 0;
        }
        #endregion
    }
}
