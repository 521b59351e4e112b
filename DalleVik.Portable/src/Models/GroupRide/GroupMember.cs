/*
 * Describes one rider in a group ride: identity, reported position, color, speed and a
 * display-ready distance string. The activity flags are computed on every read from the shared
 * SyncTime.UtcNow clock against thresholds on GroupRideServiceBase. Because of that, they change
 * over time without any setter being called. DistanceMessage changes only when
 * BuildDistanceMessage is called with the user's location.
 */
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using System;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupMember
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string Handle { get; set; }
        public string RiderId { get; set; }
        public string DeviceId { get; set; }
        public bool IsSharingOff { get; set; }
        public GeoCoordinate Position { get; set; }
        public DateTime LastPositionUpdate { get; set; }
        public EntityColor Color { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DistanceMessage { get; set; }
        public Speed Speed { get; set; }
        /// <summary>
        /// Needs sharing turned on and a last update no older than DisconnectThreshold; an age
        /// exactly at the threshold still counts. A never-set LastPositionUpdate
        /// (DateTime.MinValue) gives a huge gap, so that member is not reporting.
        /// </summary>
        public bool IsActivelyReporting => !IsSharingOff && (SyncTime.UtcNow - LastPositionUpdate <= GroupRideServiceBase.DisconnectThreshold);
        /// <summary>
        /// Compares elapsed hours as doubles, so fractions matter. With a HiddenAfterTime of 2
        /// hours, 1.99 hours is still active and 2.0 is inactive. IsSharingOff plays no part here.
        /// </summary>
        public bool IsInactive => (SyncTime.UtcNow - LastPositionUpdate).TotalHours >= GroupRideServiceBase.HiddenAfterTime.TotalHours;
        public bool IsYou { get; set; }
        /// <summary>
        /// The user's own entry is never findable, and neither is any member past the hidden-after
        /// time.
        /// </summary>
        public bool IsFindable => !IsYou && !IsInactive;

        public string GetDescription()
        {
            // Falls back from Handle to Email to a single space, so the result is never null or
            // empty. An empty Handle counts as missing.
            return string.IsNullOrEmpty(Handle) ? (string.IsNullOrEmpty(Email) ? " " : Email) : Handle;
        }

        public bool IsColorOrNicknameOrPositionDifferent(GroupMember g, double distanceToleranceInMeters = 10d)
        {
            // Position is compared by distance, so movement within the tolerance is not a change.
            // For example, an 8 m shift with the same color and handle returns false under the 10
            // m default. Passing a null g throws.
            if (Color != g.Color || Handle != g.Handle || Position.DistanceInMeters(g.Position) > distanceToleranceInMeters)
            {
                return true;
            }

            return false;
        }

        public void BuildDistanceMessage(ILatLon userLocation)
        {
            var distance = Position.DistanceTo(userLocation);
            // Under 500 m the number is formatted with UserUnits.Ftm in the converter's default
            // format. From 500 m up it uses UserUnits.MiKm with one decimal ("F1"), so exactly 500
            // m takes the second branch.
            if (distance.Meters < 500)
            {
                DistanceMessage = $"{UserUnitsConverter.Number(distance, UserUnits.Ftm)} {UserUnitsConverter.Units(UserUnits.Ftm)}";
            }
            else
            {
                DistanceMessage = $"{UserUnitsConverter.Number(distance, UserUnits.MiKm, "F1")} {UserUnitsConverter.Units(UserUnits.MiKm)}";
            }
        }
    }
}
