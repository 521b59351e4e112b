/*
 * Change-tracked, synchronizable summary of a group ride group, holding its privacy flag, invite
 * URL and device list. It carries three pairs of device and rider counts: reporting, joined and
 * active. Every setter ignores equal values; otherwise it stores the value, sets IsChanged and
 * raises OnChanged. ToDto serializes the whole summary for the server. ToGroup builds a Group for
 * display, using a join flag and rider distances supplied by the caller. For sync, every scenario
 * except deconfliction is pinned to no action, and in a conflict a non-null remote copy wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Attributes;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Models.GroupRide
{
    /// <summary>
    /// Group summary.
    /// Matches UF 14.1.0 GroupSummary model
    /// </summary>
    public class GroupSummary : ModelBase, ISynchronizableWithSyncScenarioOverride
    {
        private bool isPrivate;
        private int reportingDeviceCount;
        private int reportingRiderCount;
        private int joinedDeviceCount;
        private int joinedRiderCount;
        private int activeDeviceCount;
        private int activeRiderCount;
        private string inviteUrl;
        /// <summary>
        /// Starts as an empty list, so a new summary has no null device list. The setter can still
        /// assign null, and ToDto handles that case.
        /// </summary>
        private List<GroupSummaryDevice> devices = new List<GroupSummaryDevice>();

        private IDictionary<string, JToken> extensionData;

        public bool IsPrivate
        {
            get { return isPrivate; }
            set
            {
                // The same early return recurs in every setter, so assigning the current value
                // never marks the model dirty or raises OnChanged.
                if (isPrivate == value) return;
                isPrivate = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int ReportingDeviceCount
        {
            get { return reportingDeviceCount; }
            set
            {
                if (reportingDeviceCount == value) return;
                reportingDeviceCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int ReportingRiderCount
        {
            get { return reportingRiderCount; }
            set
            {
                if (reportingRiderCount == value) return;
                reportingRiderCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int JoinedDeviceCount
        {
            get { return joinedDeviceCount; }
            set
            {
                if (joinedDeviceCount == value) return;
                joinedDeviceCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int JoinedRiderCount
        {
            get { return joinedRiderCount; }
            set
            {
                if (joinedRiderCount == value) return;
                joinedRiderCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int ActiveDeviceCount
        {
            get { return activeDeviceCount; }
            set
            {
                if (activeDeviceCount == value) return;
                activeDeviceCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public int ActiveRiderCount
        {
            get { return activeRiderCount; }
            set
            {
                if (activeRiderCount == value) return;
                activeRiderCount = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public string InviteUrl
        {
            get { return inviteUrl; }
            set
            {
                // Ordinal, case-sensitive comparison; URLs that differ only in letter case count
                // as a change.
                if (string.Equals(inviteUrl, value)) return;
                inviteUrl = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Collection of devices for locally created logical groups.
        /// For use in RPMs to create group from devices list
        /// </summary>
        [Obsolete("This is only used in RPM creation and should not be used outside GroupSummary.ToDto(). " +
            "A tour completion requires a copy of the group id in the side table, to count completion properly")]
        public List<GroupSummaryDevice> Devices
        {
            get { return devices; }
            set
            {
                // List<T> does not override Equals, so a different list instance counts as a
                // change even if it has identical contents.
                if (Equals(Devices, value)) return;
                devices = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the extension data.
        /// </summary>
        /// <value>The extension data.</value>
        public IDictionary<string, JToken> ExtensionData
        {
            get { return extensionData; }
            set
            {
                if (Equals(extensionData, value)) return;
                extensionData = value;
                IsChanged = true;
                OnChanged();
            }
        }

        [OmitFromInstrumentation]

        public GroupSummaryDto ToDto()
        {
            // Id is the inherited Guid. Unlike the device DTO, the device projection is
            // materialized with ToList at once, and a null device list becomes an empty sequence.
            // ExtensionData is passed by reference.
            var retVal = new GroupSummaryDto
            {
                Id = Guid,
                Name = Name,
                IsPrivate = IsPrivate,
                ReportingDeviceCount = ReportingDeviceCount,
                ReportingRiderCount = ReportingRiderCount,
                JoinedDeviceCount = JoinedDeviceCount,
                JoinedRiderCount = JoinedRiderCount,
                ActiveDeviceCount = ActiveDeviceCount,
                ActiveRiderCount = ActiveRiderCount,
                InviteUrl = InviteUrl,
                Devices = Devices?.Select(x => x.ToDto()).ToList() ?? Enumerable.Empty<GroupSummaryDeviceDto>(),
                ExtensionData = ExtensionData
            };

            return retVal;
        }

        public Group ToGroup(bool isJoined, Distance? furthestRider, Distance? closestRider)
        {
            // Size is taken from ActiveRiderCount; the reporting and joined counts are not used.
            // The join state and both distances come only from the caller, and either distance may
            // be null.
            return new Group
            {
                Id = Guid,
                Name = Name,
                IsPrivate = IsPrivate,
                Size = ActiveRiderCount,
                InviteUrl = InviteUrl,
                Joined = isJoined,
                FurthestRider = furthestRider,
                ClosestRider = closestRider
            };
        }

        /// <summary>
        /// Overrides the action to take for a particular sync scenario.
        /// </summary>
        /// <returns>The for scenario.</returns>
        /// <param name="scenario">Scenario.</param>
        public SyncAction? OverrideForScenario(SyncScenario scenario)
        {
            // Only RequiresDeconfliction returns null, leaving that case without an override.
            // Every other scenario, such as OnlyExistsLocally, is pinned to SyncAction.Nothing.
            return scenario == SyncScenario.RequiresDeconfliction ? (SyncAction?)null : SyncAction.Nothing;
        }

        [OmitFromInstrumentation]
        public override ConflictResult ResolveConflict<T>(T other, out T applicableModel)
        {
            // A non-null other copy replaces this one outright. Only a null other falls through to
            // the inherited ModelBase resolution.
            if (other != null)
            {
                applicableModel = other;
                return ConflictResult.Take;
            }

            return base.ResolveConflict(other, out applicableModel);
        }
    }
}
