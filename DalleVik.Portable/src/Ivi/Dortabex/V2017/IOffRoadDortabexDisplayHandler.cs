using System;
using System.Threading.Tasks;

using Prism.Events;

using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    using LocationUpdateMessage = DalleVik.Portable.Models.Messages.LocationUpdateMessage;

    public interface IOffRoadDortabexDisplayHandler : IDortabex2017IviHandlerBase
    {
        TrackInfo GetRideTracksFromDisplay();
        /// <summary>
        /// uid selects one track from the list that GetRideTracksFromDisplay returns.
        /// </summary>
        TrackFile GetRideTrackPoints(string uid);
        WayPoints GetWayPointsFromDisplay();
        Task<LocationUpdateMessage> GetGpsUpdate();
        Task<RideStatsMessage> GetRideStats();
        /// <summary>
        /// Returns false when the display does not take the waypoints.
        /// </summary>
        bool PushWaypointsToDisplay(WayPoints waypoints);
        /// <summary>
        /// Push track to display
        /// </summary>
        /// <param name="trackFile"></param>
        /// <returns>Returns Item1 = Filename; Item2 = Responsefrom cpm; null if there was an error</returns>
        Tuple<string, string> PushTrackFileToDisplay(TrackFile trackFile);
    }
}
