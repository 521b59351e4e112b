using DalleVik.Portable.Models.Units;
using System;

namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Ride stats message.
    /// </summary>
    public class RideStatsMessage
    {
        /// <summary>
        /// Gets or sets the total trip distance.
        /// </summary>
        /// <value>The total trip distance.</value>
        public Distance TotalTripDistance { get; set; }
        /// <summary>
        /// Gets or sets the average speed.
        /// </summary>
        /// <value>The average speed.</value>
        public Speed AverageSpeed { get; set; }
        /// <summary>
        /// Gets or sets the maximum speed.
        /// </summary>
        /// <value>The maximum speed.</value>
        public Speed MaximumSpeed { get; set; }
        /// <summary>
        /// Gets or sets the ride time.
        /// </summary>
        /// <value>The ride time.</value>
        public TimeSpan RideTime { get; set; }
        /// <summary>
        /// Gets or sets the moving time.
        /// </summary>
        /// <value>The moving time.</value>
        public TimeSpan MovingTime { get; set; }
        /// <summary>
        /// Gets or sets the stop time.
        /// </summary>
        /// <value>The stop time.</value>
        public TimeSpan StopTime { get; set; }
        /// <summary>
        /// Gets or sets the minimum altitude.
        /// </summary>
        /// <value>The minimum altitude.</value>
        public Distance MinimumAltitude { get; set; }
        /// <summary>
        /// Gets or sets the maximum altitude.
        /// </summary>
        /// <value>The maximum altitude.</value>
        public Distance MaximumAltitude { get; set; }
        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.RideStatsMessage"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="DalleVik.Portable.Models.Messages.RideStatsMessage"/>.</returns>
        public override string ToString()
        {
            // Distance and Speed print through their own ToString. LastUpdated is left out, so two
            // messages that differ only in update time print identically. TimeSpan values use the
            // default format, so 1 h 5 min 3 s prints as 01:05:03. Whether MovingTime plus
            // StopTime equals RideTime is not enforced here. Each value prints exactly as set.
            return $"[RideStatsMessage: TotalTripDistance={TotalTripDistance}, AverageSpeed={AverageSpeed}, MaximumSpeed={MaximumSpeed}, RideTime={RideTime}, MovingTime={MovingTime}, StopTime={StopTime}, MinimumAltitude={MinimumAltitude}, MaximumAltitude={MaximumAltitude}]";
        }
    }
}
