/*
 * Backs a group's detail screen, showing its members split into active and inactive lists and
 * letting the user join, leave, invite others, open group messaging or jump to the map.
 * OnNavigatingTo takes the group, stores its id and fills the member lists. It also records the
 * group as a recent group while the user has not joined it. While the page is shown, a loop
 * started in OnAppearing refetches members every ten seconds until OnDisappearing stops it.
 * Joining runs JoinGroup and then SetupTrackerToShowGroup, which makes the group the service's
 * active group and starts a group ride. Leaving undoes this and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Share;
using Xamarin.Essentials;
using Splat;
using System.ComponentModel;

namespace DalleVik.Portable
{
    public class TrackerGroupReadPageModel : GroupRidePageModelBase
    {
        private readonly IGroupRideDeviceService groupRideDeviceService;
        private readonly IGroupRideService groupRideService;
        private readonly IGroupRideStateService groupRideStateService;
        private readonly IExternalShareService shareService;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IRideRecordingService rideRecordingService;
        private readonly ILocationService locationService;
        private readonly IFeatureService featureService;
        private readonly IThreadInvocationHelper uIThread;
        private readonly IMainMapController mapController;
        private readonly ILocalyticsXamarinForms localytics;
        /// <summary>
        /// Pause between two member refreshes in the loop run by StartGroupMemberRegulator.
        /// </summary>
        private readonly TimeSpan groupMemberUpdateInterval = TimeSpan.FromSeconds(10);
        private CommandEx inviteOtherUsersCommand;
        private CommandEx showEditGroupPageCommand;
        private CommandEx showGroupOnMapCommand;
        private CommandEx showTrackerOnMapCommand;
        private CommandEx joinOrLeaveGroupCommand;
        private bool canInvite;
        private GroupViewModel group;
        /// <summary>
        /// The two groups are created here with their display names, so they exist before any data
        /// arrives. The constructor places both in AllTrackers.
        /// </summary>
        private GroupedMembers activeTrackers = new GroupedMembers { GroupName = StringResources.GroupRideActiveText };
        private GroupedMembers inActiveTrackers = new GroupedMembers { GroupName = StringResources.GroupRideInactiveText };
        private ObservableCollection<GroupedMembers> allTrackers;
        /// <summary>
        /// String form of the group's Id, set in OnNavigatingTo. Every UpdateGroupMembers call
        /// passes it to GetGroupMembers, so it must be set before the first refresh can return real
        /// data.
        /// </summary>
        private string currentTrackerGroupID;
        /// <summary>
        /// Cleared by OnDisappearing to end the refresh loop after its current delay.
        /// </summary>
        private bool groupMemberRegulatorRunning;
        /// <summary>
        /// Raised each time a refresh loop starts. A loop keeps running only while its own number
        /// still matches, so starting a new loop retires any older one.
        /// </summary>
        private int groupMemberRegulatorGeneration;
        private bool isRefreshingTrackers;
        private bool isJoined;
        private RecentGroup currentViewingGroup;
        private GroupMember selectedGroupMember;

        public TrackerGroupReadPageModel(IGroupRideDeviceService groupRideDeviceService,
            IExternalShareService shareService, IGroupRideService groupRideService,
            IUserDialogs dialogService,
            IEventHub eventHub, INetworkConnectivityService networkConnectivityService,
            INavigationService navigationService,
            IRiderProfileServiceClient riderProfileServiceClient, IRideRecordingService rideRecordingService,
            ILocationService locationService, IFeatureService featureService, IThreadInvocationHelper uIThread,
            IMainMapController mapController, ILocalyticsXamarinForms localytics, IGroupRideStateService groupRideStateService)
            : base(eventHub, networkConnectivityService)
        {
            CellHeaderBackground = ColorPalette.LightBackground;

            this.groupRideService = groupRideService;
            this.groupRideDeviceService = groupRideDeviceService;
            this.shareService = shareService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.navigationService = navigationService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.rideRecordingService = rideRecordingService;
            this.locationService = locationService;
            this.featureService = featureService;
            this.uIThread = uIThread;
            this.mapController = mapController;
            this.localytics = localytics;
            this.groupRideStateService = groupRideStateService;

            // AllTrackers holds the two instances that exist at construction. Clearing or
            // refilling ActiveTrackers and InActiveTrackers shows up through it, but assigning a
            // new collection to either property does not change this list.
            AllTrackers = new ObservableCollection<GroupedMembers>
            {
                ActiveTrackers,
                InActiveTrackers
            };
        }

        /// <summary>
        /// True when the current tracker group is joined.  False otherwise. This also passes checks in FeatureService.
        /// </summary>
        public bool GroupMessagingEnabled
        {
            get { return IsJoined && featureService.IsGroupMessagingEnabled(); }
        }

        /// <summary>
        /// Set only by SetInvite, which copies the group's Joined flag. It is therefore refreshed
        /// on navigation and after every member update.
        /// </summary>
        public bool CanInvite
        {
            get { return canInvite; }
        }

        public CommandEx GroupMessagingCommand
        {
            get
            {
                // A new command is built on every read of this property, unlike the cached
                // commands below.
                return new CommandEx(async () =>
                {
                    var currentGroup = groupRideService.ActiveGroup;
                    var viewMode = false;
                    // The messaging page opens in view mode unless this group is the service's
                    // current active group, for example when no group is active or another group
                    // is active.
                    if (currentGroup == null || currentGroup.Id != Group.Group.Id)
                        viewMode = true;

                    // Analytics failures are logged and swallowed so that they never stop the
                    // navigation below.
                    try
                    {
                        App.Localytics.TagEvent(AnalyticsEventTags.GroupMessaging.Viewed,
                            new System.Collections.Generic.Dictionary<string, string> { { "Origin", "Group Details" } });
                    }
                    catch
                    {
                        this.Log().Warn("Error sending localytics");
                    }

                    var parameters = new NavigationParameters();
                    parameters.Add("IsPresentedModally", true);
                    parameters.Add("ActiveGroup", Group.Group);
                    parameters.Add("IsViewMode", viewMode);
                    var navigationParameters = parameters;
                    await navigationService.NavigateToModal<GroupMessagingPageModel>(navigationParameters);
                });
            }
        }

        public CommandEx GoBackCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    await HandleDone();
                });
            }
        }

        public CommandEx ShowEditGroupPageCommand
        {
            get
            {
                return showEditGroupPageCommand ??
                    (showEditGroupPageCommand = new CommandEx(async () =>
                    {
                        await navigationService.NavigateTo<TrackerGroupEditPageModel>(Group);
                    }));
            }
        }

        public CommandEx ShowTrackerOnMapCommand
        {
            get
            {
                // Executes with the tapped GroupMember as its parameter. A null parameter only
                // pops to root, and an object of another type makes the cast throw.
                return showTrackerOnMapCommand ??
                       (showTrackerOnMapCommand = new CommandEx(async obj =>
                       {
                           // The navigation stack is popped to root before the tracker is even
                           // checked, so the page is left in every case.
                           await navigationService.PopToRootAsync();

                           var tracker = (GroupMember)obj;
                           if (tracker != null && tracker.IsFindable)
                           {
                               // A findable member with an empty Id cannot be placed on the map,
                               // so only an alert is shown. Members with an Id close the modal and
                               // are selected on the map with the TrackerDrawerViewModel type and
                               // the GroupRideStatus name as keys.
                               if (tracker.Id == Guid.Empty)
                               {
                                   await DisplayAlert(string.Empty, StringResources.GroupRideRiderInactiveMapMessage,
                                       StringResources.GroupRideRiderInactiveMapMessageDismiss);
                               }
                               else
                               {
                                   await navigationService.PopModal();
                                   await mapController.SelectOnMap(typeof(TrackerDrawerViewModel), tracker, tracker.Id.ToString(), typeof(GroupRideStatus).Name);
                               }
                           }
                       }));
            }
        }

        public CommandEx ShowGroupOnMapCommand
        {
            get
            {
                return showGroupOnMapCommand ??
                    (showGroupOnMapCommand =
                        new CommandEx(async () =>
                        {
                            localytics.TagEvent(AnalyticsEventTags.GroupRidePage.MapSelected);
                            // Publishes a StartedTrackingMessage with a null payload, so
                            // subscribers get only the signal.
                            eventHub.Publish<StartedTrackingMessage>(null);

                            // If the user is not sharing location with any group yet, this group
                            // is first made active and a ride is started. The map then has the
                            // group's members to show.
                            if (!groupRideService.IsSharingLocationWithGroup)
                                await SetupTrackerToShowGroup();

                            await navigationService.PopModal();
                            await mapController.ShowGroupOnMap();
                        }));
            }
        }

        public CommandEx InviteOtherUsersCommand
        {
            get
            {
                // Reads Group.Group.InviteUrl only when executed, so the link always comes from
                // the group current at that moment.
                var cmd = inviteOtherUsersCommand ?? (inviteOtherUsersCommand = new CommandEx(() =>
                {
                    shareService.Share(StringResources.GroupRideShareMessage,
                        Group.Group.InviteUrl);
                }));

                return cmd;
            }
        }

        public CommandEx JoinOrLeaveGroupCommand
        {
            get
            {
                return joinOrLeaveGroupCommand ??
                    (joinOrLeaveGroupCommand = new CommandEx(async () =>
                    {
                        // Without a loaded group the command does nothing.
                        if (Group?.Group == null)
                            return;

                        var group = Group.Group;
                        if (!group.Joined)
                        {
                            // A private group needs a passcode, so the passcode page is opened
                            // instead of joining here. A string handed back when navigating back
                            // to this page arrives in OnNavigatingBackTo, which calls JoinGroup
                            // with it. Public groups are joined at once, and a joined group is
                            // left.
                            if (group.IsPrivate)
                            {
                                await navigationService.NavigateToModal<EnterGroupPasscodePageModel>();
                            }
                            else
                            {
                                await JoinGroup();
                            }
                        }
                        else
                        {
                            await LeaveGroup();
                        }
                    }));
            }
        }

        public GroupViewModel Group
        {
            get { return group; }
            set
            {
                if (Equals(group, value))
                    return;

                group = value;
                // Raises InviteOtherUsersCommand as well, because that command reads the invite
                // link from the group.
                RaisePropertyChanged(() => InviteOtherUsersCommand);
                RaisePropertyChanged(() => Group);
            }
        }

        public GroupedMembers ActiveTrackers
        {
            get { return activeTrackers; }
            set
            {
                if (Equals(activeTrackers, value))
                    return;

                activeTrackers = value;
                RaisePropertyChanged(() => ActiveTrackers);
            }
        }

        public GroupedMembers InActiveTrackers
        {
            get { return inActiveTrackers; }
            set
            {
                if (Equals(inActiveTrackers, value))
                    return;

                inActiveTrackers = value;
                RaisePropertyChanged(() => InActiveTrackers);
            }
        }

        public Xamarin.Forms.Color CellHeaderBackground { get; set; }

        /// <summary>
        /// Height of the member list, counting every row plus one header row per group at 44 each.
        /// For example, 3 active and 2 inactive members give (3+1)+(2+1)=7 rows, or 308.
        /// </summary>
        public double TrackersHeightRequest => (AllTrackers?.Sum(g => g.Count + 1) ?? 0) * 44;

        public ObservableCollection<GroupedMembers> AllTrackers
        {
            get { return allTrackers; }
            set
            {
                if (Equals(AllTrackers, value))
                    return;

                allTrackers = value;
                RaisePropertyChanged(() => AllTrackers);
            }
        }

        public bool IsRefreshingTrackers
        {
            get { return isRefreshingTrackers; }
            set
            {
                if (isRefreshingTrackers == value)
                    return;

                isRefreshingTrackers = value;
                RaisePropertyChanged(() => IsRefreshingTrackers);
            }
        }

        public bool IsJoined
        {
            get { return isJoined; }
            set
            {
                if (isJoined == value)
                    return;

                isJoined = value;
                // GroupMessagingEnabled is derived from IsJoined, so its change is raised
                // alongside.
                RaisePropertyChanged(() => GroupMessagingEnabled);
                RaisePropertyChanged(() => IsJoined);
            }
        }

        public RecentGroup CurrentViewingGroup
        {
            get { return currentViewingGroup; }
            set
            {
                if (Equals(currentViewingGroup, value))
                    return;

                currentViewingGroup = value;
                RaisePropertyChanged(() => CurrentViewingGroup);
            }
        }

        public GroupMember SelectedGroupMember
        {
            get
            {
                return selectedGroupMember;
            }
            set
            {
                if (Equals(selectedGroupMember, value))
                    return;

                selectedGroupMember = value;
                RaisePropertyChanged(() => SelectedGroupMember);
            }
        }

        public override async Task OnAppearing()
        {
            // The refresh loop is started without being awaited. It runs in the background while
            // the page is visible, and base.OnAppearing continues at once.
            _ = StartGroupMemberRegulator();
            await base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // The loop sees this flag only after its current update and delay finish, so one more
            // refresh can still happen after the page disappears.
            groupMemberRegulatorRunning = false;

            return base.OnDisappearing();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // A GroupViewModel is used as it is. A bare Group is wrapped with a null second
            // argument and false, so no location-sharing state comes with it.
            if (parameter is GroupViewModel)
                Group = (GroupViewModel)parameter;
            else if (parameter is Group grouping)
            {
                Group = new GroupViewModel(grouping, null, false);
            }
            // editing groups are sent as Group since we don't have access to the
            // IsSharingLocation property from this view at the moment

            if (Group != null)
            {
                var tracker = Group.Group;
                IsJoined = tracker.Joined;
                // The id must be stored before UpdateGroupMembers, which fetches members by this
                // string.
                currentTrackerGroupID = tracker.Id.ToString();
                SetInvite();
                await UpdateGroupMembers();

                // Reuses a stored recent-group entry when one exists but points it at the freshly
                // passed group object, so later saves carry the current data.
                var recentGroup = await groupRideService.GetRecentGroup(tracker.Id);
                if (recentGroup != null)
                {
                    CurrentViewingGroup = recentGroup;
                    CurrentViewingGroup.RecentViewedGroup = tracker;
                }
                else
                {
                    CurrentViewingGroup = new RecentGroup { RecentViewedGroup = tracker };
                }

                // Only groups the user has not joined are saved as recent. SetupTrackerToShowGroup
                // deletes the entry again once the group is joined.
                if (!IsJoined)
                {
                    await groupRideService.SaveRecentGroup(CurrentViewingGroup);
                }
            }

            await base.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Only a string parameter is treated as a passcode. Any other value, including null,
            // is ignored.
            if (!(parameter is string password))
                return;

            // The passcode must be exactly four characters, so "123" or "12345" is dropped
            // silently and no join is attempted.
            if (Group != null && !string.IsNullOrEmpty(password) && password.Length == 4)
            {
                await JoinGroup(password);
            }
        }

        /// <summary>
        /// The passcode is optional and is null for public groups. The loading dialog shown here
        /// may stay open past the join call, as described below.
        /// </summary>
        public async Task JoinGroup(string passcode = null)
        {
            if (Group == null)
                return;

            var didJoinGroup = false;
            try
            {
                dialogService.ShowLoading(StringResources.GroupRideJoiningGroupMessage);
                var result = await groupRideService.JoinGroup(Group.Group, passcode);

                // On success the group is marked as sharing location, which
                // SetupTrackerToShowGroup then passes to SetActiveGroup.
                if (result == JoinGroupResult.Joined)
                {
                    Group.IsSharingLocation = true;
                    // If a group ride is already running, the loading dialog is hidden now.
                    // Otherwise it stays up until SetupTrackerToShowGroup has started the ride,
                    // and is hidden after that.
                    if (groupRideService.Enabled)
                    {
                        dialogService.HideLoading();
                    }
                    didJoinGroup = true;
                    App.Localytics.TagEvent(AnalyticsEventTags.GroupRidePage.Join);
                }
                else
                {
                    dialogService.HideLoading();
                    // An invalid passcode gets its own message. Any other non-joined result shows
                    // only the error title.
                    if (result == JoinGroupResult.InvalidPasscode)
                    {
                        await dialogService.AlertAsync(StringResources.GroupRideJoinGroupInvalidPasscodeErrorMessage, StringResources.GroupRideJoinGroupErrorTitle);
                    }
                    else
                    {
                        await dialogService.AlertAsync(StringResources.GroupRideJoinGroupErrorTitle);
                    }
                }
            }
            catch (Exception e)
            {
                dialogService.HideLoading();
                // Timeouts and network errors get a connectivity alert. Other exceptions are only
                // logged, so the user sees no message for them.
                if (e is TimeoutException || e.IsNetworkException())
                {
                    await dialogService.AlertAsync(StringResources.GroupRideJoinGroupNoConnectivityErrorMessage,
                        StringResources.GroupRideJoinGroupErrorTitle);
                }
                else
                {
                    this.Log().Warn(e, "Failed to join group.  " + e.Message);
                }
            }
            // The follow-up setup runs outside the try block. Its own exceptions are caught inside
            // SetupTrackerToShowGroup.
            if (didJoinGroup)
            {
                await SetupTrackerToShowGroup();
                dialogService.HideLoading();
            }
        }

        public async Task PopulateCollections(IEnumerable<GroupMember> members)
        {
            try
            {
                // Splits the fetched members by IsActivelyReporting. A member appears in exactly
                // one of the two lists.
                var active = members.ToList().FindAll(p => p.IsActivelyReporting);
                var inactive = members.ToList().FindAll(p => !p.IsActivelyReporting);

                // The active list is rebuilt when a fetched active member is missing from
                // ActiveTrackers, or when color, nickname or position differ as judged by
                // IsColorOrNicknameOrPositionDifferent with 10. It is also rebuilt when the counts
                // differ. With an empty fetched active list, All returns true and this check asks
                // for no rebuild.
                var updateActive = !active.All(trackerInNewList =>
                {
                    var foundTracker = ActiveTrackers.FirstOrDefault(w => w.Id == trackerInNewList.Id);

                    if (foundTracker == null)
                        return false;

                    if (trackerInNewList.IsColorOrNicknameOrPositionDifferent(foundTracker, 10))
                        return false;

                    if (active.Count != ActiveTrackers.Count)
                        return false;

                    return true;
                });

                // A member that is now inactive but still shown as active also forces a rebuild of
                // the active list.
                if (!updateActive)
                {
                    updateActive = inactive.Any(i => ActiveTrackers.Any(a => a.Id == i.Id));
                }

                // Rebuilding clears and refills the collection on the main thread, sorted by
                // Handle. Distance messages are recomputed from the current location only on a
                // rebuild.
                if (updateActive)
                {
                    active = active.OrderBy(arg => arg.Handle).ToList();
                    await uIThread.InvokeOnMainThreadAsync(() =>
                    {
                        ActiveTrackers.Clear();
                        foreach (var tracker in active)
                        {
                            tracker.BuildDistanceMessage(locationService.GetCurrentLocation());
                            ActiveTrackers.Add(tracker);
                        }

                        ActiveTrackers.ShowHeaderLabel = ActiveTrackers.Count() > 0;
                    });
                }

                // The inactive list is rebuilt only when a fetched inactive member is missing from
                // it, or when a now-active member is still in it. Changes to member details alone
                // do not trigger a rebuild here. For example, if ActiveTrackers holds A and B, and
                // the fetch returns A and B active and C inactive, only the inactive list is
                // rebuilt.
                var updateInactive = !inactive.All(o => InActiveTrackers.Any(w => w.Id == o.Id));

                if (!updateInactive)
                {
                    updateInactive = active.Any(a => InActiveTrackers.Any(i => a.Id == i.Id));
                }

                if (updateInactive)
                {
                    inactive = inactive.OrderBy(arg => arg.Handle).ToList();
                    await uIThread.InvokeOnMainThreadAsync(() =>
                    {
                        InActiveTrackers.Clear();
                        foreach (var tracker in inactive)
                        {
                            InActiveTrackers.Add(tracker);
                        }
                        InActiveTrackers.ShowHeaderLabel = InActiveTrackers.Count() > 0;
                    });
                }

                // The height and AllTrackers notifications are raised only when at least one list
                // was rebuilt, so unchanged refreshes cause no layout work.
                if (updateActive | updateInactive)
                {
                    RaisePropertyChanged(() => TrackersHeightRequest);
                    RaisePropertyChanged(() => AllTrackers);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to populate collections.  " + ex.Message);
            }
        }

        private async Task SetupTrackerToShowGroup()
        {
            try
            {
                // Clearing ActiveTrackers makes the next PopulateCollections miss every active
                // member and rebuild the list.
                ActiveTrackers.Clear();
                var group = Group.Group;
                group.Joined = true;
                IsJoined = true;

                // Marks the group joined locally, then makes it the service's active group with
                // the sharing flag from the view model.
                await groupRideService.SetActiveGroup(group, Group.IsSharingLocation);

                if (CurrentViewingGroup != null)
                {
                    // A joined group no longer belongs among recent groups, so its stored entry is
                    // removed.
                    await groupRideService.DeleteRecentGroup(CurrentViewingGroup, false);
                }
                await StartGroupRide();
                await UpdateGroupMembers();
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to add profile to active trackers and start group ride.  " + ex.Message);
            }
        }

        private async Task HandleDone()
        {
            await GoBack(false);
        }

        private void SetInvite()
        {
            canInvite = false;
            if (Group?.Group != null)
            {
                canInvite = Group.Group.Joined;
            }

            RaisePropertyChanged(() => CanInvite);
        }

        /// <summary>
        /// Each call starts a new loop and takes the next generation number. A loop from an earlier
        /// OnAppearing exits at its next check, so at most one loop keeps refreshing. For example,
        /// if the page disappears and reappears within ten seconds, the old loop wakes, sees that
        /// its number no longer matches and stops.
        /// </summary>
        private async Task StartGroupMemberRegulator()
        {
            groupMemberRegulatorRunning = true;
            var generation = ++groupMemberRegulatorGeneration;

            while (groupMemberRegulatorRunning && generation == groupMemberRegulatorGeneration)
            {
                await UpdateGroupMembers();
                await Task.Delay(groupMemberUpdateInterval);
            }
        }

        /// <summary>
        /// The members are fetched before the refreshing flag is set, so a failed fetch never
        /// leaves the flag on. Both flag changes are marshalled to the main thread.
        /// </summary>
        private async Task UpdateGroupMembers()
        {
            try
            {
                var groupMembers = await groupRideService.GetGroupMembers(currentTrackerGroupID);

                await uIThread.InvokeOnMainThreadAsync(() => IsRefreshingTrackers = true);
                await PopulateCollections(groupMembers);
                await uIThread.InvokeOnMainThreadAsync(() => IsRefreshingTrackers = false);

                // Re-reads the group's Joined flag on every refresh, so CanInvite follows joins
                // and leaves.
                SetInvite();
            }
            catch (Exception ex)
            {
                // Network failures are expected during background refreshes and are skipped
                // silently. Other errors are logged.
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, "Unable to get TrackerGroup -- TrackerGroupReadPageModel.UpdateGroupMembers", ex);
                }
            }
        }

        private async Task LeaveGroup()
        {
            if (Group == null)
                return;

            dialogService.ShowLoading(StringResources.TrackerStatusLeavingGroupText);

            try
            {
                var activeGroup = Group.Group;

                // Only a confirmed leave deletes the stored group summary, marks the group not
                // joined and inactive, and saves it back as a recent group. This relies on
                // CurrentViewingGroup set in OnNavigatingTo.
                if (await groupRideService.LeaveGroup(Group.Group))
                {
                    await groupRideDeviceService.DeleteGroupSummaryAsync(activeGroup.Id);

                    activeGroup.Joined = false;
                    activeGroup.IsActive = false;
                    CurrentViewingGroup.RecentViewedGroup = activeGroup;
                    await groupRideService.SaveRecentGroup(CurrentViewingGroup);
                }

                // The running ride is stopped only if this group is the service's active group.
                // Leaving a different group leaves the ride alone.
                if (groupRideService.ActiveGroup != null && groupRideService.ActiveGroup.Id == activeGroup.Id)
                {
                    await StopGroupRide();
                }

                dialogService.HideLoading();

                App.Localytics.TagEvent(AnalyticsEventTags.GroupRidePage.Leave);
                // Navigation back happens whether or not the service confirmed the leave. Only an
                // exception keeps the user on the page.
                await navigationService.GoBack(null, false);
            }
            catch (Exception ex)
            {
                dialogService.HideLoading();

                if (ex is TimeoutException || ex.IsNetworkException())
                {
                    await dialogService.AlertAsync(StringResources.GroupRideLeaveGroupNoConnectivityErrorMessage,
                        StringResources.GroupRideLeaveGroupErrorTitle);
                }
                else
                {
                    await dialogService.AlertAsync(StringResources.GroupRideLeaveGroupErrorTitle);
                    this.Log().Warn(ex, "Unable to leave tracker group -- TrackerStatusPageModel.LeaveTrackerGroup");
                }
            }
        }

        /// <summary>
        /// Does nothing when a group ride is already running. This lets SetupTrackerToShowGroup
        /// call it unconditionally.
        /// </summary>
        private async Task StartGroupRide()
        {
            // there is no need to start the group ride if it is already running
            if (groupRideService.Enabled)
                return;

            try
            {
                // If recording is not available, a UserReadyException shows its message and title
                // to the user, while any other failure aborts silently.
                await rideRecordingService.EnsureRecordingAvailable().ConfigureAwait(false);
            }
            catch (UserReadyException ex)
            {
                await dialogService.AlertAsync(ex.Message, ex.Title);
                return;
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // The service is given a condition that always returns true.
                await groupRideService.StartGroupRide(()=>true).ConfigureAwait(false);

                // On Android the method waits one extra second after starting before returning to
                // its caller.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to start group ride.  " + ex.Message);
            }
        }

        private async Task StopGroupRide()
        {
            // there is no need to stop the group ride if it is not running
            if (!groupRideService.Enabled)
                return;

            try
            {
                await groupRideService.StopGroupRide().ConfigureAwait(false);

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to stop group ride.  " + ex.Message);
            }
        }

        /// <summary>
        /// I created a class for this because I will probably want
        /// to add onto it, but I don't know what it might be yet
        /// </summary>
        public class GroupedMembers : ObservableCollection<GroupMember>
        {
            /// <summary>
            /// A named observable list of members, used for the active and inactive sections.
            /// Changes to GroupName and ShowHeaderLabel are raised through the collection's own
            /// PropertyChanged event.
            /// </summary>
            private string groupName;
            public string GroupName
            {
                get { return groupName; }
                set
                {
                    // Ordinal comparison, so names that differ only in case still count as a
                    // change.
                    if (String.Equals(groupName, value, StringComparison.Ordinal))
                        return;

                    groupName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupName)));
                }
            }

            private bool showHeaderLabel;
            public bool ShowHeaderLabel
            {
                get { return showHeaderLabel; }
                set
                {
                    if (showHeaderLabel == value)
                        return;

                    showHeaderLabel = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowHeaderLabel)));
                }
            }

            /// <summary>
            /// Returns the group name, so code that shows this collection as text shows its name.
            /// </summary>
            public override string ToString()
            {
                return GroupName;
            }
        }
    }
}
