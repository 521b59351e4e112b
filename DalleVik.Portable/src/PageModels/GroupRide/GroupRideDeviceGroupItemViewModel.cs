/*
 * Presents one group summary as bindable properties. SetItem copies each field of a GroupSummary
 * through setters that raise a change notification only when the value actually differs, so
 * reapplying an unchanged summary fires no notifications. It then builds a Group from the values
 * it has just copied. Equals matches on the Guid alone, so a caller can pair an incoming summary
 * with the item that already shows it.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public class GroupRideDeviceGroupItemViewModel : ItemViewModelBase<GroupSummary>,
                                                     IGroupRideDeviceGroupItemViewModel
    {
        /// <summary>
        /// Stays Guid.Empty until SetItem runs with a non-null summary.
        /// </summary>
        private Guid id = Guid.Empty;
        public Guid Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;
                id = value;
                RaisePropertyChanged();
            }
        }

        private string name = null;
        public string Name
        {
            get => name;
            set
            {
                // The ordinal comparison treats a case-only difference as a change, and two nulls
                // count as equal, so clearing an already null name raises nothing.
                if (String.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                RaisePropertyChanged();
            }
        }

        private bool isPrivate = false;
        public bool IsPrivate
        {
            get => isPrivate;
            set
            {
                if (isPrivate == value)
                    return;
                isPrivate = value;
                RaisePropertyChanged();
            }
        }

        private int reportingDeviceCount = 0;
        public int ReportingDeviceCount
        {
            get => reportingDeviceCount;
            set
            {
                if (reportingDeviceCount == value)
                    return;
                reportingDeviceCount = value;
                RaisePropertyChanged();
            }
        }

        private int reportingRiderCount = 0;
        public int ReportingRiderCount
        {
            get => reportingRiderCount;
            set
            {
                if (reportingRiderCount == value)
                    return;
                reportingRiderCount = value;
                RaisePropertyChanged();
            }
        }

        private int joinedDeviceCount = 0;
        public int JoinedDeviceCount
        {
            get => joinedDeviceCount;
            set
            {
                if (joinedDeviceCount == value)
                    return;
                joinedDeviceCount = value;
                RaisePropertyChanged();
            }
        }

        private int joinedRiderCount = 0;
        public int JoinedRiderCount
        {
            get => joinedRiderCount;
            set
            {
                if (joinedRiderCount == value)
                    return;
                joinedRiderCount = value;
                RaisePropertyChanged();
            }
        }

        private int activeDeviceCount = 0;
        public int ActiveDeviceCount
        {
            get => activeDeviceCount;
            set
            {
                if (activeDeviceCount == value)
                    return;
                activeDeviceCount = value;
                RaisePropertyChanged();
            }
        }

        private int activeRiderCount = 0;
        public int ActiveRiderCount
        {
            get => activeRiderCount;
            set
            {
                if (activeRiderCount == value)
                    return;
                activeRiderCount = value;
                RaisePropertyChanged();
            }
        }

        private string inviteUrl = null;
        public string InviteUrl
        {
            get => inviteUrl;
            set
            {
                if (String.Equals(inviteUrl, value, StringComparison.Ordinal))
                    return;
                inviteUrl = value;
                RaisePropertyChanged();
            }
        }

        private Group group = null;
        public Group Group
        {
            get => group;
            // The setter is protected, so outside code cannot replace the Group; here it is
            // assigned only from SetItem.
            protected set
            {
                if(Equals(group, value))
                    return;
                group = value;
                RaisePropertyChanged();
            }
        }

        private IEnumerable<GroupSummaryDevice> devices = null;
        public IEnumerable<GroupSummaryDevice> Devices
        {
            get => devices;
            set
            {
                // The static Equals compares the two sequence objects through their own Equals and
                // never enumerates them, so it does not check element by element.
                if (Equals(Devices, value))
                    return;
                devices = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null summary returns at once and leaves every property as it was, including counts
        /// from an earlier summary.
        /// </summary>
        public override void SetItem(GroupSummary item)
        {
            if(item is null)
                return;
            Id = item.Guid;
            Name = item.Name;
            IsPrivate = item.IsPrivate;
            ReportingDeviceCount = item.ReportingDeviceCount;
            ReportingRiderCount = item.ReportingRiderCount;
            JoinedDeviceCount = item.JoinedDeviceCount;
            JoinedRiderCount = item.JoinedRiderCount;
            ActiveDeviceCount = item.ActiveDeviceCount;
            ActiveRiderCount = item.ActiveRiderCount;
            InviteUrl = item.InviteUrl;
            // Must come after the Name and IsPrivate assignments, because CreateGroup reads those
            // properties rather than the item. Moving it earlier would build the Group from the
            // previous summary's name and privacy.
            Group = CreateGroup(item);
            Devices = item.Devices;
        }

        /// <summary>
        /// Identity is the Guid only, so two summaries with the same Guid but different counts or
        /// names still match. Expects a non-null item.
        /// </summary>
        public override bool Equals(GroupSummary item)
            => Id == item.Guid;

        /// <summary>
        /// Every Group built here is marked Joined. Its Id comes straight from the item, while Name
        /// and IsPrivate come from this view model's current properties.
        /// </summary>
        private Group CreateGroup(GroupSummary item)
            => new Group 
               { 
                   Id = item.Guid,
                   Name = Name,
                   IsPrivate = IsPrivate,
                   Joined = true
               };
    }
}
