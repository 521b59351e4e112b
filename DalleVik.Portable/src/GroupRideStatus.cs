/*
 * Models one group-ride participant's latest reported state (identity, device, position, motion,
 * help alert and message rooms) and, on a top-level instance, the riders reported nearby. Each
 * setter here skips equal values; otherwise it marks IsChanged and raises change notifications,
 * including those of derived flags such as IsAnonymous, IsFindable and IsInactive. UpdateStatus is
 * the merge path: it copies an incoming snapshot's fields through UpdateStatusNonRecursive and
 * then adds, refreshes or removes nearby riders by Guid. Staleness is measured against
 * SyncTime.UtcNow: DisconnectThreshold turns Color gray, and a 24-hour age makes IsInactive true.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using Models.GroupRide;
    using Models.Units;
    using Services;

    public class GroupRideStatus : ModelWithLocation, Splat.IEnableLogger
    {
        /// <summary>
        /// Read once from configuration when the type is initialized. A location older than this
        /// makes Color report Gray and, in UpdateLikelyDisconnected, sets LikelyDisconnected. Both
        /// comparisons are strict, so an age exactly equal to the threshold still counts as
        /// connected.
        /// </summary>
        private static readonly TimeSpan DisconnectThreshold = TimeSpan.FromSeconds(Configuration.DefaultGroupRideMaxInactivePeriodSeconds);

        // becomes inactive after one day of no updates
        private static readonly TimeSpan HiddenAfterTime = TimeSpan.FromHours(24);

        private string _email;
        private string _riderId;
        private string _deviceId;
        private DeviceType _deviceType;
        private string _deviceName;
        private string _phone;
        private string _handle;
        private Speed _speed;
        private Angle _heading;
        private string _vehicleType;
        /// <summary>
        /// Starts as Blue, so a new instance is not anonymous; IsAnonymous can only become true
        /// after the color is explicitly set to null. This field holds the color as set, while the
        /// Color getter may report Gray instead.
        /// </summary>
        private EntityColor? color = EntityColor.Blue;
        private DateTime? _locationTimestamp;
        private long? deletedTime;
        private List<GroupRideStatus> _nearbyRiders;
        private List<Guid> _groups;
        private List<TimedPosition> _breadcrumb;

        private bool _isGroupRideOn;

        private bool _isUser;

        private bool _likelyDisconnected = false;

        /// <summary>
        /// Both message-room lists start empty rather than null. UpdateStatusNonRecursive keeps
        /// them non-null by substituting a new empty list when the update carries null.
        /// </summary>
        private List<GroupMessageRoom> updatedMessageRooms = new List<GroupMessageRoom>();

        private List<GroupRideAlert> _updatedAlertMessageRooms = new List<GroupRideAlert>();

        private bool isInHelpAlert;

        /// <summary>
        /// An ordinal-equal value returns early with no side effects. Otherwise the value is
        /// stored, IsChanged is set, and IsAnonymous is notified along with Email because it
        /// depends on Email.
        /// </summary>
        public string Email 
        {
            get => _email;

            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                {
                    return;
                }

                _email = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsAnonymous));
                OnPropertyChanged(nameof(Email));
            }
        }

        public string RiderId 
        {
            get => _riderId;

            set
            {
                if (string.Equals(_riderId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _riderId = value;

                IsChanged = true;

                OnPropertyChanged(nameof(RiderId));
            }
        }

        public string DeviceId
        {
            get => _deviceId;

            set
            {
                if (string.Equals(_deviceId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deviceId = value;

                IsChanged = true;

                OnPropertyChanged(nameof(DeviceId));
            }
        }

        public DeviceType DeviceType 
        {
            get => _deviceType;

            set
            {
                if (_deviceType == value)
                {
                    return;
                }

                _deviceType = value;

                IsChanged = true;

                OnPropertyChanged(nameof(DeviceType));
            }
        }

        public string DeviceName
        {
            get => _deviceName;

            set
            {
                if (string.Equals(_deviceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deviceName = value;

                IsChanged = true;

                OnPropertyChanged(nameof(DeviceName));
            }
        }

        /// <summary>
        /// Also raises IsPhoneShared, since that flag is derived from Phone being non-blank; a
        /// whitespace-only number counts as not shared.
        /// </summary>
        public string Phone 
        {
            get => _phone; 
            
            set
            {
                if (string.Equals(_phone, value, StringComparison.Ordinal))
                {
                    return;
                }

                _phone = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsPhoneShared));
                OnPropertyChanged(nameof(Phone));
            }
         }

        public string Handle 
        {
            get => _handle; 

            set
            {
                if (string.Equals(_handle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _handle = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsAnonymous));
                OnPropertyChanged(nameof(Handle));
            }
         }

        public Speed Speed 
        {
            get => _speed;

            set
            {
                if (_speed == value)
                {
                    return;
                }

                _speed = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Speed));
            }
        }

        public Angle Heading 
        {
            get => _heading;

            set
            {
                if (_heading == value)
                {
                    return;
                }

                _heading = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Heading));
            }
        }

        public string VehicleType 
        {
            get => _vehicleType;
            
            set
            {
                if (string.Equals(_vehicleType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vehicleType = value;

                IsChanged = true;

                OnPropertyChanged(nameof(VehicleType));
            }
        }

        
        /// <summary>
        /// The getter depends on time. When LocationTimestamp is older than DisconnectThreshold by
        /// SyncTime.UtcNow, it reports Gray without touching the stored color, so the value can
        /// change with no setter call and no notification. With no timestamp, the stored color is
        /// returned as is.
        /// </summary>
        public override EntityColor? Color
        {
            get
            {
                if (LocationTimestamp != null)
                {
                    var now = SyncTime.UtcNow;
                    var sinceLastLocation = now.Subtract(LocationTimestamp.Value);

                    // if we haven't gotten a location update from this device in a long time then set the color to Gray
                    if (sinceLastLocation > DisconnectThreshold)
                    {
                        return EntityColor.Gray;
                    }
                }

                return color;
            }

            set
            {
                if (color == value)
                {
                    return;
                }

                color = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Notifies Color, IsAnonymous and IsInactive as well, because all three are computed from
        /// the timestamp (IsAnonymous through Color's gray override).
        /// </summary>
        public DateTime? LocationTimestamp 
        {
            get => _locationTimestamp;

            set
            {
                if (LocationTimestamp == value)
                {
                    return;
                }

                _locationTimestamp = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(IsAnonymous));
                OnPropertyChanged(nameof(IsInactive));
                OnPropertyChanged(nameof(LocationTimestamp));
            }
        }

        public long? DeletedTime
        {
            get => deletedTime;
            set
            {
                if (DeletedTime == value)
                {
                    return;
                }

                deletedTime = value;

                IsChanged = true;

                OnPropertyChanged(nameof(DeletedTime));
            }
        }


        /// <summary>
        /// List setters compare with Equals, which for List&lt;T&gt; is reference identity.
        /// Assigning a different list with the same contents still counts as a change, while adding
        /// or removing items in place, as UpdateStatus does, raises no notification and leaves
        /// IsChanged alone.
        /// </summary>
        public List<GroupRideStatus> NearbyRiders
        {
            get => _nearbyRiders;

            set
            {
                if (Equals(NearbyRiders, value))
                {
                    return;
                }

                _nearbyRiders = value;

                IsChanged = true;

                OnPropertyChanged(nameof(NearbyRiders));
            }
        }

        public List<Guid> Groups
        {
            get => _groups;

            set
            {
                if (Equals(Groups, value))
                {
                    return;
                }

                _groups = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Groups));
            }
        }

      
        public List<TimedPosition> Breadcrumb
        {
            get => _breadcrumb;
            set
            {
                if (Equals(Breadcrumb, value))
                {
                    return;
                }

                _breadcrumb = value;

                IsChanged = true;

                OnPropertyChanged(nameof(Breadcrumb));
            }
        }

        public bool IsGroupRideOn 
        {
            get => _isGroupRideOn;
            set
            {
                if (_isGroupRideOn == value)
                {
                    return;
                }

                _isGroupRideOn = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsGroupRideOn));
            }
        }

        /// <summary>
        /// Changing IsUser or LikelyDisconnected also raises IsFindable, which is true only for a
        /// rider who is neither the user nor likely disconnected.
        /// </summary>
        public bool IsUser
        {
            get => _isUser;
            
            set
            {
                if (_isUser == value)
                {
                    return;
                }

                _isUser = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsFindable));
                OnPropertyChanged(nameof(IsUser));
            }
        }

        public bool LikelyDisconnected
        {
            get => _likelyDisconnected;

            set
            {
                if (_likelyDisconnected == value)
                {
                    return;
                }

                _likelyDisconnected = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsFindable));
                OnPropertyChanged(nameof(LikelyDisconnected));
            }
        }


        public List<GroupMessageRoom> UpdatedMessageRooms
        {
            get => updatedMessageRooms;
            set
            {
                if (Equals(UpdatedMessageRooms, value))
                {
                    return;
                }

                updatedMessageRooms = value;

                IsChanged = true;

                OnPropertyChanged(nameof(UpdatedMessageRooms));
            }
        }

        public List<GroupRideAlert> UpdatedAlertMessageRooms
        {
            get => _updatedAlertMessageRooms;
            set
            {
                if (Equals(UpdatedAlertMessageRooms, value))
                {
                    return;
                }

                _updatedAlertMessageRooms = value;

                IsChanged = true;

                OnPropertyChanged(nameof(UpdatedAlertMessageRooms));
            }
        }

        public bool IsInHelpAlert
        {
            get => isInHelpAlert;
            set
            {
                if(isInHelpAlert == value)
                {
                    return;
                }

                isInHelpAlert = value;

                IsChanged = true;

                OnPropertyChanged(nameof(IsInHelpAlert));
            }
        }

        /// <summary>
        /// True only when Email, Handle and the Color getter are all null. Because Color reads Gray
        /// for a stale rider, a rider with no stored color stops being anonymous once their
        /// location ages past DisconnectThreshold.
        /// </summary>
        public bool IsAnonymous => Email == null && Handle == null && Color == null;

        public bool IsPhoneShared => !string.IsNullOrWhiteSpace(Phone);

        public bool IsFindable => !LikelyDisconnected && !IsUser;

        /// <summary>
        /// Needs both LastModifiedDate and LocationTimestamp; if either is missing the result is
        /// false. The age of LocationTimestamp is compared inclusively with 24 hours: 23.5 hours
        /// old gives false, exactly 24 hours gives true.
        /// </summary>
        public bool IsInactive 
        {
            get
            {
                if (LastModifiedDate != null && LocationTimestamp != null)
                {
                    var measurementTime = SyncTime.UtcNow;
                    var inactivityPeriod = measurementTime - LocationTimestamp.Value;

                    return inactivityPeriod.TotalHours >= HiddenAfterTime.TotalHours;
                }

                return false;
            }
        }

        /// <summary>
        /// Assigns through the setters, so a freshly built instance already has IsChanged set.
        /// Breadcrumb is left null.
        /// </summary>
        public GroupRideStatus()
        {
            NearbyRiders = new List<GroupRideStatus>();
            Groups = new List<Guid>();
        }

        /// <summary>
        /// Returns the first non-empty value of Handle, then Email. An empty Handle falls through
        /// to Email, and if both are empty the result is the single space.
        /// </summary>
        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(Handle))
            {
                return Handle;
            }

            if (!string.IsNullOrEmpty(Email))
            {
                return Email;
            }

            // keep this as a space so that we can hide the status markers for
            // riders with no associated user
            return " ";
        }

        /// <summary>
        /// Matches leader.LeaderId against the string form of this rider's Guid using exact,
        /// case-sensitive string equality. A null leader yields false.
        /// </summary>
        public bool IsLeader(GroupRideLeaderStatus leader)
        {
            if (leader == null)
            {
                return false;
            }

            if (leader.LeaderId == Guid.ToString())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes GetDescription's result, including its single-space fallback, to
        /// RemoveNonLatinCharacters; ToTrajectoryString uses this as its label prefix.
        /// </summary>
        public string GetInitials()
        {
            return GetDescription().RemoveNonLatinCharacters();
        }

        /// <summary>
        /// Merges an incoming snapshot: it copies this instance's own fields via
        /// UpdateStatusNonRecursive, then reconciles NearbyRiders by Guid string. Returns false
        /// only for a null update, otherwise true. Both NearbyRiders lists must be non-null, which
        /// the constructor ensures unless a caller later assigns null.
        /// </summary>
        public bool UpdateStatus(GroupRideStatus statusUpdate)
        {
            if (statusUpdate == null)
            {
                return false;
            }

            UpdateStatusNonRecursive(statusUpdate);

            // An incoming rider with DeletedTime set removes every local entry with its Guid. A
            // known rider gets a one-level update that does not merge its own NearbyRiders. An
            // unknown rider is added as the very instance from the update, not a copy. Example:
            // local {A, B} with incoming {A changed, B deleted, C} leaves {A refreshed, C}.
            foreach (var status in statusUpdate.NearbyRiders)
            {
                if (status.DeletedTime != null)
                {
                    NearbyRiders.RemoveAll(rider => rider.Guid.ToString().Equals(status.Guid.ToString()));
                    continue;
                }

                var needsAdding = true;
                foreach (var nearbyRider in NearbyRiders)
                {
                    if (!nearbyRider.Guid.ToString().Equals(status.Guid.ToString()))
                    {
                        continue;
                    }

                    nearbyRider.UpdateStatusNonRecursive(status);
                    needsAdding = false;

                    break;
                }

                // this will add new nearby riders that we haven't seen before
                if (needsAdding && status.DeletedTime == null)
                {
                    NearbyRiders.Add(status);
                }
            }

            return true;
        }

        /// <summary>
        /// The box always contains this rider's position, plus only those nearby riders within 10
        /// km who have an Email. If nobody qualifies, the box is a single point and the smudge is
        /// zero. Example: a top edge 2,000 m wide gives a 200 m distance, which is passed to the
        /// Bounds constructor.
        /// </summary>
        public Bounds GetBoundingBoxForBuddies()
        {

            // calculate the bounding box of everyone around us
            var nearbyThreshold = 10000; // meters

            var allLocations = new List<Position> { (Position)GeoCoordinate };
            var nearbyWithRealAccounts = NearbyRiders
                .Where(r => r.GeoCoordinate.DistanceInMeters(GeoCoordinate) < nearbyThreshold);
            allLocations.AddRange(
                nearbyWithRealAccounts
                .Where(r => r.Email != null)
                .Select(r => (Position)r.GeoCoordinate)
                );

            var bbox = new Bounds(allLocations);

            // Expand the bbox by 10%
            var widthSmudge = (Distance)((double)bbox.TopLeft.DistanceTo(bbox.TopRight) * 0.1);
            return new Bounds(bbox, widthSmudge);
        }

        /// <summary>
        /// Produces initials:speed&gt;headingDegrees@seconds followed by s, where seconds is
        /// LocationTimestamp minus now, so a fix 12.34 s in the past prints as -12.3s.
        /// LocationTimestamp must be set, because reading Value on a null Nullable throws
        /// InvalidOperationException. The F1 number is formatted with the current culture.
        /// </summary>
        public string ToTrajectoryString(DateTime now)
        {
            var seconds = (LocationTimestamp.Value - now).TotalSeconds;

            return $"{GetInitials()}:{Speed.ToString()}>{Heading.Degrees.ToString()}@{seconds:F1}s";
        }

        /// <summary>
        /// Removes the given group from Groups and drops nearby riders who share none of the
        /// remaining groups. It iterates over a copy because removing from a List&lt;T&gt; while
        /// enumerating it throws. Example: own groups {A, B}, leaving A; a rider in {A} is removed,
        /// one in {B, C} stays. Each rider's Groups must be non-null, since Intersect rejects null.
        /// Edits happen in place, so no notifications fire.
        /// </summary>
        public void RemoveRidersWithoutIntersectingGroups(Group group)
        {
            if (group == null || Groups == null || NearbyRiders == null)
            {
                return;
            }

            Groups.Remove(group.Id);

            var remainingGroups = Groups.Where(g => g.ToString() != group.Id.ToString()).ToList();

            var ridersToRemove = new List<GroupRideStatus>(NearbyRiders);
            foreach (var rider in ridersToRemove)
            {
                var hasIntersectingGroups = remainingGroups.Intersect(rider.Groups).Count() > 0;
                if (!hasIntersectingGroups)
                {
                    NearbyRiders.Remove(rider);
                }
            }
        }

        /// <summary>
        /// Same state as the constructor produces: empty NearbyRiders and Groups, a Blue color and
        /// IsChanged already set.
        /// </summary>
        public static GroupRideStatus Empty()
        {
            return new GroupRideStatus();
        }

        // must be called only on "this" instance (not on any nearby riders)
        private void UpdateStatusOfThisForTime(DateTime gpsTime)
        {
            // LikelyDisconnected must be refreshed first, because the branch below reads it.
            UpdateLikelyDisconnected(gpsTime);

            if (LikelyDisconnected)
            {
                UpdateWithNoPositionExtrapolation();
                return;
            }

            UpdateExtrapolatedPosition(gpsTime);
        }

        /// <summary>
        /// Takes the gap from LocationTimestamp, which must be non-null, to gpsTime. A gap beyond
        /// DisconnectThreshold sets the flag; any other gap clears it, including a negative one
        /// when gpsTime is earlier than the timestamp. Changing the flag also raises IsFindable.
        /// </summary>
        private void UpdateLikelyDisconnected(DateTime gpsTime)
        {
            var threshold = DisconnectThreshold;

            // check to see if this rider is likely disconnected or had their track segment ended
            var deltaTime = gpsTime - LocationTimestamp.Value;

            if (deltaTime.TotalSeconds > threshold.TotalSeconds)
            {
                // since we probably lost the connection, just leave the last position (= last known)
                LikelyDisconnected = true;
            }
            else
            {
                LikelyDisconnected = false;
            }
        }

        private void UpdateExtrapolatedPosition(DateTime extrapolateToTime)
        {
        }

        private void UpdateWithNoPositionExtrapolation()
        {
        }

        private bool ShouldExtrapolatePosition()
        {
            return !LikelyDisconnected;
        }

        /// <summary>
        /// Copies one status onto this instance without touching either NearbyRiders list.
        /// LocationTimestamp, GeoCoordinate, Phone, Heading, Speed and IsInHelpAlert are always
        /// overwritten, so a null Phone unshares the number. Dates, device id and name, Email,
        /// Handle, color and Breadcrumb are replaced only when the update supplies them. RiderId,
        /// DeviceType, VehicleType, DeletedTime, Groups, IsGroupRideOn, IsUser and
        /// LikelyDisconnected are not copied.
        /// </summary>
        private void UpdateStatusNonRecursive(GroupRideStatus statusUpdate)
        {
            LocationTimestamp = statusUpdate.LocationTimestamp;

            GeoCoordinate = statusUpdate.GeoCoordinate;

            if (statusUpdate.CreationDate != null)
            {
                CreationDate = statusUpdate.CreationDate;
            }

            if (statusUpdate.DeletionDate != null)
            {
                DeletionDate = statusUpdate.DeletionDate;
            }

            if (!string.IsNullOrWhiteSpace(statusUpdate.DeviceId))
            {
                DeviceId = statusUpdate.DeviceId;
            }
            if(!string.IsNullOrWhiteSpace(statusUpdate.DeviceName))
            {
                DeviceName = statusUpdate.DeviceName;
            }

            if (!string.IsNullOrWhiteSpace(statusUpdate.Email))
            {
                Email = statusUpdate.Email;
            }

            if (!string.IsNullOrWhiteSpace(statusUpdate.Handle))
            {
                Handle = statusUpdate.Handle;
            }

            Phone = statusUpdate.Phone;

            // Reads the update's stored color field rather than its Color getter, so a Gray that
            // comes only from the update's stale timestamp is not saved here.
            if (statusUpdate.color != null)
            {
                Color = statusUpdate.color;
            }

            Heading = statusUpdate.Heading;

            Speed = statusUpdate.Speed;

            if (statusUpdate.Breadcrumb != null)
            {
                Breadcrumb = statusUpdate.Breadcrumb;
                GeoCoordinate = statusUpdate.GeoCoordinate;
            }

            IsInHelpAlert = statusUpdate.IsInHelpAlert;

            // A null list in the update becomes a fresh empty list. Being a new instance, it
            // counts as a change even when the old list was already empty.
            UpdatedMessageRooms = statusUpdate.UpdatedMessageRooms ?? new List<GroupMessageRoom>();

            UpdatedAlertMessageRooms = statusUpdate.UpdatedAlertMessageRooms ?? new List<GroupRideAlert>();
        }
    }
}
