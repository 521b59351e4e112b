/*
 * Regulates group-ride tracker updates on a one-second interval handed to the base
 * UpdateRegulator. Each cycle reads the group ride service's active update and sends the nearby
 * riders and leader id to the ride display. It then turns the display's leader track on or off,
 * depending on whether a valid leader resolves against the current update. Leader picks made on
 * the display arrive as LeaderChangedMessage events. They are mapped back through the display's
 * external id list to a rider to follow, or, for -1, to unfollowing. GroupRideService is assigned
 * after construction, and until then each cycle returns early.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Services.GroupRide
{
    public class GroupRideUpdateRegulator : UpdateRegulator<TrackerUpdateMessage>
    {
        private const int MaxExtrapolationTime = 12000;

        /// <summary>
        /// Interval passed to the base class that paces the update cycles.
        /// </summary>
        private static readonly TimeSpan ExtrapolationInterval = TimeSpan.FromMilliseconds(1000);
        private readonly IEventHub eventHub;

        private readonly IGroupRideDisplayService furiousDisplayService;

        private readonly IThreadInvocationHelper threadHelper;

        public GroupRideUpdateRegulator(IGroupRideDisplayService furiousDisplayService, IEventHub eventHub, IThreadInvocationHelper threadHelper)
            : base(ExtrapolationInterval, eventHub)
        {
            this.furiousDisplayService = furiousDisplayService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;
            // Starts with an empty status so the leader-change handler has a tracker before the
            // first cycle replaces it.
            this.ActiveTracker = new GroupRideStatus();

            // The handler reads ActiveTracker, which each cycle overwrites, so it works against
            // the most recent update.
            this.eventHub.Subscribe<LeaderChangedMessage>(msg => this.HandleDisplayLeaderChanged(msg.NewLeaderId));
        }

        /// <summary>
        ///     Gets or sets the group ride service to regulate updates for.
        /// </summary>
        public IGroupRideService GroupRideService { get; set; }

        public GroupRideStatus ActiveTracker { get; set; }

        /// <summary>
        /// Works from GroupRideService state rather than from the messages passed in.
        /// </summary>
        protected override async Task UpdateAndIdle(TimestampedMessage[] update)
        {
            if (this.GroupRideService == null)
            {
                return;
            }

            // A null ActiveUpdate leaves ActiveTracker null, and display leader changes are then
            // ignored until a later cycle sets it again.
            this.ActiveTracker = this.GroupRideService.ActiveUpdate;

            if (this.ActiveTracker == null)
            {
                return;
            }

            string leaderId = null;
            if (this.GroupRideService.Leader != null)
            {
                leaderId = this.GroupRideService.Leader.LeaderId;
            }

            // Riders are sent on every cycle before any leader handling, with a null leader id
            // when there is no leader.
            await this.furiousDisplayService.UpdateRidersOnRideCommandDisplay(this.ActiveTracker.NearbyRiders, leaderId);
            if (this.GroupRideService.Leader != null && this.GroupRideService.Leader.HasValidLeader)
            {
                var leader = GroupRideServiceBase.GetLeader(this.ActiveTracker, this.GroupRideService.Leader);

                if (leader != null)
                {
                    // Only turns the track on when connected and not already shown, so it is not
                    // re-enabled on every cycle.
                    if (this.furiousDisplayService.IsConnectedToDisplay && !this.furiousDisplayService.IsLeaderOnDisplay)
                    {
                        await this.furiousDisplayService.LeaderTrackEnabled(true);
                    }

                    this.UpdateLeaderLine();
                }
                else
                {
                    if (this.furiousDisplayService.IsConnectedToDisplay && this.furiousDisplayService.IsLeaderOnDisplay)
                    {
                        await this.furiousDisplayService.LeaderTrackEnabled(false);
                    }

                    // Stops following because the leader could not be resolved from this update.
                    this.GroupRideService.UnfollowLeader(true);
                }
            }
            else
            {
                if (this.furiousDisplayService.IsConnectedToDisplay && this.furiousDisplayService.IsLeaderOnDisplay)
                {
                    await this.furiousDisplayService.LeaderTrackEnabled(false);
                }
            }

            // Throttles busy rides: with more than 15 nearby riders, for example 16, the cycle
            // waits an extra 3000 ms before returning.
            if (this.ActiveTracker.NearbyRiders.Count > 15)
            {
                await Task.Delay(3 * 1000);
            }
        }

        /// <summary>
        /// Publishes FollowingChangedMessage on every cycle that has a resolved leader. The display
        /// line is pushed on a background thread without awaiting it.
        /// </summary>
        private void UpdateLeaderLine()
        {

            if (this.GroupRideService == null)
            {
                return;
            }

            var leader = this.GroupRideService.Leader;
            if (leader != null && leader.HasValidLeader)
            {
                this.eventHub.Publish(new FollowingChangedMessage { Following = leader });
                if (this.furiousDisplayService.IsConnectedToDisplay)
                {
                    this.threadHelper.InvokeOnBackgroundThread(async () =>
                        await this.furiousDisplayService.UpdateLeaderLineOnRideCommandDisplay(leader.LeaderLine)).Forget();
                }
            }
        }

        /// <summary>
        /// ExternalIdList is searched by value for the display id, and its key is compared with
        /// each rider's Guid. If several riders matched, the last one wins. With no nearby riders,
        /// nothing happens, not even an unfollow for -1.
        /// </summary>
        private void HandleDisplayLeaderChanged(int newLeaderId)
        {
            if (this.ActiveTracker != null)
            {
                GroupRideStatus newLeader = null;
                foreach (var nearbyTracker in this.ActiveTracker.NearbyRiders)
                {
                    if (this.furiousDisplayService.ExternalIdList.ContainsValue(newLeaderId))
                    {
                        var key = this.furiousDisplayService.ExternalIdList.FirstOrDefault(x => x.Value == newLeaderId)
                            .Key;
                        if (nearbyTracker.Guid == key)
                        {
                            newLeader = nearbyTracker;
                        }
                    }
                    else if (newLeaderId == -1)
                    {
                        // Runs once for each nearby rider, so n riders cause n UnfollowLeader
                        // calls.
                        this.GroupRideService.UnfollowLeader(false);
                    }
                }

                if (newLeader != null)
                {
                    this.GroupRideService.FollowLeader(newLeader);
                }
            }
        }
    }
}
