/*
 * Drives the group-ride screen. It exposes the user's devices and the joined, nearby and recent
 * group sections, and turns switch toggles into location-sharing changes on a chosen device.
 * Group-list refreshes, toggle handling and device switching all take the shared
 * groupDeviceRequestSemaphore, so they do not edit group device records at the same time. While
 * the page is shown, a polling chain reloads the group list about every ten seconds until its
 * cancellation token is cancelled. It also watches network, authentication and group-ride state to
 * keep the bindable properties current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using LocalyticsXamarin.Forms;
using Newtonsoft.Json;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.GroupRide;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Inherits login handling from LoginPageModel and receives app sleep and resume callbacks
    /// through IApplicationLifeCycleAware.
    /// </summary>
    public class GroupRidePageModel : LoginPageModel, IApplicationLifeCycleAware
    {
        /// <summary>
        /// Fixed at true, so the appear and disappear handlers run from OnAppearing and
        /// OnDisappearing, and the PageIsVisible setter only raises change notifications.
        /// </summary>
        private readonly bool isModal = true;

        private readonly IThreadInvocationHelper threadHelper;
        private readonly IGroupRideService groupRideService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IUserDialogs userDialogs;
        private readonly INavigationService navigationService;
        private readonly IFeatureService featureService;
        private readonly IGroupListUpdater groupListUpdater;
        private readonly IGroupRideStateService groupRideStateService;
        private readonly ILocalyticsXamarinForms localytics;
        /// <summary>
        /// Shared lock taken by UpdateGroupList, GroupToggledCommand and
        /// DevicesOnSelectedItemChanged around their edits of group device records.
        /// </summary>
        private readonly ISafeMutex groupDeviceRequestSemaphore;

        private readonly IEqualityComparer<GroupViewModel> groupComparer = new GroupViewModelComparer();

        /// <summary>
        /// Subscription tokens from the event hub; null means not subscribed, which keeps
        /// SubscribeToMessages from subscribing twice.
        /// </summary>
        private object networkChangedMessageToken;
        private object authenticationChangedMessageToken;
        /// <summary>
        /// Belongs to the running polling chain; cancelling it ends that chain at its next check.
        /// </summary>
        private CancellationTokenSource groupListUpdaterCancellationTokenSource;

        private bool hasConnectivity = true;
        private bool areTogglesEnabled = true;
        private ICommand groupToggledCommand;
        private ICommand groupTappedCommand;
        private ICommand customizeYourLookCommand;
        private ICommand navigateToPrivacySettingsCommand;
        /// <summary>
        /// Above zero while a toggle is being processed; further toggle events are ignored until it
        /// drops back to zero.
        /// </summary>
        private int groupToggledAccessCount;
        private bool pageIsVisible;

        /// <summary>
        /// Set while OnCustomizeYourLookAsync runs so repeated taps do not open the editor twice.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Set while DevicesOnSelectedItemChanged rewrites switch states, so the toggle events
        /// those writes raise are ignored.
        /// </summary>
        private bool isCurrentlySwitchingDevices;
        private bool showDebugInfo;

        public GroupRidePageModel(
            IThreadInvocationHelper threadHelper,
            IGroupRideService groupRideService,
            INetworkConnectivityService networkConnectivityService,
            IEventHub eventHub,
            IUserDialogs userDialogs,
            INavigationService navigationService,
            IFeatureService featureService,
            IAuthenticationService authService,
            IGroupListUpdater groupListUpdater,
            IGroupRideStateService groupRideStateService,
            ILocalyticsXamarinForms localytics,
            ISafeMutex safeMutexService)
            : base(authService, eventHub)
        {
            this.threadHelper = threadHelper;
            this.groupRideService = groupRideService;
            this.networkConnectivityService = networkConnectivityService;
            this.userDialogs = userDialogs;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.groupListUpdater = groupListUpdater;
            this.groupRideStateService = groupRideStateService;
            this.localytics = localytics;
            this.groupDeviceRequestSemaphore = safeMutexService;

            // Bindings start with the device-derived values the state service already holds.
            RaisePropertyChangedForAllDevicesProperties();

            // With isModal true this only raises a change notification and does not start the
            // updater.
            PageIsVisible = true;

            // Handle the Group Ride service being disabled outside of this PageModel
            if (this.groupRideService is System.ComponentModel.INotifyPropertyChanged groupRideServiceNotifyPropertyChanged)
            {
                // Lets the page react when group ride is turned off elsewhere; the handler
                // switches off sharing in every joined group.
                groupRideServiceNotifyPropertyChanged.PropertyChanged += GroupRideService_PropertyChanged;
            }
        }

        #region Bindable Properties

        /// <summary>
        /// Owned by the group ride state service, so other pages that select a device change this
        /// list too.
        /// </summary>
        public ISelectableGroupRideDeviceListViewModel Devices => this.groupRideStateService.Devices;

        public JoinedGroupSection JoinedGroups => this.groupListUpdater.JoinedGroups;

        public NearbyGroupSection NearbyGroups => this.groupListUpdater.NearbyGroups;

        public RecentGroupSection RecentGroups => this.groupListUpdater.RecentGroups;

        public bool HasConnectivity
        {
            get => this.hasConnectivity;
            set
            {
                if (this.hasConnectivity == value)
                {
                    return;
                }

                this.hasConnectivity = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null when no device is selected.
        /// </summary>
        public string SelectedVehicleIcon => Devices?.SelectedItem?.IconSource;

        /// <summary>
        /// Inserts the title-cased profile color name into the image format string; with no
        /// selected profile the color falls back to Blue.
        /// </summary>
        public string SelectedVehicleImageColor => string.Format(StringResources.GroupRideImage, ProfileColor.ToString().ToTitleCase());

        public bool IsLoggedIn => AuthenticationService.IsUserAuthenticated;

        public bool HasMultipleDevices => groupRideStateService.HasMultipleDevices;

        public bool HasJoinedGroups => JoinedGroups.Count > 0;

        public bool AreTogglesEnabled
        {
            get => this.areTogglesEnabled;
            set
            {
                if (this.areTogglesEnabled == value)
                {
                    return;
                }
                areTogglesEnabled = value;

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to Blue when no device, profile or color is available.
        /// </summary>
        public EntityColor ProfileColor => Devices?.SelectedItem?.Profile?.Color ?? EntityColor.Blue;

        public string ProfileHandle => Devices?.SelectedItem?.Profile?.Handle;

        public string VehicleName => Devices?.SelectedItem?.Name;

        public bool SelectedVehicleLocationServiceDisabled
        {
            get
            {
                // True only for a selected vehicle whose LocationServicesDisabled is not false; a
                // missing PrivacySettings object therefore also counts as disabled.
                if (Devices?.SelectedItem?.DeviceType == (EnumExtensions.GetDisplayValue(DalleVik.Portable.Models.DeviceType.Vehicle)) &&
                    Devices?.SelectedItem?.PrivacySettings?.LocationServicesDisabled != false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public double GroupRidePromoVideoWidth
        {
            get
            {
                // Width in device-independent units of the screen's shorter side, minus 30; for
                // example 1080 by 2340 pixels at density 3 gives 1080 / 3 - 30 = 330.
                return Math.Min(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height) / DeviceDisplay.MainDisplayInfo.Density - 30;
            }
        }

        public double GroupRidePromoVideoHeight
        {
            get
            {
                // Scales the width by 0.563; a width of 330 gives a height of about 185.8.
                return GroupRidePromoVideoWidth * 0.563;
            }
        }

        /// <summary>
        /// False when no device is selected or its sharing flag is false.
        /// </summary>
        public bool IsCurrentDeviceSharingLocation => Devices?.SelectedItem?.IsSharingLocation == true;

        public bool PageIsVisible
        {
            get => this.pageIsVisible;
            set
            {
                if (this.pageIsVisible == value)
                {
                    return;
                }

                this.pageIsVisible = value;
                this.RaisePropertyChanged();
                // Only a non-modal page drives the handlers from this setter; a modal page uses
                // the OnAppearing and OnDisappearing overrides.
                if (!this.isModal)
                {
                    if (this.pageIsVisible)
                    {
                        this.OnAppearingHandler();
                    }
                    else
                    {
                        this.OnDisappearingHandler();
                    }
                }
            }
        }

        public bool IsGroupRideInstructionVisible
        {
            get
            {
                // Instructions show for signed-out users and for signed-in users with no joined
                // groups.
                if (!IsLoggedIn)
                {
                    return true;
                }
                else if (HasJoinedGroups)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region Commands

        public ICommand BackCommand
        {
            // A new command is built on every read of the property.
            get { return new CommandEx(async () => await GoBack(false)); }
        }
        public ICommand CreateGroupCommand
        {
            // RC-5522 - Clicking the "+" button when not logged in should open the login page instead.
            get
            {
                // A signed-in user goes to the group editor; a signed-out user is sent through the
                // login flow.
                return new CommandEx(async () =>
                {
                    if (this.AuthenticationService.IsUserAuthenticated)
                    {
                        this.localytics.TagEvent(AnalyticsEventTags.GroupRidePage.Created);
                        await this.navigationService.NavigateTo<TrackerGroupEditPageModel>(
                            this.Devices?.SelectedItem?.DeviceId ?? await this.groupRideStateService.GetCurrentDeviceId());
                    }
                    else
                    {
                        this.LoginCommand.Execute(null);
                    }
                });
            }
        }

        public ICommand GroupToggledCommand
        {
            get
            {
                // Created once and cached, because GroupViewModel instances are handed this same
                // command.
                return groupToggledCommand ??= new CommandEx(async (args) =>
                {
                    _ = this.showDebugInfo;

                    // Only switch events that carry a GroupViewModel as their parameter are
                    // handled.
                    if (!(args is SwitchCommandBehavior.Parameter switchParameter
                        && switchParameter.CommandParameter is GroupViewModel group))
                    {
                        return;
                    }

                    // Ignores the event while devices are being switched, while another toggle is
                    // running, or when the view model has no group.
                    if (this.isCurrentlySwitchingDevices || group?.Group == null || this.groupToggledAccessCount > 0)
                    {
                        return;
                    }

                    // Pushes the switch back off when this group does not allow sharing.
                    if (!group.CanToggleSharingLocation)
                    {
                        group.IsSharingLocation = false;
                        return;
                    }

                    // The counter and the section flag are set before the first await, so a second
                    // toggle that arrives during the await is rejected.
                    this.groupToggledAccessCount++;
                    this.JoinedGroups.CanToggleSharingLocation = false;

                    var currentDeviceId = await this.groupRideStateService.GetCurrentDeviceId();
                    // The toggle applies to the selected device, which may differ from the device
                    // the app runs on.
                    var selectedDeviceId = this.Devices?.SelectedItem?.DeviceId ?? currentDeviceId;

                    bool isLocked = false;
                    try
                    {
                        this.AreTogglesEnabled = false;
                        // The return value is kept so that finally releases the lock only when it
                        // was actually acquired.
                        isLocked = await groupDeviceRequestSemaphore.WaitAsync();
                        _ = this.showDebugInfo;

                        if (switchParameter.Toggled)
                        {
                            // Sharing is limited to one group per device, so the other groups are
                            // switched off for this device first.
                            await ToggleOffSharingForOtherGroups(group);
                            group.IsSharingLocation = true;
                            // Finds this device's membership record, or adds one when the group
                            // has no record for it.
                            var groupSummary = group.Devices?.FirstOrDefault(d => d.DeviceId == selectedDeviceId);
                            if (groupSummary != null)
                            {
                                groupSummary.IsSharing = true;
                            }
                            else
                            {
                                group.Devices.Add(new GroupSummaryDevice
                                {
                                    GroupId = group.Group.Id,
                                    DeviceId = selectedDeviceId,
                                    IsSharing = true
                                });
                            }

                            // Only the device running the app starts group ride locally; other
                            // devices only have their records updated.
                            if (selectedDeviceId == currentDeviceId)
                            {
                                await this.groupRideService.SetActiveGroup(group.Group, group.IsSharingLocation);
                                await this.StartGroupRide();
                            }
                        }
                        else
                        {
                            // Stops group ride only when the current device is switched off in the
                            // group that is active.
                            if (selectedDeviceId == currentDeviceId && this.groupRideService.ActiveGroup?.Id is Guid id &&
                                id == group.Group?.Id)
                            {
                                await this.StopGroupRide();
                            }

                            var groupSummary = group.Devices?.FirstOrDefault(d => d.DeviceId == selectedDeviceId);
                            if (groupSummary != null)
                            {
                                groupSummary.IsSharing = false;
                            }
                            else
                            {
                                group.Devices.Add(new GroupSummaryDevice
                                {
                                    GroupId = group.Group.Id,
                                    DeviceId = selectedDeviceId,
                                    IsSharing = false
                                });
                            }
                        }
                        // After the records change: push them to the service, reload devices, then
                        // update location sharing, and finally refresh the bound properties.
                        await this.UpdateGroupDeviceSharing();
                        await this.groupRideStateService.UpdateDevices();
                        await this.groupRideService.SetSharingLocationWithGroup();

                        RaisePropertyChangedForAllDevicesProperties();
                    }
                    catch (SafeMutexDeadlockException deadlock)
                    {
                        // Logged and dropped; finally still re-enables the toggles.
                        this.Log().Warn(deadlock, "[SafeMutex] Deadlock encountered; exiting this process");
                    }
                    finally
                    {
                        // Runs on every path, so the switches are usable again after a failure.
                        this.AreTogglesEnabled = true;
                        this.JoinedGroups.CanToggleSharingLocation = true;
                        this.groupToggledAccessCount--;

                        if (isLocked)
                        {
                            this.groupDeviceRequestSemaphore.Release();
                        }

                        _ = this.showDebugInfo;
                    }
                });
            }
        }

        public ICommand GroupTappedCommand
        {
            get
            {
                // Cached and runs only for tapped groups that carry a Group.
                return this.groupTappedCommand ??= new CommandEx(async arg =>
                {
                    // When group is selected
                    if (arg is GroupViewModel group && group.Group != null)
                    {
                        this.localytics.TagEvent(AnalyticsEventTags.GroupRidePage.Selected);
                        await this.navigationService.NavigateTo<TrackerGroupReadPageModel>(group);
                    }
                });
            }
        }

        public ICommand CustomizeYourLookCommand
        {
            get
            {
                return this.customizeYourLookCommand ??= new CommandEx(this.OnCustomizeYourLookAsync);
            }
        }

        public override CommandEx LoginCommand
        {
            get
            {
                // Rebuilt on every read, so ExecuteAsync and Execute act on a fresh instance each
                // time.
                return new CommandEx(async () =>
                {
                    _ = this.showDebugInfo;
                    await AuthenticationService.Login();
                    // Published whether or not the login succeeded.
                    this.eventHub.Publish(new LoginFlowDismissedMessage());

                    // Reloads devices and groups only when the login produced an authenticated
                    // user.
                    if (IsLoggedIn)
                    {
                        await groupRideStateService.UpdateDevices();
                        RaisePropertyChangedForAllDevicesProperties();
                        await UpdateGroupList();
                    }

                    _ = this.showDebugInfo;
                });
            }
        }

        public ICommand NavigateToGroupRidePromoVideo
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // Opens the promo video only in the ORV build; in other SKUs the command does
                    // nothing.
                    if (AppConfig.AppSku == AppSku.ORV)
                    {
                        await this.navigationService.NavigateToExternalUri("https://www.youtube.com/watch?v=NwyGaA9woyc");
                    }
                });
            }
        }

        public ICommand NavigateToPrivacySettingsCommand
        {
            get
            {
                return this.navigateToPrivacySettingsCommand ??= new CommandEx(this.OnNavigateToPrivacySettings);
            }
        }

        public ICommand TestCommand
        {
            get
            {
                // Does nothing when executed.
                return new CommandEx(() => { });
            }
        }

        #endregion

        #region Override methods

        public override async Task OnAppearing()
        {
            _ = this.showDebugInfo;
            // isModal is true, so this path subscribes to messages and starts the polling chain.
            if (this.isModal)
            {
                this.OnAppearingHandler();
            }

            // Paired with the removal in OnDisappearing, so each appearance adds the handler once.
            Devices.SelectedItemChanged += DevicesOnSelectedItemChanged;
            
            if (IsLoggedIn)
            {
                // Devices are loaded first, because UpdateGroupList reads the selected device.
                await groupRideStateService.UpdateDevices();
                RaisePropertyChangedForAllDevicesProperties();
                await UpdateGroupList();
            }
        }

        public override Task OnDisappearing()
        {
            if (this.isModal)
            {
                this.OnDisappearingHandler();
            }

            Devices.SelectedItemChanged -= DevicesOnSelectedItemChanged;

            // Cleanup happens before the base class runs its own disappear logic.
            return base.OnDisappearing();
        }

        public override async Task OnLoading(object parameter = null)
        {
            await base.OnLoading(parameter);

            // Takes the current network state on load; later changes arrive through
            // NetworkChangedMessage.
            HasConnectivity = this.networkConnectivityService.CanMakeNetworkCall();
        }

        /// <summary>
        /// A Group parameter means one was just created; the page joins it and shares location with
        /// the selected device straight away.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            _ = this.showDebugInfo;

            GroupViewModel newGroupViewModel = null;

            // When group is created
            if (parameter is Group group)
            {
                // Automatically join newly created group
                var deviceId = this.Devices.SelectedItem?.DeviceId;
                // DeviceId is null when no device is selected.
                var groupDevice = new GroupSummaryDevice { GroupId = group.Id, DeviceId = deviceId, IsSharing = true };
                newGroupViewModel = new GroupViewModel(group, new List<GroupSummaryDevice> { groupDevice }, false, GroupToggledCommand);
                newGroupViewModel.IsSharingLocation = true;

                JoinedGroups.Add(newGroupViewModel);

                // Makes the new group active and starts group ride for it.
                await groupRideService.SetActiveGroup(group, true);
                await StartGroupRide();
            }

            await this.groupRideStateService.UpdateDevices();
            RaisePropertyChangedForAllDevicesProperties();

            // Restarting the updater cancels the old chain and loads the list again right away.
            this.StopGroupListUpdater();
            this.StartGroupListUpdater();

            // When group is created, toggle off other groups
            if (newGroupViewModel != null)
            {
                // Runs after the reload so that only the new group remains sharing for the
                // selected device.
                await ToggleOffSharingForOtherGroups(newGroupViewModel);
            }
        }

        #endregion

        #region Lifecycle methods

        public void OnAppearingHandler()
        {
            this.SubscribeToMessages();
            this.StartGroupListUpdater();
        }

        public void OnDisappearingHandler()
        {
            this.UnsubscribeFromMessages();
            this.StopGroupListUpdater();

            // Joined groups are kept, but the nearby and recent lists are emptied until the next
            // load.
            this.NearbyGroups.Clear();
            this.RecentGroups.Clear();
        }

        /// <summary>
        /// Called on app resume, so polling continues while the app is in the foreground.
        /// </summary>
        public void OnResume()
        {
            this.StartGroupListUpdater();
        }

        /// <summary>
        /// Called when the app sleeps, so no refresh runs in the background.
        /// </summary>
        public void OnSleep()
        {
            this.StopGroupListUpdater();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Sends the user through re-authentication, which then opens the privacy settings page
        /// with the parameters nested in NavigationTypeParameters.
        /// </summary>
        public async Task OnNavigateToPrivacySettings()
        {
            var privacyPageTypeParameter = new NavigationParameters { { "PrivacyPageType", StringResources.RemoteLocationServices } };
            // Reads PrivacySettings directly, so a device must be selected before this runs.
            privacyPageTypeParameter.Add("VehiclePrivacySettings", Devices.SelectedItem.PrivacySettings);

            var navigationResult = await this.navigationService.NavigateTo<ReauthPageModel>(new NavigationParameters
            {
                {"PageTitle", StringResources.ReauthOwnerControlsPrivacyHeader},
                {"NavigationType", typeof(PrivacySettingsPageModel)},
                {"IsNavigationModal", false},
                {"IsNavigationRequired", false},
                {"NavigationTypeParameters", privacyPageTypeParameter}
            });

            // A failed navigation goes to the base class handler with its exception.
            if (!navigationResult.Success)
            {
                await this.HandleNavigationError(null, null, navigationResult.Exception);
            }
        }
    
        #endregion
        #region Private methods

        /// <summary>
        /// async void because it is an event handler; it sets each joined group's switch to match
        /// the newly selected device.
        /// </summary>
        private async void DevicesOnSelectedItemChanged(object sender, EventArgs e)
        {
            _ = this.showDebugInfo;

            // Do nothing if collections are not binded
            if (this.JoinedGroups == null || this.Devices?.SelectedItem == null)
            {
                return;
            }

            bool isLocked = false;

            try
            {
                isLocked = await groupDeviceRequestSemaphore.WaitAsync();

                var currentDeviceId = await this.groupRideStateService.GetCurrentDeviceId();
                // Suppresses GroupToggledCommand while the loop below writes IsSharingLocation on
                // each group.
                this.isCurrentlySwitchingDevices = true;

                var selectedDevice = this.Devices.SelectedItem;

                foreach (var joinedGroup in this.JoinedGroups)
                {
                    bool toggleSharingDevice = false;
                    // For the device running the app, the service's active group decides; for
                    // other devices, the group's stored IsSharing record decides.
                    if (selectedDevice.DeviceId == currentDeviceId)
                    {
                        toggleSharingDevice = joinedGroup.Group.Id == this.groupRideService.ActiveGroup?.Id;
                    }
                    else
                    {
                        var groupSummaryDevice = joinedGroup.Devices?.FirstOrDefault(d => d.DeviceId == selectedDevice.DeviceId);
                        // A device with no record in the group shows as not sharing.
                        if (groupSummaryDevice != null)
                        {
                            toggleSharingDevice = groupSummaryDevice.IsSharing;
                        }
                    }

                    joinedGroup.IsSharingLocation = toggleSharingDevice;
                }
            }
            catch (SafeMutexDeadlockException deadlock)
            {
                this.Log().Warn(deadlock, "[SafeMutex] Deadlock encountered; exiting this process");
            }
            finally
            {
                // The switching flag is cleared only together with the release of an acquired
                // lock.
                if (isLocked)
                {
                    this.isCurrentlySwitchingDevices = false;
                    this.groupDeviceRequestSemaphore.Release();
                }

                RaisePropertyChangedForAllDevicesProperties();
            }

            _ = this.showDebugInfo;
        }

        private void SubscribeToMessages()
        {
            // Each subscription is made only when its token is null, so a repeated appear does not
            // subscribe twice.
            if (this.networkChangedMessageToken == null)
            {
                this.networkChangedMessageToken = this.eventHub.Subscribe<NetworkChangedMessage>(
                    msg => HasConnectivity = msg.NewAccess.CanMakeNetworkCall());
            }

            if (this.authenticationChangedMessageToken == null)
            {
                this.authenticationChangedMessageToken = this.eventHub.Subscribe<AuthenticationStateChangedMessage>(
                    msg =>
                    {
                        // Only IsLoggedIn is refreshed; the group list reloads on the next poll or
                        // appearance.
                        this.RaisePropertyChanged(nameof(IsLoggedIn));
                    });
            }
        }

        private void UnsubscribeFromMessages()
        {
            if (this.networkChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<NetworkChangedMessage>(this.networkChangedMessageToken);
                // Clearing the token allows a later SubscribeToMessages to subscribe again.
                this.networkChangedMessageToken = null;
            }

            if (this.authenticationChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<AuthenticationStateChangedMessage>(this.authenticationChangedMessageToken);
                this.authenticationChangedMessageToken = null;
            }
        }

        private void StartGroupListUpdater()
        {
            // Cancels any earlier chain before creating a new token source.
            this.StopGroupListUpdater();

            this.groupListUpdaterCancellationTokenSource = new CancellationTokenSource();
            // The first load runs at once; each later load is queued ten seconds after the
            // previous one ends.
            this.QueueGroupListUpdater(this.groupListUpdaterCancellationTokenSource.Token, true);
        }

        private void StopGroupListUpdater()
        {
            this.groupListUpdaterCancellationTokenSource?.Cancel();
        }

        private void QueueGroupListUpdater(CancellationToken cancellationToken, bool executeImmediately)
        {
            // A chain whose token is already cancelled schedules nothing further.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            Action groupListUpdaterAction = () =>
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        _ = this.showDebugInfo;
                        // The load runs on a background thread; Forget means the caller does not
                        // wait for it.
                        this.threadHelper.InvokeOnBackgroundThread(async () =>
                        {
                            try
                            {
                                // Yields so the remaining work runs as a continuation rather than
                                // inline in the invoking call.
                                await Task.Yield();
                                // Cancellation is checked before and after the load, so a stopped
                                // chain neither loads again nor queues another run.
                                cancellationToken.ThrowIfCancellationRequested();
                                await this.UpdateGroupList().ConfigureAwait(false);
                                cancellationToken.ThrowIfCancellationRequested();
                                // Queues the next run only after this load has finished; the next
                                // run waits for the timer.
                                this.QueueGroupListUpdater(cancellationToken, false);
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (Exception e)
                            {
                                // Other failures are logged and end this chain; polling resumes
                                // only when StartGroupListUpdater is called again.
                                this.Log().Warn(e, $"Failed to execute groupListUpdaterAction (executeImmediately='{executeImmediately}'): {e.Message}");
                            }
                        }).Forget();
                    }
                };

            if (executeImmediately)
            {
                groupListUpdaterAction.Invoke();
            }
            else
            {
                // Waits ten seconds and then runs once; the callback returns false so the timer
                // does not repeat, and each run queues its own successor.
                this.threadHelper.StartTimer(
                    TimeSpan.FromSeconds(10),
                    () =>
                        {
                            groupListUpdaterAction.Invoke();
                            return false;
                        });
            }
        }

        private async Task UpdateGroupList()
        {
            // Signed-out users have no groups to load, so nothing is locked or fetched.
            if (! IsLoggedIn)
            {
                return;
            }
            _ = this.showDebugInfo;
            bool isLocked = false;

            try
            {
                // Holds the lock while the sections are rebuilt, so toggles and device switches do
                // not edit the same records.
                isLocked = await groupDeviceRequestSemaphore.WaitAsync();

                    var currentDeviceId = await this.groupRideStateService.GetCurrentDeviceId();

                    // Passing GroupToggledCommand lets every rebuilt group view model bind the
                    // same cached command.
                    await this.groupListUpdater.UpdateGroups(currentDeviceId, this.Devices.SelectedItem, this.GroupToggledCommand);

                    _ = this.showDebugInfo;

                    // determine whether device is shared to any group it belongs to
                    foreach (var device in this.Devices)
                    {
                        // A device counts as sharing when any joined group has a record for it
                        // with IsSharing set; a device with no such record is set to false.
                        device.IsSharingLocation = this.groupListUpdater.JoinedGroups.Any(
                            g => g.Devices.Any(d => d.DeviceId == device.DeviceId && d.IsSharing));
                    }
            }
            catch (SafeMutexDeadlockException deadlock)
            {
                this.Log().Warn(deadlock, "[SafeMutex] Deadlock encountered; exiting this process");
            }
            catch (Exception ex)
            {
                // Network failures are ignored, except socket exceptions; every other failure is
                // logged.
                if (!ex.IsNetworkException() || ex is System.Net.Sockets.SocketException)
                {
                    this.Log().Warn(ex, $"Unable to GET groups within 5 miles -- {nameof(GroupRidePageModel)}.{nameof(this.UpdateGroupList)}");

                    this.Log().Error(ex, $"Failed to reload items of the Collection View -- {nameof(GroupRidePageModel)}.{nameof(this.UpdateGroupList)} [RC-12960]");
                }
            }
            finally
            {
                if (isLocked)
                {
                    this.groupDeviceRequestSemaphore.Release();
                    // Refreshes instruction visibility only after a locked run, since
                    // HasJoinedGroups may have changed.
                    this.RaisePropertyChanged(nameof(this.IsGroupRideInstructionVisible));
                }
            }
            _ = this.showDebugInfo;
        }

        private async Task StartGroupRide()
        {
            // Does nothing when group ride is already running.
            if (this.groupRideService.Enabled)
            {
                return;
            }

            try
            {
                // Passes a callback that returns false to the service's start call.
                await this.groupRideService.StartGroupRide(() => false).ConfigureAwait(false);

                // On Android waits one second after starting before returning.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Prevents race condition when starting group ride after very quickly after opening page without user's location being available.
                    // Because Android Maps has issues starting from scratch (does not redraw from cache), we have to recreate its pins when it's ready.
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            }
            catch (UserReadyException userReadyException)
            {
                // UserReadyException carries a message and title meant for the user, so it is
                // shown in an alert; other failures are only logged.
                await this.userDialogs.AlertAsync(userReadyException.Message, userReadyException.Title);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to start group ride.  " + ex.Message);
            }
        }

        private async Task StopGroupRide()
        {
            // Does nothing when group ride is not running.
            if (!this.groupRideService.Enabled)
            {
                return;
            }
            try
            {
                await this.groupRideService.StopGroupRide().ConfigureAwait(false);

                // On Android waits one second after stopping before returning.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Prevents race condition where removing user from groups isn't recorded because group ride ended too quickly
                    await Task.Delay(1000).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to stop group ride.  " + ex.Message);
            }
        }

        /// <summary>
        /// Switches off sharing for the selected device in every joined group except those passed
        /// in; called with no arguments, params gives an empty array, so every joined group is
        /// switched off.
        /// </summary>
        private async Task ToggleOffSharingForOtherGroups(params GroupViewModel[] groupsToKeep)
        {
            _ = this.showDebugInfo;

            var keepGroups = groupsToKeep?.ToList();

            // Uses the selected device, or the current device when none is selected.
            var selectedDeviceId = this.Devices?.SelectedItem?.DeviceId ??
                                   await this.groupRideStateService.GetCurrentDeviceId();

            // Iterates a copy of the joined groups.
            foreach (var joinedGroup in this.JoinedGroups?.ToList())
            {
                if (!keepGroups.Any(a => a.Group.Id == joinedGroup.Group.Id))
                {
                    // Groups that are already not sharing are left alone.
                    if (joinedGroup.IsSharingLocation)
                    {
                        joinedGroup.IsSharingLocation = false;

                        // Marks this device's record as not sharing, or adds a non-sharing record
                        // when the group has none for it.
                        var groupDevice = joinedGroup.Devices?.FirstOrDefault(d => d.DeviceId == selectedDeviceId);
                        if (groupDevice != null)
                        {
                            groupDevice.IsSharing = false;
                        }
                        else
                        {
                            joinedGroup.Devices.Add(new GroupSummaryDevice
                            {
                                GroupId = joinedGroup.Group.Id,
                                DeviceId = selectedDeviceId,
                                IsSharing = false
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure every joined group has a record for each known device, then sends all of
        /// those records to the service in a single UpdateDeviceSharing call.
        /// </summary>
        private async Task UpdateGroupDeviceSharing()
        {
            _ = this.showDebugInfo;

            try
            {
                var updatedDevices = new List<GroupSummaryDevice>();

                var currentDeviceId = await this.groupRideStateService.GetCurrentDeviceId();

                foreach (var joinedGroup in this.JoinedGroups)
                {
                    _ = this.showDebugInfo;

                    // A group with no records gets a non-sharing record for the current device, or
                    // one for each user device when a device is selected; for example, two devices
                    // A and B give two false records.
                    if (!joinedGroup.Devices.Any())
                    {
                        if (this.Devices == null || this.Devices.SelectedItem == null)
                        {
                            _ = this.showDebugInfo;

                            var groupSummaryDevice2 = new GroupSummaryDevice { GroupId = joinedGroup.Group.Id, DeviceId = currentDeviceId, IsSharing = false };
                            joinedGroup.Devices.Add(groupSummaryDevice2);
                            updatedDevices.Add(groupSummaryDevice2);
                        }
                        else
                        {
                            _ = this.showDebugInfo;

                            foreach (var userDevice in this.Devices)
                            {
                                var groupSummaryDevice3 = new GroupSummaryDevice { GroupId = joinedGroup.Group.Id, DeviceId = userDevice.DeviceId, IsSharing = false };
                                joinedGroup.Devices.Add(groupSummaryDevice3);
                                updatedDevices.Add(groupSummaryDevice3);
                            }
                        }
                    }
                    else if (this.Devices == null || this.Devices.SelectedItem == null)
                    {
                        _ = this.showDebugInfo;

                        var currentDevice = joinedGroup.Devices.FirstOrDefault(d => d.DeviceId == currentDeviceId);
                        if (currentDevice == null)
                        {
                            currentDevice = new GroupSummaryDevice { GroupId = joinedGroup.Group.Id, DeviceId = currentDeviceId, IsSharing = false };
                            joinedGroup.Devices.Add(currentDevice);
                        }

                        updatedDevices.Add(currentDevice);
                    }
                    else
                    {
                        _ = this.showDebugInfo;

                        // Existing records are sent with their IsSharing value unchanged; only
                        // missing devices get a new false record.
                        foreach (var userDevice in this.Devices)
                        {
                            var groupDeviceRecord = joinedGroup.Devices.FirstOrDefault(d => d.DeviceId == userDevice.DeviceId);
                            if (groupDeviceRecord == null)
                            {
                                _ = this.showDebugInfo;
                                groupDeviceRecord = new GroupSummaryDevice { GroupId = joinedGroup.Group.Id, DeviceId = userDevice.DeviceId, IsSharing = false };
                                joinedGroup.Devices.Add(groupDeviceRecord);
                            }
                            else
                            {
                                _ = this.showDebugInfo;
                            }

                            updatedDevices.Add(groupDeviceRecord);
                        }
                    }
                }

                await this.groupRideService.UpdateDeviceSharing(updatedDevices);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the toggle handler continues with the
                // device reload.
                this.Log().Warn(ex, "Failed to update Group Ride Device Sharing: " + ex.Message);
            }
        }

        private async Task OnCustomizeYourLookAsync()
        {
            if (this.isBusy)
            {
                return;
            }

            // Needs a selected device, whose id is passed to the profile editor.
            if (this.Devices?.SelectedItem == null)
            {
                return;
            }

            try
            {
                this.isBusy = true;
                if (this.AuthenticationService.IsUserAuthenticated)
                {
                    // Signed-in users open the profile editor as a modal; signed-out users go
                    // through the login flow.
                    await this.navigationService.NavigateToModal<TrackerProfileEditPageModel>(this.Devices.SelectedItem.DeviceId, true);
                    await Task.Yield();
                }
                else
                {
                    await this.LoginCommand.ExecuteAsync(null);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to customize your look.  " + ex.Message);
            }
            finally
            {
                // Cleared on every path, so a failure does not block later taps.
                this.isBusy = false;
            }
        }

        private async void GroupRideService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Responds only when Enabled changes to false; becoming enabled leaves the switches as
            // they are.
            if (e.PropertyName == nameof(IGroupRideService.Enabled) && !this.groupRideService.Enabled)
            {
                // Toggle off sharing of all groups when Group Ride has been disabled
                await this.ToggleOffSharingForOtherGroups();
            }
        }

        /// <summary>
        /// Raises change notifications for every property derived from the device list or the
        /// selected device, so bindings read them again after devices change.
        /// </summary>
        private void RaisePropertyChangedForAllDevicesProperties()
        {
            this.RaisePropertyChanged(nameof(this.Devices));
            this.RaisePropertyChanged(nameof(this.HasMultipleDevices));
            this.RaisePropertyChanged(nameof(this.SelectedVehicleIcon));
            this.RaisePropertyChanged(nameof(this.ProfileColor));
            this.RaisePropertyChanged(nameof(this.SelectedVehicleImageColor));
            this.RaisePropertyChanged(nameof(this.VehicleName));
            this.RaisePropertyChanged(nameof(this.ProfileHandle));
            this.RaisePropertyChanged(nameof(this.SelectedVehicleLocationServiceDisabled));

            this.RaisePropertyChanged(nameof(this.IsCurrentDeviceSharingLocation));
            _ = this.showDebugInfo;
        }



        #endregion
    }
}
