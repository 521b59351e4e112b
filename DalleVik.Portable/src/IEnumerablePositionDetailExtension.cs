namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DalleVik.Portable.Models;

    #endregion

    /// <summary>
    /// I enumerable position detail extension.
    /// </summary>
    public static class IEnumerablePositionDetailExtension
    {
        /// <summary>
        /// Check for valid cornering data to be used.
        /// </summary>
        /// <param name="positionDetails">
        /// The position details.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsValidSet(this IEnumerable<ILatLon> positionDetails)
        {
            if (positionDetails == null)
            {
                return false;
            }

            // Points within 1e-7 degrees of zero on both axes count as having no fix and are
            // dropped before measuring.
            var filteredCorneringData = positionDetails.Where(p => (Math.Abs(p.Longitude) > 0.0000001) || (Math.Abs(p.Latitude) > 0.0000001)).ToList();

            if (filteredCorneringData.Count < 2)
            {
                return false;
            }

            double totalLength = 0;

            // Segment lengths add up in order, and the loop returns as soon as the running total
            // passes 1 m. For example, segments of 0.6 m and then 0.5 m return true on the second
            // segment.
            for (int index = 1; index < filteredCorneringData.Count; index++)
            {
                var curPoint = filteredCorneringData[index - 1];
                var nextPoint = filteredCorneringData[index];

                totalLength += curPoint.DistanceTo(nextPoint).Meters;

                // Require at least 1 meter of travel on the route
                if (totalLength > 1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
