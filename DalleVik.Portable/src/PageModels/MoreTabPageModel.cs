/*
 * The view model for the "more" tab. It offers navigation commands, a prefilled support email, a
 * metric-units toggle and a logout flow. The constructor stores the injected services and builds
 * most commands once, while several command getters build a fresh CommandEx on every read.
 * OnNavigatedTo loads the configuration and user record to fill DeviceGuid, UserInfo and the
 * visibility flags, and it runs again whenever an AuthenticationStateChangedMessage arrives.
 * Logout first confirms with the user, checks that the sign-in host is reachable and syncs, then
 * stops recording, clears the sign-in cookie, wipes local data, resets the configuration and moves
 * the authentication state machine.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Acr.UserDialogs;
using Splat;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels 
{
	/// <summary>
	/// IEnableLogger supplies the this.Log() calls used for the warnings in the logout paths.
	/// </summary>
	public class MoreTabPageModel : PageModelBase, Splat.IEnableLogger
	{
		private ConfigurationRepository configurationRepository;
        private UserRepository userRepository;
        /// <summary>
        /// Backing field for LogoutCommand, created lazily on the first read of that property.
        /// </summary>
        private CommandEx logoutCommand;
        private AuthenticationStateMachine authenticationStateMachine;
        private OfflineMapManager mapManager;
        private RideRecordingRepository rideRepository;
        private RideRecordingServiceBase rideRecordingService;
        private WaypointRepository waypointRepository;
        private TroubleCodeRepository troubleCodeRepository;
        private BuddyTrackServiceBase buddyTrackService;
        /// <summary>
        /// Used only in ConfirmLogoutAndSync to check whether the sign-in logout host is reachable
        /// before syncing.
        /// </summary>
        private XLabs.Platform.Services.INetwork network;
        private DalleVik.Portable.BluetoothLink.ILinkDataHandler linkDataHandler;
        /// <summary>
        /// Pushes local data to the server during logout; a failed sync lets the user choose
        /// whether to log out anyway.
        /// </summary>
        private ISynchronizer synchronizer;

        public MoreTabPageModel(XLabs.Platform.Device.IDevice device, 
                DalleVik.Portable.Storage.ConfigurationRepository repository, 
                DalleVik.Portable.Storage.UserRepository userRepository,
                BuddyTrackServiceBase buddyTrackService,
                DalleVik.Portable.Services.RideRecordingServiceBase rideRecordingService,
                DalleVik.Portable.Storage.RideRecordingRepository rideRepository,
                DalleVik.Portable.Storage.WaypointRepository waypointRepository,
                TroubleCodeRepository troubleCodeRepository,
                DalleVik.Portable.Models.AuthenticationStateMachine authenticationStateMachine, 
                OfflineMapManager mapManager,
                ISynchronizer synchronizer,
                XLabs.Platform.Services.INetwork network,
                DalleVik.Portable.BluetoothLink.ILinkDataHandler linkDataHandler)
		{
            this.network = network;
			this.configurationRepository = repository;
			// Assigned through the property rather than the field, so listeners are told that
			// ShowEmailCommand, whose email body reads device fields, has changed.
			this.IDevice = device;
            this.userRepository = userRepository;
            this.authenticationStateMachine = authenticationStateMachine;
            this.buddyTrackService = buddyTrackService;
            this.mapManager = mapManager;
            this.rideRepository = rideRepository;
            this.rideRecordingService = rideRecordingService;
            this.waypointRepository = waypointRepository;
            this.troubleCodeRepository = troubleCodeRepository;
            this.linkDataHandler = linkDataHandler;
            this.synchronizer = synchronizer;

            // These commands are created once here; their setters are private and raise
            // PropertyChanged only when the reference changes.
            this.ShowDebugPage = new CommandEx(() =>
            {
                this.NavigateTo<ConfigurationPageModel>();
            }, "ShowDebugPage");

            this.ShowWelcomeWalkthroughPage = new CommandEx(() => 
            {
                this.NavigateToModal<WelcomeWalkthroughPageModel>();
                
            }, "ShowWelcomeWalkthroughPage");

            this.ShowPrivacyPolicy = new CommandEx(() =>
            {
                this.NavigateTo<PrivacyPolicyPageModel>();

            }, "ShowPrivacyPolicy");

            this.ShowRecordingsViewPage = new CommandEx(() => 
            {
                this.NavigateTo<RecordingsPageModel>();
            }, "ShowRecordingsViewPage");

            this.ShowStatePicker = new CommandEx(() => 
            {
                this.NavigateToModal<OfflineMapPageModel>(requireNavigation: true);
                
            }, "ShowStatePicker");

            this.ShowTermsAndConditions = new CommandEx(() => 
            {
                this.NavigateTo<TermsAndConditionsPageModel>();
            }, "ShowTermsAndConditions");

            // The async lambda awaits GoBack, so navigation back completes inside the command's
            // execution.
            this.DoneCommand = new CommandEx(async () =>
            {
                await this.GoBack();
                
            }, "MoreTabDone");

            // On any authentication change, OnNavigatedTo reruns with null arguments and its task
            // is kept in OnNavigatedToStatus. This refreshes the user fields without navigating;
            // null is acceptable because OnNavigatedTo never reads its argument.
            this.SubscribeOnMainThread<AuthenticationStateChangedMessage>(msg =>
                {
                    this.OnNavigatedToStatus = this.OnNavigatedTo(null);
                });
		}
        		
        /// <summary>
        /// Set only from OnNavigatedTo, copied from the user's IsPreviewFeatureUser flag. If no
        /// user exists it keeps its last value.
        /// </summary>
        bool shouldShowFuriousConnect;
        public bool ShouldShowFuriousConnect
        {
            get { return shouldShowFuriousConnect; }
            private set
            {
                if (shouldShowFuriousConnect == value) return;

                shouldShowFuriousConnect = value;
                this.RaisePropertyChanged ("ShouldShowFuriousConnect");
            }
        }

        /// <summary>
        /// True while a user record exists; OnNavigatedTo sets it to false when userRepository.Get
        /// returns null.
        /// </summary>
        bool shouldShowLogout;
        public bool ShouldShowLogout
        {
            get { return shouldShowLogout; }
            private set
            {
                if (shouldShowLogout == value) return;

                shouldShowLogout = value;
                this.RaisePropertyChanged ("ShouldShowLogout");
            }
        }

        private XLabs.Platform.Device.IDevice iDevice;
        public XLabs.Platform.Device.IDevice IDevice {
            get {
                return iDevice;
            }
            set {
                if (iDevice == value) return;

                this.iDevice = value;
                // Raising ShowEmailCommand makes bindings read the getter again, which builds a
                // new command whose email body holds the new device details.
                this.RaisePropertyChanged ("ShowEmailCommand");
                this.RaisePropertyChanged ("IDevice");
            }
        }

        /// <summary>
        /// True only when the link is connected and the user is authenticated. Nothing in this
        /// class raises PropertyChanged for it, so bindings see it only when they read it again.
        /// </summary>
        public bool IsLinkConnected
        {
            get 
            {
                return this.linkDataHandler.IsConnected && this.authenticationStateMachine.IsAuthenticated;
            }
        }

        string deviceGuid;
        public string DeviceGuid
        {
            get {
                return deviceGuid;
            }
            private set
            {
                // Ordinal comparison skips notifications when OnNavigatedTo writes the same GUID
                // string again.
                if (string.Equals(deviceGuid, value, StringComparison.Ordinal)) return;

                this.deviceGuid = value;
                this.RaisePropertyChanged("ShowEmailCommand");
                this.RaisePropertyChanged("BuildAndDeviceInfo");
                this.RaisePropertyChanged("DeviceGuid");
            }
        }

        /// <summary>
        /// Joins version and build number with a dash; for example, Version "2.1" and BuildNumber
        /// "45" give "2.1-45".
        /// </summary>
        public string AppVersion {
            get {
                return string.Format("{0}-{1}", AppConfig.Version, AppConfig.BuildNumber);
            }
        }

        public string BuildAndDeviceInfo {
            get {
                // Continuing that example, this gives "<AppDisplayName> version 2.1-45".
                return string.Format("{0} version {1}", AppConfig.AppDisplayName, AppVersion);
            }
        }

        string userInfo;
        public string UserInfo {
            get {
                return userInfo;
            }
            private set
            {
                // Written only when a user record exists; an unchanged email raises no
                // notification.
                if (string.Equals(userInfo, value, StringComparison.Ordinal)) return;

                this.userInfo = value;
                this.RaisePropertyChanged ("UserInfo");
            }
        }

        CommandEx showDebugPage;
        public CommandEx ShowDebugPage {
            get {
                return showDebugPage;
            }
            private set {
                if (showDebugPage == value) return;

                showDebugPage = value;
                this.RaisePropertyChanged ("ShowDebugPage");
            }
        }

        CommandEx showGeneratorReadPage;
        public CommandEx ShowGeneratorReadPage {
            get {
                return showGeneratorReadPage;
            }
            private set {
                if (showGeneratorReadPage == value) return;

                showGeneratorReadPage = value;
                this.RaisePropertyChanged ("ShowGeneratorReadPage");
            }
        }

        CommandEx showPrivacyPolicy;
        public CommandEx ShowPrivacyPolicy {
            get {
                return this.showPrivacyPolicy;
            }
            private set {
                if (this.showPrivacyPolicy == value) return;

                this.showPrivacyPolicy = value;
                this.RaisePropertyChanged ("ShowPrivacyPolicy");
            }
        }

        CommandEx showRecordingsViewPage;
        public CommandEx ShowRecordingsViewPage {
            get {
                return showRecordingsViewPage;
            }
            private set {
                if (showRecordingsViewPage == value) return;

                showRecordingsViewPage = value;
                this.RaisePropertyChanged ("ShowRecordingsViewPage");
            }
        }

        CommandEx showStatePicker;
        public CommandEx ShowStatePicker {
            get {
                return showStatePicker;
            }
            private set {
                if (showStatePicker == value) return;

                showStatePicker = value;
                this.RaisePropertyChanged ("ShowStatePicker");
            }
        }

        CommandEx showTermsAndConditions;
        public CommandEx ShowTermsAndConditions {
            get {
                return showTermsAndConditions;
            }
            private set {
                if (showTermsAndConditions == value) return;

                showTermsAndConditions = value;
                this.RaisePropertyChanged ("ShowTermsAndConditions");
            }
        }

        CommandEx showWelcomeWalkthroughPage;
        public CommandEx ShowWelcomeWalkthroughPage {
            get {
                return showWelcomeWalkthroughPage;
            }
            private set {
                if (showWelcomeWalkthroughPage == value) return;

                this.showWelcomeWalkthroughPage = value;
                this.RaisePropertyChanged ("ShowWelcomeWalkthroughPage");
            }
        }

        /// <summary>
        /// Each read builds a new ExternalContact and returns its email command, so the contents
        /// reflect the device and DeviceGuid at the moment the binding reads it.
        /// </summary>
        public CommandEx ShowEmailCommand
        {
            get
            {
                var manufactuer = this.IDevice.Manufacturer;
                var model = this.IDevice.HardwareVersion;
                var firmwareVersion = "iOS " + IDevice.FirmwareVersion;
                // The firmware line starts with "iOS " on every platform except Android, which
                // gets "Android ".
                if (Device.OS == TargetPlatform.Android)
                    firmwareVersion = "Android " + IDevice.FirmwareVersion;

                // The body lists manufacturer, hardware version, firmware and DeviceGuid on
                // separate lines, and the subject combines AppSku with AppVersion.
                var externalContact = new ExternalContact
                {
                    EmailAddress = "support@vendor.example",
                    EmailBody = 
                        "I would like to report a bug...\n\n\n" +
                        "Device Info:\n " +
                        manufactuer + "\n" +
                        model + "\n" +
                        firmwareVersion + "\n" +
                        "DeviceId:" + this.DeviceGuid,
                    EmailSubject = "Bug report for " + AppConfig.AppSku + " " + this.AppVersion
                };
                return externalContact.NavigateToEmailCommand;
            }
        }

        /// <summary>
        /// A new command is built on every read rather than cached like the constructor's commands.
        /// </summary>
        public CommandEx ShowLinkReflashPageModal
        {
            get
            {
                return new CommandEx(() => 
                {
                    this.NavigateToModal<LinkReflashPageModel>(requireNavigation: true);
                }, "ShowLinkReflashPage");
            }
        }

        CommandEx doneCommand;
        public CommandEx DoneCommand
        {
            get
            {
                return doneCommand;
            }
            private set
            {
                if (doneCommand == value) return;
                doneCommand = value;
                this.RaisePropertyChanged("DoneCommand");
            }
        }

        /// <summary>
        /// Also rebuilt on every read; it opens the external URI rather than an in-app page.
        /// </summary>
        public CommandEx ShowOwnersPortal
        {
            get
            {
                return new CommandEx(() => 
                {
                    this.NavigateToExternalUri("http://vendor.example");
                }, "ShowOwnersPortal");
            }
        }

        public CommandEx ShowFuriousStatus
        {
            get
            {
                return new CommandEx(() => 
                {
                    this.NavigateTo<FuriousStatusPageModel>();
                }, "ShowFuriousStatus");
            }
        }
        		
		/// <summary>
		/// Built once on first access, with CanLogout as its can-execute check, so the button is
		/// disabled while the authentication state is None.
		/// </summary>
		public CommandEx LogoutCommand
		{
			get 
			{ 
				return logoutCommand ??
					(logoutCommand = new CommandEx (Logout, CanLogout, "LogoutCommand"));
			}
		}

        public CommandEx UpdateUseMetricUnitsCommand
        {
            get
            {
                // The command parameter must be a boxed bool, otherwise the cast throws. The
                // preference is saved first, then the static ModelBase flag is updated, and only
                // then is UseMetricChangedMessage published.
                return new CommandEx(async (newValue) => 
                {
                    var useMetric = (bool)newValue;
                    await this.configurationRepository.Upsert(config => config.UseMetricUnits = useMetric);
                    ModelBase.StaticUseMetricUnits = useMetric;
                    this.Publish<UseMetricChangedMessage>(new UseMetricChangedMessage(useMetric));
                }, null, "UpdateUseMetricUnitsCommand");
            }
        }

		protected async override Task OnNavigatedTo (PageModelNavigationEventArgs navEventArgs)
		{
			// Reads the configuration on each visit so DeviceGuid follows the stored value, for
			// example after logout resets the configuration.
			var config = await this.configurationRepository.Get();
			this.DeviceGuid = config.DeviceGuid.ToString();
			// A null user means logged out: only ShouldShowLogout is cleared, and UserInfo and
			// ShouldShowFuriousConnect keep their earlier values.
			var user = await this.userRepository.Get();
            if (user != null)
            {
                ShouldShowFuriousConnect = user.IsPreviewFeatureUser;
                ShouldShowLogout = true;
                UserInfo = user.Email;
            }
            else
            {
                ShouldShowLogout = false;
            }
		}

        /// <summary>
        /// Logout is allowed in every authentication state except None.
        /// </summary>
        bool CanLogout()
        {
            return this.authenticationStateMachine.CurrentState != 
                DalleVik.Portable.Models.AuthenticationState.None;
        }

        /// <summary>
        /// Stops early if ConfirmLogoutAndSync returns false, so no local data is touched unless
        /// the user confirmed and either the sync succeeded or they accepted logging out without
        /// it.
        /// </summary>
        async Task Logout()
        {
            var confirmationAccepted = await this.ConfirmLogoutAndSync();
            if (!confirmationAccepted)
                return;

            IProgressDialog progressDialog = null;
            // Shows a loading dialog that stays up through the teardown below and is hidden at the
            // end.
            progressDialog = this.DialogService.Loading(
                "Logging out...",
                null, null, true, null);
            // Recording and group tracking are stopped before the rides and other local data below
            // are deleted.
            if (this.rideRecordingService.IsRecording)
                await this.rideRecordingService.StopRecording();

            if (this.buddyTrackService.GroupRideActive)
                this.buddyTrackService.StopGroupRideTracking();

            // Runs before the user record is deleted and the state machine moves to Logout,
            // because it asks the state machine for a bearer header.
            await this.ClearAuth0Cookie(); 

            // The deletes are hard, so waypoints and trouble codes are removed only from this
            // device and the deletion is not synchronized.
            await this.waypointRepository.DeleteAll(softDelete: false);
            // Removes every ride together with its files from the device.
            await this.rideRepository.HardDeleteAllRidesAndFiles();
            // syncDelete is false, so trouble codes are removed only locally;
            // sendMessageOnComplete asks the repository to announce completion.
            await this.troubleCodeRepository.DeleteAll(syncDelete: false, sendMessageOnComplete: true);
            await this.userRepository.Delete();
            this.mapManager.UninstallAllPackages();
            // Resets the stored configuration through its Initialize method, after the data that
            // belongs to the user has been removed.
            await this.configurationRepository.Upsert(config => config.Initialize());
            // The state change here also triggers the AuthenticationStateChangedMessage
            // subscription when that message is published, refreshing this page's fields.
            this.authenticationStateMachine.MoveNext(AuthenticationStateTransitionName.Logout);

            // go back to the welcome walkthrough
            this.NavigateToModal<WelcomeWalkthroughPageModel>();

            if (progressDialog != null && progressDialog.IsShowing)
                progressDialog.Hide();
        }

        /// <summary>
        /// Returns true to proceed with logout, either after a successful sync or after a second
        /// confirmation following a failed sync. It returns false if the user declines, if the
        /// logout host is unreachable, or if the user declines after a failed sync.
        /// </summary>
        async Task<bool> ConfirmLogoutAndSync()
        {
            // The reachability check starts before the confirmation dialog, so it runs while the
            // user reads the prompt. ContinueWith wraps the inner Task<bool>, so the code later
            // blocks on Result for the outer task and then awaits the inner one. Each check times
            // out after 3 seconds.
            var syncTask = this.configurationRepository.Get()
                .ContinueWith(config => this.network.IsReachable(config.Result.Auth0Logout.DnsSafeHost, TimeSpan.FromSeconds(3.0)));

            var confirmLogoutResult = await this.DialogService.ConfirmAsync(
                GlobalAlert.ConfirmLogoutDialogPrompt.GetDisplayValue(),
                GlobalAlert.ConfirmLogoutDialogTitle.GetDisplayValue());

            if (!confirmLogoutResult)
                return false;

            // see if we have connectivity before we start syncing...if there is
            // no connectivity, no need to try to sync...let's just tell the user
            // and bail
            var isReachable = await syncTask.Result;
            // Being offline blocks logout entirely, since the sync and the cookie request both
            // need the network.
            if (!isReachable)
            {
                await this.DialogService.AlertAsync(
                    GlobalAlert.CannotLogoutWhileOfflineTitle.GetDisplayValue(),
                    GlobalAlert.CannotLogoutWhileOfflineMessage.GetDisplayValue());

                return false;
            }

            // This loading dialog covers only the sync and is hidden as soon as SynchronizeAll
            // returns.
            var progressDialogSync = this.DialogService.Loading(
                "Syncing...",
                null, null, true, null);

            // all good, we have connectivity - attempt the sync
            var syncSuccess = await this.synchronizer.SynchronizeAll();
            progressDialogSync.Hide();

            if (syncSuccess)
                return true;

            // A failed sync does not stop logout by itself; the user is asked again, this time
            // with the without-sync prompt.
            var confirmLogoutWithoutSyncResult = await this.DialogService.ConfirmAsync(
                GlobalAlert.ConfirmLogoutWithoutSyncDialogPrompt.GetDisplayValue(),
                GlobalAlert.ConfirmLogoutDialogTitle.GetDisplayValue());

            if (!confirmLogoutWithoutSyncResult)
            {
                // Both outcomes are logged as warnings so a failed sync stays visible whatever the
                // user chooses.
                this.Log().Warn("Sync failed during logout attempt - user bailed.");
                return false;
            }

            this.Log().Warn("Sync failed during logout attempt - user continued.");
            return true;
        }

        /// <summary>
        /// Sends a GET to the configured Auth0Logout URI with a JSON Accept header and a bearer
        /// header. Only the response headers are awaited.
        /// </summary>
        async Task ClearAuth0Cookie()
        {
            var config = await this.configurationRepository.Get();

            using (var client = new HttpClient())
            {
                client.BaseAddress = config.Auth0BaseAddress;
                client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // The header is generated before the request and outside the try block, so a
                // failure here propagates to Logout rather than being logged.
                client.DefaultRequestHeaders.Authorization =
                    await this.authenticationStateMachine.GenerateBearerAuthenticationHeader();

                // issue a request to the logout URL to destroy any cached cookies on the device
                // that auth0 has provided.
                try
                {
                    // Request failures are caught and logged, so an unreachable or failing sign-in
                    // service does not stop the rest of the logout.
                    await client.GetAsync (config.Auth0Logout, HttpCompletionOption.ResponseHeadersRead);
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, "The sign-in service's logout request failed.");
                }
            }
        }
    }
}
