/*
 * Runs the client side of group riding: joining, creating and leaving groups, posting this
 * device's position and pulling nearby riders, following a leader, and turning new group messages
 * into local notifications. Configuration holds the shared state: Initialize reads the tracker
 * switch and active group at construction and again on every configuration change, and
 * StartGroupRide and StopGroupRide write that state back. Each Update call runs GetUpdate on a
 * background thread, which builds a status from the user profile and best location, posts it, and
 * merges the reply into ActiveUpdate and the leader line. Start and stop take groupRideStatusMutex
 * in turn. The post itself is guarded by the requestInProgress flag, and positions that miss a
 * post are queued in a bounded cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using FFImageLoading.Cache;
using Newtonsoft.Json;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services.GroupRide
{
    /// <summary>
    /// Base for the group ride service. Subclasses can replace StartGroupRide and StopGroupRide and
    /// can set Enabled and IsGroupRideVisibleFunction through their protected setters. Property
    /// changes are published through INotifyPropertyChanged.
    /// </summary>
    public abstract class GroupRideServiceBase : IGroupRideService, IEnableLogger, INotifyPropertyChanged
    {
        public static readonly TimeSpan HiddenAfterTime = TimeSpan.FromHours(48);

        /// <summary>
        /// Built from a configuration constant that is expressed in seconds.
        /// </summary>
        public static readonly TimeSpan DisconnectThreshold = TimeSpan.FromSeconds(Configuration.DefaultGroupRideMaxInactivePeriodSeconds);
        public static readonly TimeSpan MaxLeaderHistory = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Period of the timer made by CreateGroupRideTimer: 4 seconds, which is 4000 ms.
        /// </summary>
        private static readonly TimeSpan GroupRideInterval = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Capacity passed to the position cache, which holds points that could not be posted yet.
        /// </summary>
        private static readonly int MaxPositionCacheSize = 255;

        private GroupRideStatus activeUpdate;
        private GroupRideLeaderStatus leader;
        private Group activeGroup;
        private bool isSharingLocationWithGroup;
        private bool enabled;
        private bool helpActivationStatus;
        /// <summary>
        /// Resolved from the container in StartGroupRide the first time group messaging is enabled,
        /// unless a subclass has already set it.
        /// </summary>
        protected INotificationService notificationService;

        private readonly ILocationService locationService;
        private readonly DeviceInformationServiceBase deviceInformationService;
        private readonly ISingletonRepository<User> userRepository;
        private readonly GroupRideUpdateRegulator groupRideRegulator;
        private readonly IConfigurationService configService;
        private readonly IAuthStateService authStateService;
        private readonly IEventHub eventHub;
        private readonly IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly ILocalNotificationService localNotificationService;
        private readonly IRepository<GroupMessage> groupMessageRepository;

        private readonly IRepository<RecentGroup> recentGroupRepository;
        private readonly IGroupSummaryRepository groupSummaryRepository;
        private readonly IForegroundTrackerService foregroundTrackerService;
        private readonly IFeatureService featureService;
        private readonly IRideRecordingService rideRecordingService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IGroupRideServiceClient groupRideServiceClient;

        /// <summary>
        /// Until StartGroupRide supplies a function, group ride is reported as not visible.
        /// </summary>
        private Func<bool> isGroupRideVisibleFunction = () => false;
        /// <summary>
        /// Lower bound for server-side changes in the next post. Starting at the minimum value
        /// makes the first post ask for everything, and each successful post moves the bound to the
        /// time that post started.
        /// </summary>
        private DateTime modifiedAfter = DateTime.MinValue.ToUniversalTime();

        /// <summary>
        /// Queue of positions captured while a post was in flight or after a post failed. GetUpdate
        /// sends a snapshot with the next post and afterwards removes only the snapshotted items.
        /// </summary>
        private Cache<TimeStampedPosition> positionCache;
        /// <summary>
        /// Cached user record. GetTracker loads it only when it is null, while StartGroupRide and
        /// GetLocalUpdate always reload it.
        /// </summary>
        private User lastUserState;
        private string lastEmail;
        /// <summary>
        /// Set while a post is outstanding, so an overlapping GetUpdate call queues its position
        /// instead of posting.
        /// </summary>
        private bool requestInProgress;
        private string deviceId;
        /// <summary>
        /// Vehicle id from the last VIN message, cleared when the Bluetooth link drops. It is sent
        /// with every post.
        /// </summary>
        private string vehicleDeviceId;
        /// <summary>
        /// While true, the next ShowLocalNotification call does nothing except clear it.
        /// </summary>
        private bool isFirstCalled = true;

        /// <summary>
        /// Taken by StartGroupRide while it replaces the visibility function.
        /// </summary>
        protected SafeMutex isGroupRideVisibleFunctionMutex = new SafeMutex();
        /// <summary>
        /// Serializes StartGroupRide and StopGroupRide.
        /// </summary>
        protected SafeMutex groupRideStatusMutex = new SafeMutex();

        protected GroupRideServiceBase(
            ISingletonRepository<User> userRepository,
            IAuthStateService authStateService,
            ILocationService locationService,
            IGroupRideServiceClient groupRideServiceClient,
            GroupRideUpdateRegulator groupRideUpdateRegulator,
            IConfigurationService configService,
            DeviceInformationServiceBase deviceInformationService,
            IEventHub eventHub,
            IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository,
            IRiderProfileServiceClient riderProfileServiceClient,
            ILocalNotificationService localNotificationService,
            IRepository<GroupMessage> groupMessageRepository,
            IRepository<RecentGroup> recentGroupRepository,
            IForegroundTrackerService foregroundTrackerService,
            IFeatureService featureService,
            IGroupSummaryRepository groupSummaryRepository,
            IRideRecordingService rideRecordingService,
            IThreadInvocationHelper threadHelper)
        {
            positionCache = new Cache<TimeStampedPosition>(MaxPositionCacheSize);
            this.userRepository = userRepository;
            this.configService = configService;
            this.featureService = featureService;
            this.locationService = locationService;
            this.deviceInformationService = deviceInformationService;
            this.authStateService = authStateService;
            this.groupRideServiceClient = groupRideServiceClient;
            this.eventHub = eventHub;
            this.groupRideDeviceProfileRepository = groupRideDeviceProfileRepository;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.localNotificationService = localNotificationService;
            this.groupMessageRepository = groupMessageRepository;
            this.recentGroupRepository = recentGroupRepository;
            this.groupSummaryRepository = groupSummaryRepository;
			this.foregroundTrackerService = foregroundTrackerService;
			this.rideRecordingService = rideRecordingService;
			// The regulator gets a back reference to this service. Its Start and Stop are driven
			// from StartGroupRide and StopGroupRide.
			groupRideUpdateRegulator.GroupRideService = this;
			this.threadHelper = threadHelper;

			groupRideRegulator = groupRideUpdateRegulator;

            //Configure, but do not start unless enabled
			Initialize().Forget();

            // VIN responses supply the vehicle id that GetUpdate attaches to its posts.
            this.eventHub.SubscribeOnUiThread<TextProtocolMessage>(msg =>
            {
                if (msg.MsgType == MessageType.Vin)
                {
                    vehicleDeviceId = msg.Response;
                }
            });

            // Clearing the id on disconnect means later posts carry no vehicle id until a new VIN
            // arrives.
            this.eventHub.SubscribeOnUiThread<IVIBluetoothMessage>(msg =>
            {
                if (msg.EventType == BluetoothEventType.Disconnect)
                {
                    vehicleDeviceId = null;
                }
            });
        }

        public Func<bool> IsGroupRideVisibleFunction
        {
            get => isGroupRideVisibleFunction;
            protected set
            {
                // Delegates are compared with Equals, so assigning an equal delegate again raises
                // no change notification.
                if (Equals(IsGroupRideVisibleFunction, value))
                {
                    return;
                }

                isGroupRideVisibleFunction = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Latest status for this rider, including NearbyRiders. The first reply replaces it
        /// outright, later replies are merged into it through UpdateStatus, and StopGroupRide sets
        /// it to null.
        /// </summary>
        public GroupRideStatus ActiveUpdate
        {
            get => activeUpdate;
            private set
            {
                if (Equals(activeUpdate, value))
                {
                    return;
                }

                activeUpdate = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null until StartGroupRide loads it from the user record. FollowLeader, UnfollowLeader
        /// and UpdateLeaderStatus all act on this same object.
        /// </summary>
        public GroupRideLeaderStatus Leader
        {
            get => leader;
            private set
            {
                if (Equals(leader, value))
                {
                    return;
                }

                leader = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raised by UnfollowLeader only when its leaderDisabledGroupRide flag is set, and it
        /// carries the id of the leader that was just cleared.
        /// </summary>
        public event UnfollowLeader UnfollowLeaderBecauseLeaderDisabledGroupRideEvent;

        public Group ActiveGroup
        {
            get => activeGroup;
            private set
            {
                if (Equals(activeGroup, value))
                {
                    return;
                }

                activeGroup = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when any stored group summary has a device sharing location, across all groups
        /// rather than just the active one. GetUpdate treats Enabled without sharing as lurking.
        /// </summary>
        public bool IsSharingLocationWithGroup
        {
            get => isSharingLocationWithGroup;
            private set
            {
                if (isSharingLocationWithGroup == value)
                {
                    return;
                }

                isSharingLocationWithGroup = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the persisted IsTrackerOn flag. Initialize copies it from configuration, and
        /// start and stop set both this value and the persisted flag.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            protected set
            {
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                RaisePropertyChanged();
            }
        }

        public bool HelpAlertActivated
        {
            get => helpActivationStatus;
            private set
            {
                if (helpActivationStatus == value)
                {
                    return;
                }

                helpActivationStatus = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The public setter lets callers re-arm the first-call suppression in
        /// ShowLocalNotification.
        /// </summary>
        public bool IsFirstCalled
        {
            get
            {
                return isFirstCalled;
            }
            set
            {
                if (isFirstCalled == value)
                    return;

                isFirstCalled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Mutates and returns the same status object. It always records the on/off flag, and
        /// copies coordinate, speed and heading only when the location update has a coordinate. A
        /// null status yields null.
        /// </summary>
        public static GroupRideStatus UpdateGroupRideStatus(GroupRideStatus previousUpdate,
            GroupRideLeaderStatus leader, LocationUpdateMessage locationUpdate, bool isGroupRideEnabled)
        {
            if (previousUpdate is null)
            {
                return null;
            }

            previousUpdate.IsGroupRideOn = isGroupRideEnabled;

            if (!(locationUpdate is null))
            {
                if (locationUpdate.GeoCoordinate.HasValue)
                {
                    previousUpdate.GeoCoordinate = locationUpdate.GeoCoordinate.Value;
                    // Missing speed becomes 0 km/h. Missing heading falls back to a fixed 77
                    // degrees, not to 0.
                    previousUpdate.Speed = locationUpdate.Speed.HasValue ? locationUpdate.Speed.Value : Speed.InKilometersPerHour(0f);
                    previousUpdate.Heading = locationUpdate.HasHeading ? locationUpdate.Heading.Value : Angle.InDegrees(77f);
                }
            }

            return previousUpdate;
        }

        /// <summary>
        /// Marks IsYou on the members whose DeviceId equals deviceId and clears it on all others.
        /// Members that are not actively reporting are recolored gray, while reporting members keep
        /// their color. A null or empty list, or a blank id, leaves the members untouched.
        /// </summary>
        public static void UpdateGroupMembers(List<GroupMember> members, string deviceId)
        {
            if (members is null || !members.Any() || string.IsNullOrEmpty(deviceId) || string.IsNullOrWhiteSpace(deviceId))
            {
                return;
            }

            for (var i = 0; i < members.Count(); i++)
            {
                var member = members[i];
                if (member.DeviceId == deviceId)
                {
                    member.IsYou = true;
                }
                else
                {
                    member.IsYou = false;
                }

                if (member.IsActivelyReporting == false)
                {
                    member.Color = EntityColor.Gray;
                }
            }
        }

        /// <summary>
        /// Returns the first nearby rider that the leader status recognizes. It returns null when
        /// there is no status, no rider list or no match.
        /// </summary>
        public static GroupRideStatus GetLeader(GroupRideStatus groupRideStatus, GroupRideLeaderStatus leaderStatus)
        {
            if (groupRideStatus is null || groupRideStatus.NearbyRiders is null)
            {
                return null;
            }

            return groupRideStatus.NearbyRiders.FirstOrDefault(t => t.IsLeader(leaderStatus));
        }

        /// <summary>
        /// The timer fires every 4000 ms but is created stopped, as a System.Timers.Timer is by
        /// default. The caller must start and dispose it.
        /// </summary>
        public static System.Timers.Timer CreateGroupRideTimer(ElapsedEventHandler callback)
        {
            if (callback is null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            var timer = new System.Timers.Timer(GroupRideInterval.TotalMilliseconds);
            timer.Elapsed += callback;
            return timer;
        }


        /// <summary>
        /// Turns tracking on. It stores the visibility function, checks recording availability when
        /// tracking is not already enabled, loads the user and leader, persists IsTrackerOn, starts
        /// the regulator for the ORV build, and requests notification permission when group
        /// messaging is on.
        /// </summary>
        public virtual async Task StartGroupRide(Func<bool> isGroupRideVisible)
        {
            var isVisibleFunctionLocked = false;
            var isStatusLocked = false;

            try
            {
                // WaitAsync reports whether the lock was taken. The finally block releases only
                // the locks actually held, including on the early returns below.
                isVisibleFunctionLocked = await isGroupRideVisibleFunctionMutex.WaitAsync();
                IsGroupRideVisibleFunction = isGroupRideVisible;

                // The status lock is taken second and held for the rest of the method, so a
                // concurrent StopGroupRide waits until start-up finishes.
                isStatusLocked = await groupRideStatusMutex.WaitAsync();
                if (!Enabled)
                {
                    try
                    {
                        // Skipped when tracking is already enabled, so a repeated start does not
                        // re-check recording.
                        await this.rideRecordingService.EnsureRecordingAvailable().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // A UserReadyException is rethrown and reaches the outer catch, where it
                        // is logged. Any other failure here ends the start quietly with Enabled
                        // unchanged.
                        if (e is UserReadyException userReadyEx)
                        {
                            throw userReadyEx;
                        }
                        return;
                    }
                }

                if (this.userRepository is null)
                {
                    return;
                }

                // Without a stored user nothing is enabled: the method returns, and the finally
                // block releases both locks.
                this.lastUserState = await this.userRepository.Get();

                if (this.lastUserState is null)
                {
                    return;
                }

                this.lastEmail = this.authStateService.CurrentAuthenticatedUser?.Profile?.Email;
                this.Leader = this.lastUserState.TrackerFollowing;

                UsageLoggerService.Log(nameof(StartGroupRide));

                this.configService.ApplyChanges(configuration =>
                {
                    configuration.IsTrackerOn = true;
                });
                this.Enabled = true;

                // The regulator starts only for the ORV app build.
                if (AppConfig.AppSku == AppSku.ORV && (groupRideRegulator != null))
                {
                    this.groupRideRegulator.Start();
                }

                if (featureService.IsGroupMessagingEnabled())
                {
                    if (this.notificationService == null)
                    {
                        this.notificationService = AppIoC.Resolve<INotificationService>();
                    }

                    await notificationService.ConfirmAndRequestDevicePermissionAsync(false);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Error starting group ride tracking -- GroupRideServiceBase.StartGroupRide");
            }
            finally
            {
                if (isVisibleFunctionLocked)
                {
                    isGroupRideVisibleFunctionMutex.Release();
                }
                if (isStatusLocked)
                {
                    groupRideStatusMutex.Release();
                }
            }
        }

        /// <summary>
        /// Reverses StartGroupRide under the status lock. It clears the leader, drops the active
        /// group, persists IsTrackerOn as false, clears ActiveUpdate, stops the regulator,
        /// publishes an empty map status and empties the position cache, then deletes this device's
        /// status on the server.
        /// </summary>
        public virtual async Task StopGroupRide()
        {
            UsageLoggerService.Log(nameof(StopGroupRide));
            var isLocked = false;

            try
            {
                isLocked = await groupRideStatusMutex.WaitAsync();

                // Called without the leaderDisabledGroupRide flag, so the unfollow event is not
                // raised from here.
                UnfollowLeader();

                await SetActiveGroup(null, false);

                this.configService.ApplyChanges(configuration =>
                {
                    configuration.IsTrackerOn = false;
                });
                this.Enabled = false;

                if (this.groupRideRegulator != null)
                {
                    this.ActiveUpdate = null;
                    this.groupRideRegulator.Stop();

                    ClearGroupRideMapEntities();
                    this.positionCache.Clear();
                }

                var deviceId = await this.GetDeviceId();
                // Runs last, so local state is already cleared even when the delete fails. Network
                // failures are not logged; other failures are logged as warnings.
                await groupRideServiceClient.DeleteStatus(deviceId);
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Warn(e, "Could not delete group ride status -- GroupRideServiceBase.StopGroupRide");
                }
            }
            finally
            {
                if (isLocked)
                {
                    groupRideStatusMutex.Release();
                }
            }
        }

        /// <summary>
        /// Sets the in-memory and persisted active group, and null clears both. It then recomputes
        /// IsSharingLocationWithGroup without waiting, so the sharing flag may change after this
        /// method returns.
        /// </summary>
        public Task SetActiveGroup(Group group, bool isSharingLocation)
        {
            this.ActiveGroup = group;

            this.configService.ApplyChanges(configuration =>
            {
                configuration.ActiveGroup = group;
            });
            SetSharingLocationWithGroup().Forget();

            return Task.CompletedTask;
        }

        public async Task SetSharingLocationWithGroup()
        {
            var allActiveGroups = await this.groupSummaryRepository.GetAll();
            // A sharing device in any stored group summary counts. An empty repository gives
            // false.
            var hasActiveSharing = allActiveGroups.Any(gs => gs.Devices.Any(d => d.IsSharing));
            this.IsSharingLocationWithGroup = hasActiveSharing;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<Group>> GetGroups(Distance searchRadius, int? minutesSinceLastActive = null)
        {
            var groupList = new List<Group>();

            try
            {
                // Searches around the current location. Any failure is logged and yields an empty
                // list rather than an exception.
                var currentPosition = locationService.GetCurrentLocation();
                var result = await groupRideServiceClient.GetGroups(currentPosition, (double)searchRadius, minutesSinceLastActive);

                groupList = new List<Group>(result);
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to retrieve groups - returning empty collection: {e.Message}");
            }

            return groupList;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<GroupMember>> GetGroupMembers(string groupId)
        {
            var groupList = new List<GroupMember>();
            if (string.IsNullOrWhiteSpace(groupId))
            {
                return groupList;
            }

            // An id that is blank or not a GUID returns an empty list without calling the server.
            if (!Guid.TryParse(groupId, out var groupGuid))
            {
                return groupList;
            }

            try
            {
                var result = await groupRideServiceClient.GetGroup(groupGuid);
                groupList = new List<GroupMember>(result);
                var deviceId = await this.GetDeviceId();

                // Flags this device's own entry and grays out inactive members before the list is
                // returned.
                UpdateGroupMembers(groupList, deviceId);

            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to get group members.  " + e.Message);
            }

            return groupList;
        }

        /// <inheritdoc/>
        public async Task<JoinGroupResult> JoinGroup(Group group, string passcode)
        {
            if (group is null)
            {
                return JoinGroupResult.Error;
            }

            // A private group needs a non-blank passcode. A public group is sent with whatever
            // passcode was given.
            if (group.IsPrivate && string.IsNullOrWhiteSpace(passcode))
            {
                return JoinGroupResult.InvalidPasscode;
            }

            try
            {
                group.Passcode = passcode;
                var result = await groupRideServiceClient.JoinGroup(group);

                // A successful join makes the group active and starts tracking with visibility
                // forced to true. Any other result returns without touching local state.
                if (result == JoinGroupResult.Joined)
                {
                    await this.SetActiveGroup(group, true);
                    await this.StartGroupRide(() => true);
                }

                return result;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to join group.  " + e.Message);
            }

            return JoinGroupResult.Error;
        }

        /// <inheritdoc/>
        public async Task<bool> LeaveGroup(Group group)
        {
            if (group is null)
            {
                return false;
            }

            try
            {
                // Riders who share no remaining group are pruned from the local status before the
                // server call, so the pruning stays even if leaving fails. The local summary below
                // is deleted only after the server confirms.
                this.ActiveUpdate?.RemoveRidersWithoutIntersectingGroups(group);
                var didLeaveGroup = await groupRideServiceClient.LeaveGroup(group);

                if (didLeaveGroup)
                {
                    await this.groupSummaryRepository.Delete(group.Id.ToString());
                }

                return didLeaveGroup;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to leave group.  " + e.Message);
            }

            return false;
        }

        /// <inheritdoc/>
        public async Task<CreateGroupResult> CreateGroup(Group group, CancellationTokenSource token = null)
        {
            if (group is null)
            {
                return CreateGroupResult.Error;
            }

            try
            {
                var creationResult = await groupRideServiceClient.CreateGroup(group, token);

                // After creation the creator joins with the group's own passcode. The join result
                // is not passed on; the caller sees only the creation result.
                if (creationResult == CreateGroupResult.Created)
                {
                    await this.JoinGroup(group, group.Passcode);
                }

                return creationResult;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to create group.  " + e.Message);
            }

            return CreateGroupResult.Error;
        }

        /// <inheritdoc/>
        public GroupRideStatus GetNearbyRiderInfo(string riderId)
        {
            if (string.IsNullOrWhiteSpace(riderId) || this.ActiveUpdate is null)
            {
                return null;
            }

            try
            {
                foreach (var rider in this.ActiveUpdate.NearbyRiders)
                {
                    // Matching is by substring: a rider matches when riderId occurs inside its
                    // GuidKey or inside the text form of its Guid. For example, the first eight
                    // characters of a rider's Guid match that rider, and the first match in list
                    // order wins.
                    if (!rider.GuidKey.Contains(riderId) && !rider.Guid.ToString().Contains(riderId))
                        continue;

                    return rider;
                }

                // When no nearby rider matches, this device's own status is checked last.
                if (this.ActiveUpdate.GuidKey.Contains(riderId))
                {
                    return this.ActiveUpdate;
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve nearby rider information.  " + e.Message);
            }

            return null;
        }

        /// <inheritdoc/>
		public Task Update(bool isGroupRideVisible)
		{
			// Ensure we're on the background thread
			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				try
				{
					// Without a valid current location no post is made, and no message
					// notifications are shown.
					if (!this.locationService.HasValidCurrentLocation())
						return;

					// A true result means the status was replaced by the first reply or changed by
					// the merge. The map is then sent the new ActiveUpdate.
					if (await this.GetUpdate(isGroupRideVisible))
					{
						// Force a relay on the next chance we get!
						this.eventHub.Publish(new TrackerUpdateMessage(this.ActiveUpdate, false));
					}

					if (this.ActiveUpdate?.UpdatedMessageRooms?.Any() == true)
					{
						this.eventHub.Publish(new TrackerGroupRoomUpdateMessage(this.ActiveUpdate.UpdatedMessageRooms));
						// Notifications are raised on the main thread and are not awaited. The
						// first call ever made is suppressed by IsFirstCalled.
						threadHelper.InvokeOnMainThreadAsync(() => ShowLocalNotification()).Forget();
					}

					if (this.ActiveUpdate?.UpdatedAlertMessageRooms?.Any() == true)
					{
						this.eventHub.Publish(new TrackerGroupAlertMessage(this.ActiveUpdate.UpdatedAlertMessageRooms));
					}
				}
				catch (Exception e)
				{
					this.Log().Warn(e, "Failed to update group ride: " + e.Message);
				}
			}).Forget();
			// Completes at once while the work above runs detached on a background thread. Callers
			// cannot await the post or see its errors, which are logged inside.
			return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public async Task<GroupRideStatus> GetLocalUpdate()
        {
            // Builds a fresh status from the reloaded user and profile and stamps the current
            // location, without posting anything. It returns null when no user is stored, and an
            // empty status if any step throws.
            try
            {
                this.lastUserState = await this.userRepository.Get();

                var tracker = await this.GetTracker();

                if (tracker != null)
                    tracker.GeoCoordinate = new GeoCoordinate(this.locationService.GetCurrentLocation());

                return tracker;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve local update.  " + e.Message);
            }

            return GroupRideStatus.Empty();
        }

        /// <inheritdoc/>
        public void FollowLeader(GroupRideStatus status)
        {
            if (status is null)
            {
                return;
            }

            // Stores the chosen rider's Guid as the leader id on the existing leader object.
            // Nothing is posted until the next update.
            this.Leader.SetNewLeader(status.Guid.ToString());
        }

        /// <inheritdoc/>
        public void UnfollowLeader(bool leaderDisabledGroupRide = false)
        {
            // Captured before clearing so the event can report who was unfollowed. It stays empty
            // when there was no leader.
            var previousLeaderId = string.Empty;
            if (this.Leader != null)
            {
                previousLeaderId = this.Leader.LeaderId;
                this.Leader.ClearLeader();
            }

            // Published even when no leader was set, so listeners always learn that following
            // ended.
            this.eventHub.Publish(new FollowingChangedMessage
            {
                Following = null
            });

            if (leaderDisabledGroupRide && UnfollowLeaderBecauseLeaderDisabledGroupRideEvent != null)
                UnfollowLeaderBecauseLeaderDisabledGroupRideEvent(previousLeaderId);
        }

        /// <inheritdoc/>
        public async Task<JoinedGroupStatusMessage> AcceptGroupInvite()
        {
            try
            {
                // Uses the invite stored by CreateGroupInvite. Both pending values must be
                // present, or the result is UnableToJoin without a server call.
                var config = this.configService.CurrentConfiguration;
                var inviteCode = config.PendingTrackerInviteCode;
                var groupId = config.PendingTrackerGroupToJoin;

                if (!inviteCode.HasValue || !groupId.HasValue)
                {
                    return new JoinedGroupStatusMessage(string.Empty, GroupRideInviteAcceptanceStatus.UnableToJoin);
                }

                var joined = await groupRideServiceClient.JoinGroupByInvitation(groupId.Value, inviteCode.Value);

                Group newGroup = null;

                try
                {
                    // Group details are fetched separately, and a failure here does not undo the
                    // join. Network errors are not logged.
                    newGroup = await groupRideServiceClient.GetGroupInformation(groupId.Value);
                }
                catch (Exception ex)
                {
                    if (!ex.IsNetworkException())
                    {
                        this.Log().Warn(ex, "Unable to get group -- GroupRideService.AcceptGroupInvite");
                    }
                }

                HttpStatusCode statusCode;
                if (joined)
                {
                    // The status code only selects the message in BuildGroupJoinedMessage. If the
                    // group details could not be loaded, the join still reports success but does
                    // not activate the group or start tracking.
                    statusCode = HttpStatusCode.NoContent;

                    if (newGroup != null)
                    {
                        await this.SetActiveGroup(newGroup, true);
                        await this.StartGroupRide(() => true);
                    }
                }
                else
                {
                    statusCode = HttpStatusCode.NotFound;
                }

                var builtGroupJoinedMsg = BuildGroupJoinedMessage(newGroup, statusCode);

                // Pending values are reset to Guid.Empty only on this path. If any call above
                // throws, they stay stored and an empty message is returned.
                if (inviteCode != Guid.Empty && groupId != Guid.Empty)
                {
                    this.configService.ApplyChanges(c =>
                    {
                        c.PendingTrackerInviteCode = Guid.Empty;
                        c.PendingTrackerGroupToJoin = Guid.Empty;
                    });
                }

                return builtGroupJoinedMsg;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to accept group invite.  " + e.Message);
            }

            return JoinedGroupStatusMessage.Empty();
        }

        /// <inheritdoc/>
        public void CreateGroupInvite(Guid? inviteCode, Guid? groupId)
        {
            // A null argument compares unequal to Guid.Empty and is therefore stored;
            // AcceptGroupInvite later treats it as missing. If either value equals Guid.Empty,
            // nothing is written.
            if (inviteCode != Guid.Empty && groupId != Guid.Empty)
            {
                this.configService.ApplyChanges(c =>
                {
                    c.PendingTrackerInviteCode = inviteCode;
                    c.PendingTrackerGroupToJoin = groupId;
                });
            }
        }

        /// <summary>
        /// Builds this rider's identity status. It loads the user when none is cached and returns
        /// null when there is none.
        /// </summary>
        public async Task<GroupRideStatus> GetTracker()
        {
            if (this.lastUserState is null)
            {
                this.lastUserState = await this.userRepository.Get();
            }

            if (this.lastUserState is null)
            {
                return null;
            }

            // The timestamp is taken now. Speed and heading start at zero until
            // UpdateGroupRideStatus copies them from a location update.
            var update = new GroupRideStatus
            {
                // Update the status timestamp
                LocationTimestamp = SyncTime.UtcNow,
                // Disable this until we get a location update
                Speed = Speed.InKilometersPerHour(0),
                Heading = Angle.InDegrees(0),
                Guid = this.lastUserState.Guid,
                Email = this.lastEmail,
            };

            // If a profile lookup fails, the failure is logged and the status is still returned
            // with only identity and timestamp.
            try
            {
                // The local profile for this device id takes priority. The remote rider profile is
                // used only when no local profile exists.
                var deviceProfile = await this.groupRideDeviceProfileRepository.Get(await GetDeviceId());
                if (deviceProfile != null)
                {
                    update.Color = deviceProfile.Color;
                    update.Phone = deviceProfile.PhoneNumber;
                    update.Handle = deviceProfile.Handle;
                }
                else
                {
                    var riderProfile = await this.riderProfileServiceClient.GetRiderProfile();
                    if (riderProfile != null)
                    {
                        update.Color = riderProfile.RiderColor;
                        update.Handle = riderProfile.Nickname;
                        update.Phone = riderProfile.PhoneNumber;
                    }
                }

            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retreive tracker.  " + e.Message);
            }

            return update;
        }

        /// <inheritdoc/>
        public async Task<bool> IsHelpAlertActivated()
        {
            // Reads the persisted IsHelpActivated flag. SendHelpAlert writes the same key.
            return (await configService.GetPersistedProperty<bool>("IsHelpActivated")).Value;
        }

        /// <inheritdoc/>
        public async Task<bool> SendGroupMessage(GroupMessage groupMessage)
        {
            // The device id is added to the outgoing message. Any send failure yields false
            // without logging.
            var dto = groupMessage.ToNewGroupMessageDto();
            dto.DeviceId = await this.GetDeviceId();
            try
            {
                await this.groupRideServiceClient.SendGroupMessage(dto);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public async Task<bool> SendHelpAlert(bool isActive)
        {
            (await configService.GetPersistedProperty<bool>("IsHelpActivated")).Value = isActive;
            // Posts at once with visibility true rather than waiting for the next Update call, and
            // returns whether the merged status changed.
            return await this.GetUpdate(true);
        }

        /// <summary>
        /// Shows one local notification for each undelivered message received from others, oldest
        /// first by SentAtSeed, then writes each shown message back to the repository. Without
        /// explicit rooms, it uses the rooms in ActiveUpdate that have new messages and belong to a
        /// group with a sharing device. Errors are logged, not thrown.
        /// </summary>
        public async Task ShowLocalNotification(List <GroupMessageRoom> fromRooms = null)
        {
            // The first call after construction only clears the flag, and nothing it was given is
            // shown.
            if (IsFirstCalled)
            {
                IsFirstCalled = false;
                return;
            }

            try
            {
                if (fromRooms == null)
                {
                    var allActiveGroupdId = await this.GetActiveSharingGroup();
                    fromRooms = new List<GroupMessageRoom>();
                    fromRooms = ActiveUpdate?.UpdatedMessageRooms?
                        .Where(a=>allActiveGroupdId.Contains(a.GroupId))
                        .Where(a => a.LastReceivedMessages.Any()).ToList();
                }

                foreach (var item in fromRooms.Where(a => a.LastReceivedMessages.Any()))
                {
                    var messages = item.LastReceivedMessages
                        .Where(a => !a.SentByMe && !a.IsDelivered)
                        .OrderBy(a=>a.SentAtSeed);
                    foreach (var message in messages)
                    {
                        if (message == null)
                        {
                            continue;
                        }

                        // The parameters carry the room's group id plus fixed type and group-name
                        // tags with each notification.
                        var parameters = new Dictionary<string, string>
                        {
                            {"DataId", item.GroupId.ToString() },
                            { "DataIdType", "GroupRideMessaging" },
                            {"NotificationGroupName", "GroupMessage" }
                        };
                        // Message segments are joined with single spaces. A null segment list
                        // gives empty text.
                        var content = string.Join(" ", message.MessageSegments ?? new List<string>());
                        this.localNotificationService.Show(
                            message.LocalSenderHandle,
                            content,
                            "com.rensaren.ridecommand.groupride.messaging",
                             parameters
                            );
                        await groupMessageRepository.Update(message);
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, $"[GroupRideServiceBase] Unable to show group ride local notification");
            }
        }

        /// <inheritdoc/>
        public Task<IEnumerable<RecentGroup>> GetLocalRecentGroups(bool includeSoftDeleted = false)
        {
            return this.recentGroupRepository.GetAll(includeSoftDeleted);
        }

        /// <inheritdoc/>
        public Task SaveRecentGroup(RecentGroup recentViewedGroup)
        {
            return this.recentGroupRepository.Upsert(recentViewedGroup);
        }

        /// <inheritdoc />
        public Task DeleteRecentGroup(RecentGroup recentViewedGroup, bool softDelete = false)
        {
            // Deletes by GuidKey and passes softDelete through to the repository.
            return this.recentGroupRepository.Delete(recentViewedGroup.GuidKey, softDelete);
        }

        /// <inheritdoc/>
        public async Task<RecentGroup> GetRecentGroup(Guid groupId)
        {
            var recentGroups = await this.recentGroupRepository.GetAll();
            // Matches on the wrapped group's Id. It returns null when nothing matches or when the
            // repository returns null.
            return recentGroups?.FirstOrDefault(c => c.RecentViewedGroup.Id == groupId);
        }

        /// <inheritdoc/>
        public Task UpdateDeviceSharing(IEnumerable<GroupSummaryDevice> devices)
        {
            // Each summary device is converted to its DTO by a deferred LINQ projection as the
            // client enumerates the sequence.
            return this.groupRideServiceClient.UpdateDeviceSharing(devices.Select(d => d.ToDto()));
        }

        /// <inheritdoc/>
        public async Task<GroupMessageRoom> GetGroupMessages(Guid groupId)
        {
            // Returns null when the fetch fails, and the failure is logged with the group id.
            var deviceId = await this.GetDeviceId();
            GroupMessageRoom messageRoom = null;
            try
            {
                messageRoom = await this.groupRideServiceClient.GetGroupMessages(groupId, deviceId);
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get group '{groupId}' messages: {e.Message}");
            }

            return messageRoom;
        }

        public async Task<List<GroupMessageRoom>> GetAllGroupMessages()
        {
            var resultLits = new List<GroupMessageRoom>();
            try
            {
                var deviceId = await this.GetDeviceId();
                // Rooms are passed straight to ShowLocalNotification, so this path skips the
                // sharing-group filter used when no rooms are given.
                resultLits = await this.groupRideServiceClient.GetAllGroupMessages(deviceId);
                if (resultLits.Any())
                {
                    await this.ShowLocalNotification(resultLits);
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get all group messages: {e.Message}");
            }

            return resultLits;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<Guid>> GetActiveSharingGroup()
        {
            var groupSummaries = await this.groupSummaryRepository.GetAll();

            // Returns the ids of groups where at least one device is sharing, or null if the
            // repository returns null.
            return groupSummaries?.Where(g => g.Devices.Any(d => d.IsSharing))?.Select(f => f.Guid);
        }

        /// <summary>
        /// Retrieves all group ride status updates since the last one
        /// </summary>
        /// <returns>true if it was a successful update; false otherwise</returns>
        private async Task<bool> GetUpdate(bool isGroupRideVisible)
        {
            // Lurking means tracking is on but this device shares no location. A lurking device
            // posts an empty status with no leader, positions or coordinate, and only when an
            // active group is set.
            var isLurking = Enabled && !IsSharingLocationWithGroup;

            // In the background, a lurking device stops group ride altogether and reports no
            // update. A sharing device keeps posting, but the visibility flag is forced off.
            if (foregroundTrackerService.IsAppBackgrounded)
            {
                if (isLurking)
                {
                    await StopGroupRide();
                    return false;
                }
                isGroupRideVisible = false;
            }

            var now = SyncTime.UtcNow;
            // With no ActiveUpdate yet, the reply replaces ActiveUpdate outright. After that, each
            // reply is merged into the existing status.
            var riderDelta = this.ActiveUpdate != null;

            var groupRideUpdate = !isLurking
                ? UpdateGroupRideStatus(await GetTracker(), this.Leader, this.locationService.BestPositionUpdate, this.Enabled)
                : UpdateGroupRideStatus(new GroupRideStatus(), this.Leader, null, true);
            var ownsRequest = false;

            try
            {
                // A post is already running. A sharing device queues its position in the cache for
                // the next post, and this call reports no update.
                if (requestInProgress)
                {
                    if (!isLurking)
                    {
                        this.positionCache.Add(new TimeStampedPosition(
                            groupRideUpdate.GeoCoordinate.Latitude,
                            groupRideUpdate.GeoCoordinate.Longitude,
                            groupRideUpdate.LocationTimestamp.Value));
                    }

                    return false;
                }

                requestInProgress = true;
                ownsRequest = true;

                // Snapshot of the queued positions. Items added while the post runs are not in it
                // and stay queued.
                var sendList = this.positionCache.SafeCopyList();
                var deviceId = await this.GetDeviceId();
                var deviceType = this.deviceInformationService.GetDeviceType();

                var allActiveGroupdId = await this.GetActiveSharingGroup();

                // When lurking with no active group, nothing is posted and the locally built empty
                // status becomes the result.
                var result = groupRideUpdate;

                if (!isLurking)
                {
                    result = await groupRideServiceClient.PostStatus(
                        riderDelta,
                        groupRideUpdate,
                        this.Leader,
                        sendList.ToPositions(),
                        deviceId,
                        deviceType,
                        this.vehicleDeviceId,
                        modifiedAfter,
                        this.Leader?.GetLastLeaderUpdateTime(),
                        false,
                        allActiveGroupdId.ToList());
                }
                else if (ActiveGroup != null)
                {
                    // The last boolean is true when group ride is not visible. The sharing post
                    // above always sends false there.
                    result = await groupRideServiceClient.PostStatus(
                        riderDelta,
                        groupRideUpdate,
                        null,
                        null,
                        deviceId,
                        deviceType,
                        this.vehicleDeviceId,
                        modifiedAfter,
                        null,
                        !isGroupRideVisible,
                        allActiveGroupdId.ToList());
                }

                requestInProgress = false;

                // Only the snapshotted positions are removed, and only after a successful post.
                foreach (var item in sendList)
                {
                    this.positionCache.SafeRemoveItemFromList(item);
                }

                // now was read before the post, so a server change made during the request still
                // falls after the bound next time. For example, a post starting at t=100 s and
                // answered at t=102 s sets the bound to 100 s.
                modifiedAfter = now;

                if (!riderDelta || this.ActiveUpdate is null)
                {
                    this.ActiveUpdate = result;
                    return true;
                }

                // The merge result decides the return value. The leader line is refreshed from the
                // merged riders either way.
                var statusUpdated = this.ActiveUpdate.UpdateStatus(result);
                UpdateLeaderStatus(this.ActiveUpdate);
                return statusUpdated;
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Warn(e, "Could not POST group ride status -- GroupRideServiceBase.GetUpdate");
                }

                // On failure, a sharing device queues its current position so it goes out with the
                // next successful post. Lurking devices queue nothing.
                if (!isLurking)
                {
                    this.positionCache.Add(new TimeStampedPosition(
                        groupRideUpdate.GeoCoordinate.Latitude,
                        groupRideUpdate.GeoCoordinate.Longitude,
                        groupRideUpdate.LocationTimestamp.Value));
                }
            }
            finally
            {
                // This clears the flag on every exit of the call that set it, including
                // exceptions, so a failed post cannot block all later updates.
                if (ownsRequest)
                {
                    requestInProgress = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads tracker state from configuration. The first call, from the constructor, also
        /// subscribes to configuration changes, so each later change reruns this method with
        /// isFromChange true and the subscription is made only once.
        /// </summary>
        private async Task Initialize(bool isFromChange = false)
        {
            if (!isFromChange)
            {
                this.configService.OnCurrentConfigurationChanged += (sender, configuration) =>
                {
                    Initialize(isFromChange: true).Forget();
                };
            }

            var config = this.configService.CurrentConfiguration;
            if (config != null)
            {
                this.Enabled = config.IsTrackerOn;
                var group = config.ActiveGroup;
                var isSharingLocation = false;

                // The active group is restored only while tracking is on.
                if (group != null && this.Enabled)
                {
                    var summary = await this.groupSummaryRepository.Get(group.Id.ToString());
                    var deviceId = await this.GetDeviceId();
                    var summaryDevice = summary?.Devices?.FirstOrDefault(d => d.DeviceId == deviceId);

                    if (summaryDevice != null)
                    {
                        isSharingLocation = summaryDevice.IsSharing;
                    }

                    await this.SetActiveGroup(group, isSharingLocation);
                }

                // Recomputed here too, so the flag is set even when no active group is restored.
                await this.SetSharingLocationWithGroup();
            }
            else
            {
                // Without configuration, tracking stays off. The change handler attached above
                // reruns this method on the next configuration change.
                this.Enabled = false;
                this.Log().Warn("[APPSTART] Error initializing GroupRideServiceBase, CurrentConfiguration is null - event handler to ConfigurationService is attached.");
            }

            try
            {
                // An enabled state found in configuration restarts tracking with visibility forced
                // to true.
                if (Enabled)
                {
                    await this.StartGroupRide(() => true);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "[APPSTART] Error initializing GroupRideServiceBase, failed to start the group ride platform service.");
            }

            // Reports the final state for start-up diagnostics.
            System.Console.WriteLine($"[APPSTART] GroupRideService initialization has completed.  Enabled='{this.Enabled}' ActiveGroup='{this.ActiveGroup?.Name}'  IsSharingLocationWithGroup='{this.IsSharingLocationWithGroup}'");
        }

        private JoinedGroupStatusMessage BuildGroupJoinedMessage(Group group, HttpStatusCode statusCode)
        {
            // A missing group falls back to the word group in the message.
            var groupName = group is null ? "group" : group.Name;
            JoinedGroupStatusMessage joinedGroupStatus;

            // NoContent means joined. Any other code gives an empty UnableToJoin message.
            if (statusCode == HttpStatusCode.NoContent)
            {
                joinedGroupStatus = new JoinedGroupStatusMessage(
                    "Congratulations! You have joined the " + groupName + "!",
                    GroupRideInviteAcceptanceStatus.NewlyJoined);
            }
            else
            {
                joinedGroupStatus = new JoinedGroupStatusMessage(String.Empty, GroupRideInviteAcceptanceStatus.UnableToJoin);
            }

            return joinedGroupStatus;
        }

        /// <summary>
        /// Instructs the map to clear GR's tracker pin, follow leader line, and all nearby rider pins
        /// </summary>
        private void ClearGroupRideMapEntities()
        {
            eventHub.Publish(new TrackerUpdateMessage(new GroupRideStatus(), true));
        }

        /// <summary>
        /// Finds the leader among the merged nearby riders and, when it has a breadcrumb, updates
        /// the follow line and filter against this device's current location stamped now. No leader
        /// or no breadcrumb leaves the line unchanged.
        /// </summary>
        private void UpdateLeaderStatus(GroupRideStatus groupRideStatus)
        {
            GroupRideStatus leaderTracker = null;

            if (groupRideStatus != null && groupRideStatus.NearbyRiders != null)
            {
                leaderTracker = groupRideStatus.NearbyRiders.FirstOrDefault(t => t.IsLeader(Leader));
            }

            if (leaderTracker != null && leaderTracker.Breadcrumb != null)
            {
                Leader.UpdateLeaderLineAndFilter(
                    leaderTracker.Breadcrumb,
                    new TimedPosition(locationService.GetCurrentLocation(), SyncTime.UtcNow));
            }
        }

        /// <summary>
        /// Caches the configured device GUID as text on the first call that finds configuration.
        /// While configuration is missing, the id stays null and is retried on each call. The
        /// method completes synchronously.
        /// </summary>
        private Task<string> GetDeviceId()
        {
            if (this.deviceId is null)
            {
                this.deviceId = this.configService.CurrentConfiguration?.DeviceGuid.ToString();
            }

            return Task.FromResult(this.deviceId);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
