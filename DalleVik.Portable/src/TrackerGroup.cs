/*
 * Presents a tracker group for display, with change tracking. It covers the rider count, the
 * distance range to the group's trackers, privacy, and whether the current user belongs to the
 * group. Setters also notify the derived read-only properties. Size and both distances refresh
 * Description, IsPrivate refreshes LockImagePath, and TrackerGroupId refreshes IsUserTrackerJoined
 * and LockImagePath. Description is rebuilt on every read from Size, the distances and the
 * location service. The user's tracker is fixed at construction, and no setter here notifies when
 * that tracker's own group list changes.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalleVik.Portable
{
    public class TrackerGroup : ModelBase
    {
        readonly ILocationService locationService;
        readonly GroupRideStatus usersActiveTracker;

        /// <summary>
        /// A 0,0 reference point; when the current location equals it, GetDescription leaves out
        /// the distance range.
        /// </summary>
        readonly GeoCoordinate zeroLocation = new GeoCoordinate(0, 0);

        Distance closestTrackerDistance;
        Distance furthestTrackerDistance;
        bool isPrivate;
        string passcode;
        int size;
        string inviteUrl;
        Guid trackerGroupId;
        ObservableCollection<GroupRideStatus> trackers;

        /// <summary>
        /// usersActiveTracker may be null, in which case IsUserTrackerJoined reports false.
        /// Trackers is assigned through its setter, so a new group starts with IsChanged set.
        /// </summary>
        public TrackerGroup(ILocationService locationService, GroupRideStatus usersActiveTracker)
        {
            this.locationService = locationService;
            Trackers = new ObservableCollection<GroupRideStatus>();
            this.usersActiveTracker = usersActiveTracker;
        }

        public Distance ClosestTrackerDistance
        {
            get
            {
                return closestTrackerDistance;
            }
            set
            {
                if (closestTrackerDistance != value)
                {
                    closestTrackerDistance = value;
                    IsChanged = true;
                    // Description is notified as well, because its text includes this distance.
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(ClosestTrackerDistance));
                }
            }
        }

        public string Description
        {
            get
            {
                return GetDescription();
            }
        }

        public GroupRideStatus UsersActiveTracker
        {
            get
            {
                return usersActiveTracker;
            }
        }

        public Distance FurthestTrackerDistance
        {
            get
            {
                return furthestTrackerDistance;
            }
            set
            {
                if (furthestTrackerDistance != value)
                {
                    furthestTrackerDistance = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(FurthestTrackerDistance));
                }
            }
        }

        public bool IsPrivate
        {
            get
            {
                return isPrivate;
            }
            set
            {
                if (isPrivate != value)
                {
                    isPrivate = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(LockImagePath));
                    OnPropertyChanged(nameof(IsPrivate));
                }
            }
        }

        public bool IsUserTrackerJoined
        {
            get
            {
                // A null tracker or a null group list counts as not joined. Otherwise the user has
                // joined when any group Guid in the list equals this group's id.
                if(usersActiveTracker == null)
                {
                    return false;
                }
                if(usersActiveTracker.Groups == null)
                {
                    return false;
                }
                return usersActiveTracker.Groups.Any(g => g == this.TrackerGroupId);
            }
        }

        public string LockImagePath
        {
            get
            {
                // A public group gets null, meaning no icon. A private group gets the unlocked
                // icon when the user's tracker belongs to it and the locked icon otherwise.
                if (IsPrivate)
                {
                    // Are we in this group?
                    if(IsUserTrackerJoined)
                    {
                        return "DalleVik.Portable.Resources.IconTrackerGroupUnlocked.png";
                    }
                    return "DalleVik.Portable.Resources.IconTrackerGroupLocked.png";
                }
                return null;
            }
        }

        public string Passcode
        {
            get
            {
                return passcode;
            }
            set
            {
                if (passcode != value)
                {
                    passcode = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Passcode));
                }
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                if (size != value)
                {
                    size = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(Size));
                }
            }
        }

        public string InviteUrl
        {
            get
            {
                return inviteUrl;
            }
            set
            {
                if (inviteUrl != value)
                {
                    inviteUrl = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(InviteUrl));
                }
            }
        }

        public Guid TrackerGroupId
        {
            get
            {
                return trackerGroupId;
            }
            set
            {
                if (trackerGroupId != value)
                {
                    trackerGroupId = value;
                    IsChanged = true;
                    // Changing the id can change membership, and therefore the lock icon, so both
                    // derived properties are notified before the id itself.
                    OnPropertyChanged(nameof(IsUserTrackerJoined));
                    OnPropertyChanged(nameof(LockImagePath));
                    OnPropertyChanged(nameof(TrackerGroupId));
                }
            }
        }

        public ObservableCollection<GroupRideStatus> Trackers
        {
            get
            {
                return trackers;
            }
            set
            {
                // The collection is compared by reference, so only replacing it marks the group
                // changed. Adding or removing trackers in the current collection never reaches
                // this setter.
                if (Trackers != value)
                {
                    trackers = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Trackers));
                }
            }
        }

        /// <summary>
        /// Builds the "N Rider(s)" text, for example "1 Rider" or "3 Riders". It then appends "
        /// (close - far)" only when location services are enabled, a valid current location exists,
        /// and that location is not 0,0. Otherwise the count text is returned alone.
        /// </summary>
        string GetDescription()
        {
            var returnValue = string.Format("{0} {1}", Size, Size == 1 ? "Rider" : "Riders");
            if (!locationService.IsLocationServiceEnabled())
            {
                return returnValue;
            }
            if (!locationService.HasValidCurrentLocation())
            {
                return returnValue;
            }
            if (locationService.GetCurrentLocation().Equals(zeroLocation))
            {
                return returnValue;
            }
            // Both ends are formatted with the same UserUnits.MiKm setting and the "F1" format, so
            // each has one decimal place and the two use matching units.
            var close = UserUnitsConverter.NumberAndUnits(ClosestTrackerDistance, UserUnits.MiKm, "F1");
            var far = UserUnitsConverter.NumberAndUnits(FurthestTrackerDistance, UserUnits.MiKm, "F1");
            returnValue = returnValue + " (" + close + " - " + far + ")";
            return returnValue;
        }
    }
}
