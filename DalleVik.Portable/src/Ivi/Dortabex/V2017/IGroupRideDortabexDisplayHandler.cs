/*
 * Extends the 2017 base handler with group ride updates: rider waypoints, a leader on/off switch
 * that returns a bool, and the leader track, optionally appended to the existing one.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IGroupRideDortabexDisplayHandler : IDortabex2017IviHandlerBase
    {
        bool IsLeaderOnDisplay { get; }

        void UpdateGroupRide(WayPoints groupRiders);
        Task<bool> UpdateLeaderOn(bool isOn);
        Task UpdateLeaderTrack(TrackFile leaderTrack, bool appendToExisting);
    }
}
