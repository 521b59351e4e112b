/*
 * Declares a service that sends group ride data to a display: rider statuses with a leader id, a
 * leader track switch, the leader's track file and a filtered leader line. ExternalIdList maps
 * Guids to integers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IGroupRideDisplayService
    {
        Dictionary<Guid, int> ExternalIdList { get; }
        bool IsConnectedToDisplay { get; }
        bool IsLeaderOnDisplay { get; }

        Task UpdateRidersOnRideCommandDisplay(IEnumerable<GroupRideStatus> riders, string leaderId);
        Task LeaderTrackEnabled(bool isOn);
        Task UpdateLeaderTrack(TrackFile leaderTrack, bool appendToExisting);
        Task UpdateLeaderLineOnRideCommandDisplay(List<TimedPosition> filteredLeaderLine);
    }
}
