/*
 * Wraps one Group for display together with its device list, location-sharing flags and a toggle
 * command, and raises PropertyChanged for each bindable value. The lock icons and the Description
 * text are computed from Group on every read, so the Group setter announces them as well.
 * UpdateGroupData swaps in fresh group and device data while keeping the sharing state and
 * command.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.PageModels
{
    public class GroupViewModel : INotifyPropertyChanged
    {
        private Group _group;
        private bool _isSharingLocation;
        /// <summary>
        /// Starts true, so a new group can be toggled until a caller such as the joined section
        /// turns it off.
        /// </summary>
        private bool _canToggleSharingLocation = true;
        private List<GroupSummaryDevice> _devices;
        private ICommand _sharingToggledCommand;

        public GroupViewModel(
            Group group,
            List<GroupSummaryDevice> devices = null,
            bool isSharingLocation = false,
            ICommand sharingToggledCommand = null)
        {
            Group = group;
            // A null device list becomes an empty list, so Devices is never null after
            // construction.
            Devices = devices ?? new List<GroupSummaryDevice>();
            IsSharingLocation = isSharingLocation;
            SharingToggledCommand = sharingToggledCommand;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Group Group
        {
            get { return _group; }
            set
            {
                // Equals(object, object) uses Group's own Equals if it overrides it, and reference
                // equality otherwise; an equal group raises nothing.
                if (!Equals(_group, value))
                {
                    _group = value;
                    // These computed properties have no setters, so changing Group is the only
                    // point where bindings learn that their values may differ.
                    OnPropertyChanged(nameof(ShowLockedIcon));
                    OnPropertyChanged(nameof(ShowUnlockedIcon));
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged();
                }
            }
        }

        public List<GroupSummaryDevice> Devices
        {
            get { return _devices; }
            private set
            {
                // Equals on two lists compares references, so assigning a new list with the same
                // contents still raises a notification.
                if (!Equals(Devices, value))
                {
                    _devices = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSharingLocation
        {
            get { return _isSharingLocation; }
            set
            {
                if (_isSharingLocation != value)
                {
                    _isSharingLocation = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool CanToggleSharingLocation
        {
            get { return _canToggleSharingLocation; }
            set
            {
                if (_canToggleSharingLocation != value)
                {
                    _canToggleSharingLocation = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Locked means private and not yet joined, while unlocked means private and joined. Public
        /// groups and a null Group show neither icon.
        /// </summary>
        public bool ShowLockedIcon => Group != null ? (Group.IsPrivate == true && Group.Joined == false) : false;

        public bool ShowUnlockedIcon => Group != null ? (Group.IsPrivate == true && Group.Joined == true) : false;

        public ICommand SharingToggledCommand
        {
            get { return _sharingToggledCommand; }
            set
            {
                if (!Equals(_sharingToggledCommand, value))
                {
                    _sharingToggledCommand = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Description
        {
            get
            {
                if (Group == null)
                {
                    return null;
                }
                // An empty group gets a fixed text and no distance range.
                if (Group.Size == 0)
                {
                    return StringResources.NoActiveRiders;
                }

                var descriptionBuilder = new System.Text.StringBuilder();

                // The count is formatted into the singular or plural resource; for example, Size 3
                // picks the plural text with 3 substituted.
                var groupHasMs = Group.Size == 1
                    ? StringResources.GroupRideActiveRiderText
                    : StringResources.GroupRideActiveRidersText;

                descriptionBuilder.AppendFormat(groupHasMs, Group.Size);

                // A one-rider group that the user has joined shows only the count, with no
                // distance.
                if (Group.Size == 1 && Group.Joined)
                {
                    return descriptionBuilder.ToString();
                }

                // Distances are appended only when both the closest and the furthest values are
                // known, even for a one-rider group that prints only the closest.
                if (Group.ClosestRider.HasValue)
                {
                    if (Group.FurthestRider.HasValue)
                    {
                        // A distance under 0.1 miles is shown in kilometers and any other distance
                        // in ImperialLight units, each with one decimal. For example, a closest
                        // rider at 0.05 mi and a furthest at 2 mi give a range whose two ends use
                        // different units.
                        var closestDistance =
                            UserUnitsConverter.NumberAndUnits(
                                Group.ClosestRider,
                                Group.ClosestRider.Value.Miles < .1 ? UserUnits.Kilometers : UserUnits.ImperialLight,
                                "F1");
                        var furthestDistance =
                            UserUnitsConverter.NumberAndUnits(
                                Group.FurthestRider,
                                Group.FurthestRider.Value.Miles < .1 ? UserUnits.Kilometers : UserUnits.ImperialLight,
                                "F1");
                        // Size 3 yields "count text (closest - furthest)", and an unjoined Size 1
                        // yields "count text (closest)".
                        if (Group.Size == 1)
                        {
                            descriptionBuilder.Append(" (" + closestDistance + ")");
                        }
                        else
                        {
                            descriptionBuilder.Append(" (" + closestDistance + " - " + furthestDistance + ")");
                        }
                    }
                }

                return descriptionBuilder.ToString();
            }
        }

        /// <summary>
        /// Unlike the constructor, this leaves IsSharingLocation, CanToggleSharingLocation and the
        /// command untouched.
        /// </summary>
        public void UpdateGroupData(Group updatedGroup, List<GroupSummaryDevice> devices)
        {
            Group = updatedGroup;
            Devices = devices ?? new List<GroupSummaryDevice>();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed, which is
        /// why the setters call this with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
