/*
 * One rider's live group-ride report, holding identity, contact details, motion, timestamped
 * positions, group memberships and fault codes. ToGroupRideStatus flattens it into a
 * GroupRideStatus. The latest position becomes the current coordinate, the full position list
 * becomes the breadcrumb, and the presence of the help-alert fault sets the help flag. DeviceName
 * and Groups are not carried into the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Models.DTOs.TrailApi;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupStatusUpdate
    {
        /// <summary>
        /// Number of seconds after which tracker off will trigger
        /// </summary>
        private const int SecondsToTrackerOff = 60;

        public Guid Id { get; set; }

        public string RiderId { get; set; }
        public string DeviceId { get; set; }

        public DeviceType DeviceType { get; set; }

        public string DeviceName { get; set; }

        public Speed Speed { get; set; }

        public Angle Heading { get; set; }

        /// <summary>
        /// UTC Time
        /// </summary>
        public DateTime Time { get; set; }

        public long? DeletionTime { get; set; }

        public string Handle { get; set; }

        public EntityColor? Color { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public IEnumerable<TimedPosition> Positions { get; set; }

        public IEnumerable<Group> Groups { get; set; }

        public List<string> Faults { get; set; }

        public string VehicleType { get; set; }

        #region Methods

        /// <summary>
        /// Exact, case-sensitive match on the fault code "helpAlert". Null Faults give false rather
        /// than throwing.
        /// </summary>
        public bool IsInHelpAlert => Faults?.Any(alert => alert == "helpAlert") ?? false;
        
        /// <summary>
        /// Convert to tour status
        /// </summary>
        /// <returns></returns>
        public GroupRideStatus ToGroupRideStatus()
        {
            // Id is copied into the status's Guid. The identity, contact and motion values are
            // copied directly.
            var retVal = new GroupRideStatus
            {
                Guid = Id,
                RiderId = RiderId,
                Color = Color,
                Email = Email,
                DeviceId = DeviceId,
                DeviceType = DeviceType,
                Phone = Phone,
                Handle = Handle,
                Speed = Speed,
                Heading = Heading,
                VehicleType = VehicleType,
            };
            // Only a non-empty position list yields a coordinate, so an empty list leaves
            // GeoCoordinate unset.
            if (Positions != null && Positions.Any())
            {
                // Last() takes the final element in sequence order, so the positions are expected
                // oldest first.
                var geoCoordinate = new GeoCoordinate(Positions.Last());
                retVal.GeoCoordinate = geoCoordinate;
            }

            retVal.LocationTimestamp = Time;
            retVal.DeletedTime = DeletionTime;
            // IsGroupRideOn is set to true for every update, whatever its contents.
            retVal.IsGroupRideOn = true; // If the user is sharing, the ride is on
            // The breadcrumb is a copied list. Null Positions leave it unset, while an empty
            // sequence gives an empty list.
            if (Positions != null) retVal.Breadcrumb = Positions.ToList();
            retVal.IsInHelpAlert = IsInHelpAlert;
            return retVal;
        }

        #endregion
    }
}
