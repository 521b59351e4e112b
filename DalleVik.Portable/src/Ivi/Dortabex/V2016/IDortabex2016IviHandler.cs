/*
 * Declares the contract for a 2016 device handler. It covers connection state with a change event,
 * reading and writing position, and pulling and pushing waypoints and ride tracks between
 * phone-side lists and the device. The sync methods take the phone list plus an optional
 * Deconflicter that defaults to null, and the track transfers also report integer progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    using LocationUpdateMessage = DalleVik.Portable.Models.Messages.LocationUpdateMessage;

    public interface IDortabex2016IviHandler
    {
        event EventHandler<FuriousStateChangedEventArgs> StateChanged;
        ConnectionState ConnectionState { get;  }

        bool IsEnabled { get; set; }
        bool IsConnected { get;  }
        bool IsReady { get; }

        Task<string> SeekForDeviceAndConnect();
        bool Disconnect();
        Task<GeoCoordinate> GetPosition();
        Task<LocationUpdateMessage> GetGpsUpdate();
        Task<bool> SetPosition(GeoCoordinate location);
        Task<IList<Waypoint>> PullWaypoints(IList<Waypoint> phoneWaypoints, Deconflicter<Waypoint> deconflicter = null);
        Task<bool> PushWaypoints(IList<Waypoint> phoneWaypoints, Deconflicter<Waypoint> deconflicter = null);
        Task<List<string>> PullTrackNames();
        Task<IList<RideRecording>> PullTracksWithPositionDetails(IList<RideRecording> phoneTracks, IProgress<int> progress, Deconflicter<RideRecording> deconflicter = null);
        Task<bool> PushTracks(IList<RideRecording> phoneRides, IProgress<int> progress, Deconflicter<RideRecording> deconflicter = null);

        #region Low level api
        /// <summary>
        /// T must have a parameterless constructor. start defaults to 0 and save to false, and the
        /// call yields a SetListDataMessageReceipt.
        /// </summary>
        Task<FuriousData.SetListDataMessageReceipt> UpdateList<T>(IList<T> newList, ListManagerType listType,
            ListUpdateType updateType, int start = 0, bool save = false) where T : new();
        Task UpdateRideStats();
        #endregion
    }
}
