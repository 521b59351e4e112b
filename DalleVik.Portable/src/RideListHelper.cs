namespace DalleVik.Portable
{
    #region Using

    using System;
    using System.Collections.Generic;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;

    #endregion

    /// <summary>
    /// Ride to group list helper.
    /// </summary>
    public static class RideListHelper
    {
        /// <summary>
        /// Groups rides by month under a readable month-year header. Null or empty input gives an
        /// empty list.
        /// </summary>
        public static List<ItemGroup> GetRidesByMonth(IEnumerable<RideRecording> rides)
        {
            if (Is.NullOrEmpty(rides))
            {
                return new List<ItemGroup>();
            }

            var groups = new Dictionary<string, ItemGroup>();
            foreach (var ride in rides)
            {
                // Get the group based on year / month
                ItemGroup group;

                // Item had ISO DateTime
                var header = "Unknown Date";
                // Rides without a CreationDate share the "Unknown Date" group with the subheader
                // "9999-99".
                var subheader = "9999-99";

                // CreationDate only decides whether a ride is dated. The header and subheader come
                // from StartTime.
                if (ride.CreationDate.HasValue)
                {
                    var rideStart = ride.StartTime;

                    // Friendly headers
                    header = rideStart.ToMonthYearFormat(); // Month Year
                    subheader = rideStart.ToString("yyyy-MM");
                }

                // Get the group by header
                if (!groups.TryGetValue(header, out group))
                {
                    // Not exist so create it
                    group = new ItemGroup(header, subheader, ColorPalette.HeaderBackground);
                    // Groups are keyed by header text, so rides in the same month share one group,
                    // and the subheader comes from the first ride that created it.
                    groups[header] = group;
                }

                // Add this ride to the group
                group.Add(ride);
            }

            // Now sort the groups
            var result = new List<ItemGroup>(groups.Values);
            result.Sort(new ItemGroupComparer(true));
            return result;
        }
    }
}
