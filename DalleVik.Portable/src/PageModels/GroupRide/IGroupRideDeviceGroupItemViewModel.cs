/*
 * View model for one group ride group summary. It exposes identity, privacy, device and rider
 * counts for each state, an invite URL, member devices and a read-only Group.
 */
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Models.GroupRide;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public interface IGroupRideDeviceGroupItemViewModel : IItemViewModel<GroupSummary>
    {
        Guid Id { get; set; }

        string Name { get; set; }

        bool IsPrivate { get; set; }

        /// <summary>
        /// Counts come in device and rider pairs for the reporting, joined and active states.
        /// </summary>
        int ReportingDeviceCount { get; set; }

        int ReportingRiderCount { get; set; }

        int JoinedDeviceCount { get; set; }

        int JoinedRiderCount { get; set; }

        int ActiveDeviceCount { get; set; }

        int ActiveRiderCount { get; set; }

        string InviteUrl { get; set; }

        /// <summary>
        /// Read-only, unlike every other member here.
        /// </summary>
        Group Group { get; }

        IEnumerable<GroupSummaryDevice> Devices { get; set; }
    }
}
