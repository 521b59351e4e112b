/*
 * Sends group-ride rider positions and the leader's track to one of two display handlers.
 * UpdateRidersOnRideCommandDisplay uses furiousDisplayHandler when it reports ready and replaces
 * its buddy list with the converted riders. Otherwise, if the polaris handler is connected, it
 * builds waypoints, flags the leader, gives each rider a stable numeric external id from
 * externalIdList, and pushes them on a background thread. The leader-line and leader-track methods
 * talk only to the polaris handler.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using ListManagerType = DalleVik.Portable.Ivi.Dortabex.V2016.ListManagerType;
using ListUpdateType = DalleVik.Portable.Ivi.Dortabex.V2016.ListUpdateType;
using DalleVik.Portable.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable
{
    public class GroupRideDisplayService : IGroupRideDisplayService
    {
        private readonly IDortabex2016IviHandler furiousDisplayHandler;
        private readonly IGroupRideDortabexDisplayHandler polarisDisplayHandler;
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Maps each rider Guid to a number starting at 1; this class only adds entries, so a rider
        /// keeps the same id across updates.
        /// </summary>
        private readonly Dictionary<Guid, Int32>
            externalIdList = new Dictionary<Guid, Int32>();

        /// <summary>
        /// Returns the live dictionary itself, so callers see and can change the id assignments.
        /// </summary>
        public Dictionary<Guid, int> ExternalIdList { get { return externalIdList; } }

        public GroupRideDisplayService(
            IDortabex2016IviHandler furiousDisplayHandler,
            IDortabex2017IviHandler polarisDisplayHandler,
            IThreadInvocationHelper threadHelper)
        {
            this.furiousDisplayHandler = furiousDisplayHandler;
            this.polarisDisplayHandler = polarisDisplayHandler;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// Both status properties read only the polaris handler, even when the other handler is the
        /// one in use.
        /// </summary>
        public bool IsConnectedToDisplay => polarisDisplayHandler.IsConnected;
        public bool IsLeaderOnDisplay => polarisDisplayHandler.IsLeaderOnDisplay;

        public async Task UpdateRidersOnRideCommandDisplay(
            IEnumerable<GroupRideStatus> riders, string leaderId)
        {
            if (furiousDisplayHandler.IsReady)
            {
                var timestamp = SyncTime.UtcNow;

                var displayRiders =
                    riders.Select(rider => rider.ToFuriousPOI()).ToList();

                await furiousDisplayHandler.UpdateList(displayRiders,
                    ListManagerType.BuddyList, ListUpdateType.Replace);
            }
            else if (polarisDisplayHandler.IsConnected)
            {
                var displayRiders = new WayPoints();
                foreach (var rider in riders)
                {
                    var displayRider = rider.ToWayPointItem();
                    UpdateExternalId(rider, displayRider);

                    // Only the rider whose RiderId equals leaderId gets 1; a null leaderId marks
                    // nobody as leader.
                    displayRider.IsLeaderBool = (leaderId != null && rider.RiderId == leaderId)
                        ? 1u
                        : 0;

                    displayRiders.Items.Add(displayRider);
                }

                // Wait blocks until the background update finishes, so this method's task does not
                // complete before the display is updated.
                threadHelper.InvokeOnBackgroundThread(() =>
                {
                    polarisDisplayHandler.UpdateGroupRide(displayRiders);
                }).Wait();
            }
        }

        public async Task LeaderTrackEnabled(bool isOn)
        {
            await polarisDisplayHandler.UpdateLeaderOn(isOn);
        }

        public async Task UpdateLeaderTrack(TrackFile leaderTrack, bool appendToExisting)
        {
            await polarisDisplayHandler.UpdateLeaderTrack(leaderTrack, appendToExisting);
        }

        public async Task UpdateLeaderLineOnRideCommandDisplay(List<TimedPosition> filteredLeaderLine)
        {
            var leaderTrack = new TrackFile();

            // The first point is marked Start and every later one Continue, so the whole list is
            // sent as one track segment.
            var newStartStop = PointType.Start;
            foreach (var gps in filteredLeaderLine)
            {
                var trackPoint = new TrackPoint();
                trackPoint.Latitude = (float) gps.Latitude;
                trackPoint.Longitude = (float) gps.Longitude;
                trackPoint.StartStop = newStartStop;
                trackPoint.Heading = 45f;
                trackPoint.Time = 123456;
                trackPoint.Altitude = 234;

                leaderTrack.Points.Add(trackPoint);

                newStartStop = PointType.Continue;
            }

            // An empty leader line sends nothing; otherwise the track replaces, rather than
            // extends, what the display already holds.
            if (leaderTrack.Points.Count > 0)
                await UpdateLeaderTrack(leaderTrack, false);
        }

        /// <summary>
        /// A Guid not yet seen gets Count + 1, so the first rider gets 1 and the second 2; a known
        /// Guid reuses its stored value. Ids stay distinct as long as nothing removes entries from
        /// the dictionary.
        /// </summary>
        private void UpdateExternalId(GroupRideStatus rider, WayPointItem displayRider)
        {
            Int32 externalId;

            if (!externalIdList.ContainsKey(rider.Guid))
            {
                externalId = externalIdList.Count + 1;
                externalIdList.Add(rider.Guid, externalId);
                displayRider.ExternalId = (UInt64) externalId;
            }
            else
            {
                externalIdList.TryGetValue(rider.Guid, out externalId);
                displayRider.ExternalId = (UInt64) externalId;
            }
        }
    }
}
