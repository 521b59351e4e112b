/*
 * Rider data built on ModelWithLocation. Id and Location store nothing in this class; they forward
 * to the base class's Guid and GeoCoordinate members, while the other properties wrap private
 * fields. The constructor creates empty NearbyRiders and RiderGroups lists, and NearbyRiders holds
 * riders of this same type, so entries can nest further riders. LikelyDisconnected works out the
 * age of LocationTimestamp against DisconnectThreshold. It and LastExtrapolationTimestamp are
 * marked JsonIgnore, so Newtonsoft.Json neither writes nor reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class BuddyTrackRiderDto : ModelWithLocation
    {
        /// <summary>
        /// Milliseconds, since LikelyDisconnected compares it with TotalMilliseconds: 12000 ms is
        /// 12 seconds.
        /// </summary>
        public const int DisconnectThreshold = 12000;

        #region Private Variables

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _email;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _phone;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _handle;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? _speed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? _heading;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BuddyProfileColor? _color;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _locationTimestamp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<BuddyTrackRiderDto> _nearbyRiders;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Guid> _riderGroups;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _lastExtrapolationTimestamp;

        #endregion

        public BuddyTrackRiderDto()
        {
            // The lists start empty rather than null, so callers can add to them at once, though a
            // setter can still replace either list with null.
            NearbyRiders = new List<BuddyTrackRiderDto>();
            RiderGroups = new List<Guid>();
        }

        public Guid Id
        {
            // Reads and writes the base class's Guid member, so Id and Guid always hold the same
            // value.
            get { return Guid; }
            set { Guid = value; }
        }
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Handle
        {
            get { return _handle; }
            set { _handle = value; }
        }
        public double? Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }
        public double? Heading
        {
            get { return _heading; }
            set { _heading = value; }
        }
        public BuddyProfileColor? Color
        {
            get { return _color; }
            set { _color = value; }
        }
        public GeoCoordinate Location
        {
            // Reads and writes the base class's GeoCoordinate, so Location and GeoCoordinate are
            // one value.
            get { return GeoCoordinate; }
            set { GeoCoordinate = value; }
        }
        public DateTime? LocationTimestamp
        {
            get { return _locationTimestamp; }
            set { _locationTimestamp = value; }
        }

        public List<BuddyTrackRiderDto> NearbyRiders
        {
            get { return _nearbyRiders; }
            set { _nearbyRiders = value; }
        }
        public List<Guid> RiderGroups
        {
            get { return _riderGroups; }
            set { _riderGroups = value; }
        }

        [JsonIgnore]
        public bool LikelyDisconnected
        {
            // Calling .Value throws InvalidOperationException when LocationTimestamp is null, so
            // set the timestamp before reading this. For example, a timestamp 15 seconds before
            // now gives 15000 > 12000, which is true; exactly 12000 gives false, and a timestamp
            // later than now gives a negative age, which is false.
            get { return (DateTime.UtcNow - LocationTimestamp.Value).TotalMilliseconds > DisconnectThreshold; }
        }
        [JsonIgnore]
        public DateTime? LastExtrapolationTimestamp
        {
            get { return _lastExtrapolationTimestamp; }
            set { _lastExtrapolationTimestamp = value; }
        }
    }
}
