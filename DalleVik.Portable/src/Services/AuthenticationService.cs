/*
 * Coordinates sign-in, sign-up, guest mode and logout, keeping the stored user record, the auth
 * state service and any bound UI in step. The constructor subscribes to logout and auth-state
 * messages and starts Initialize on a background thread. Initialize, under a mutex, finishes any
 * logout still flagged in the app properties, loads the stored user and auth state, and then
 * either logs out or attaches the user. Login and Signup go through DisplayLoginUi, whose result
 * goes to ProcessLoginResponse or falls back to guest mode. Logout is serialized by its own mutex;
 * it can confirm and sync, wipe user content and configuration, clear the Auth0 session, and stop
 * recording and group rides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

using Splat;

using DalleVik.Portable.AppState;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using DalleVik.RemoteOperations.Models;

namespace DalleVik.Portable.Services
{
	public class AuthenticationService : IAuthenticationService, ISupportAuthToken, IEnableLogger, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Key under which an in-progress logout is flagged in the shared app properties rather
		/// than in a field. Initialize reads it to decide whether to force a logout before loading
		/// the user.
		/// </summary>
		protected const string UserLogoutIsInProgressPropertyName = "UserIsLoggingOut";

		/// <summary>
		/// Serializes Initialize. Logout uses the separate mutex below, so Initialize can call
		/// Logout while holding this one without blocking on itself.
		/// </summary>
		private readonly SafeMutex loadingAuthMutex = new SafeMutex();
		private readonly SafeMutex logoutSemaphore = new SafeMutex();

		private bool isInitialized;

		/// <summary>
		/// Set true only after the user and auth state have loaded. A failure resets it to false,
		/// so a later Initialize call tries again.
		/// </summary>
		public bool IsInitialized
		{
			get { return isInitialized; }
			protected set
			{
				if(isInitialized == value)
					return;

				isInitialized = value;
				RaisePropertyChanged(nameof(IsInitialized));
			}
		}

		protected readonly ISingletonRepository<User> userRepository;

		private readonly IConfigurationService configService;
		private readonly IAuthStateService authService;
		private readonly INetworkConnectivityService networkConnectivityService;
		private readonly ILoginUIService loginService;
		private readonly IEventHub eventHub;
		private readonly IUserDialogs dialogService;
		private readonly Func<ISynchronizer> synchronizerResolver;
		private readonly IAppCurrentProperties appCurrentProperties;
		private readonly IRideRecordingService rideRecordingService;
		private readonly IFeatureService featureService;
		private readonly IGroupRideService groupRideService;
		private readonly IThreadInvocationHelper threadHelper;
		private readonly IOwnersServiceClient ownersServiceClient;
		private readonly ICheckInContactService checkInContactService;
		private readonly IWipeoutService wipeoutService;
		private readonly IHttpServiceClient httpClient;

		private object logoutMessageToken;
		private object authstateMessageToken;

		/// <summary>
		/// Only the presence of the key counts, not its stored value. The setter adds or removes
		/// the key and raises a change only when the state actually flips.
		/// </summary>
		public bool LogoutIsInProgress
		{
			get
			{
				var logoutInProgress = false;
				if(appCurrentProperties.HasProperty(UserLogoutIsInProgressPropertyName))
				{
					logoutInProgress = true;
				}

				return logoutInProgress;
			}
			set
			{
				if(LogoutIsInProgress == value)
					return;

				if(value)
				{
					if(!appCurrentProperties.HasProperty(UserLogoutIsInProgressPropertyName))
					{
						appCurrentProperties.SetProperty(UserLogoutIsInProgressPropertyName, true);
					}
				}
				else
				{
    				if(appCurrentProperties.HasProperty(UserLogoutIsInProgressPropertyName))
					{
						appCurrentProperties.RemoveProperty(UserLogoutIsInProgressPropertyName);
					}
				}

				RaisePropertyChanged(nameof(LogoutIsInProgress));
			}
		}

		/// <summary>
		/// Initialize is not awaited here, so IsInitialized can still read false right after
		/// construction. A second Initialize call waits on the mutex and then does nothing once the
		/// flag is set.
		/// </summary>
		public AuthenticationService(
			IAuthStateService authService,
			ILoginUIService loginService,
			IEventHub eventHub,
			IHttpServiceClient httpClient,
			IUserDialogs dialogService,
			INetworkConnectivityService networkConnectivityService,
			IOwnersServiceClient ownersServiceClient,
			IThreadInvocationHelper threadHelper,
			Func<ISynchronizer> synchronizer,
			ISingletonRepository<User> userRepository,
			IConfigurationService configService,
			IRideRecordingService rideRecordingService,
			IFeatureService featureService,
			IGroupRideService groupRideService,
			ICheckInContactService checkInContactService,
			IWipeoutService wipeoutService,
			IAppCurrentProperties appCurrentProperties)
		{
			this.authService = authService;
			this.loginService = loginService;
			this.threadHelper = threadHelper;
			this.eventHub = eventHub;
			this.dialogService = dialogService;
			this.networkConnectivityService = networkConnectivityService;
			this.ownersServiceClient = ownersServiceClient;
			this.checkInContactService = checkInContactService;
			this.httpClient = httpClient;
			this.appCurrentProperties = appCurrentProperties;

			synchronizerResolver = synchronizer;
			this.userRepository = userRepository;
			this.configService = configService;

			this.rideRecordingService = rideRecordingService;
			this.featureService = featureService;
			this.groupRideService = groupRideService;
			this.wipeoutService = wipeoutService;

			UserHasTappedLogoutButton = false;
			UserHasTappedLoginButton = false;
			
			SubscribeToMessages();

			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				await Initialize();
			});
		}

		public async Task Initialize()
		{
			var isLocked = false;
			try
			{
				isLocked = await loadingAuthMutex.WaitAsync();
				if(!IsInitialized)
				{
					// Because the flag is already set, Logout treats this as a forced logout. It
					// skips confirmation, dialogs and stopping services but still wipes content
					// and configuration, which runs before the user is read below.
					if(LogoutIsInProgress)
					{
						await Logout(true, true, false);
					}

					var user = await userRepository.Get(false).ConfigureAwait(false);
					await authService.Get();

					IsInitialized = true;

					// A stored user whose auth state is not Authenticated gets its auth state
					// logged out. Otherwise the user, possibly null, is attached and its check-in
					// contacts refreshed.
					if(user != null && authService.CurrentState != AuthenticationState.Authenticated)
					{
						await authService.Upsert(a => a.LogOut());
					}
					else
					{
						authService.CurrentUser = user;

						await UpdateCheckinContacts(user);
					}
				}
			}
			catch(Exception e)
			{
				IsInitialized = false;
				this.Log().Error(e);
			}
			finally
			{
				if(isLocked)
				{
					loadingAuthMutex.Release();
				}

				// Raised on every call, including calls that found the service already
				// initialized.
				RaiseAuthenticationPropertyChanges();
			}
		}

		/// <summary>
		/// Contacts are treated as equal when email, rider id, phone and full name all match, so
		/// ReplaceAndPreserveEqualItems can recognise the same contact. A null or empty service
		/// result clears the user's list. A null user is ignored.
		/// </summary>
		public async Task UpdateCheckinContacts(User user)
		{
			if(user == null)
			{
				return;
			}

			var contacts = await checkInContactService.GetCheckInContacts();

			var comp = new DelegateEqualityComparer<CheckInContact>((a, b) =>
			{
				return a.Email == b.Email 
				&& a.RiderId == b.RiderId && a.Phone == b.Phone
				&& a.FullName == b.FullName;
		 	}, g => g.GetHashCode());

			if (contacts != null && contacts.Any())
			{
				user.CheckInContacts.ReplaceAndPreserveEqualItems(contacts, comp);
			}
			else
			{
				user.CheckInContacts.Clear();
			}
		}

		public bool IsUserAuthenticated
		{
			get { return authService.CurrentState == AuthenticationState.Authenticated; }
		}

		public AuthState CurrentAuthenticatedUser
		{
			get { return authService.CurrentAuthenticatedUser; }
		}

		public UserProfileDetail CurrentAuthenticatedUserProfile
		{
			get { return authService.CurrentAuthenticatedUser?.Profile; }
		}

		private bool userHasTappedLogoutButton;

		public bool UserHasTappedLogoutButton
		{
			get { return userHasTappedLogoutButton; }
			set
			{
				if(userHasTappedLogoutButton == value)
					return;

				userHasTappedLogoutButton = value;
				RaisePropertyChanged(nameof(UserHasTappedLogoutButton));
			}
		}

		private bool userHasTappedLoginButton;

		public bool UserHasTappedLoginButton
		{
			get { return userHasTappedLoginButton; }
			set
			{
				if(userHasTappedLoginButton == value)
					return;

				userHasTappedLoginButton = value;
				RaisePropertyChanged(nameof(UserHasTappedLoginButton));
			}
		}

		private bool showDebugInfo;

		/// <summary>
		/// Returns at once when already authenticated. Otherwise the user's choice, Login or
		/// Continue As Guest, is tagged in analytics, and authentication is read again after the
		/// delay.
		/// </summary>
		public async Task<bool> EnsureLoggedIn(string message)
		{
			var is_Logged_in = IsUserAuthenticated;

			if(IsUserAuthenticated == false)
			{
				var login = await dialogService.ConfirmAsync(
					message,
					StringResources.AccountRequiredText,
					StringResources.ContinueText,
					StringResources.CancelText);

				var attrs = new Dictionary<string, string>();
				if(login)
				{
					attrs.Add("Selection", "Login");
					await Login();
				}
				else
				{
					attrs.Add("Selection", "Continue As Guest");
				}

				App.Localytics.TagEvent(AnalyticsEventTags.Authentication.AskToSignIn, attrs);

				// fix for race condition
				await Task.Delay(800);

				// Taken from the current state rather than from Login, so declining returns false
				// unless another path authenticated in the meantime.
				is_Logged_in = IsUserAuthenticated;

				RaiseAuthenticationPropertyChanges();
			}

			return is_Logged_in;
		}

		/// <summary>
		/// Unlike Signup, this does not return early while the tap flag is set. The flag is raised
		/// and then cleared about 500 ms later by the background reset.
		/// </summary>
		public async Task Login()
		{
			try
			{
				if(IsUserAuthenticated)
				{
					UserHasTappedLoginButton = false;
					return;
				}

				UserHasTappedLoginButton = true;

				ResetUserHasTappedLoginButton();

				if(!networkConnectivityService.CanMakeNetworkCall())
				{
					await dialogService.ShowAndLogErrorMessage(StringResources.GlobalAlertNetworkConnectionNotAvailable, this);

					return;
				}

				if(!IsUserAuthenticated)
				{
					await DisplayLoginUi();
				}
			}
			finally
			{
				RaiseAuthenticationPropertyChanges();
			}
		}

		/// <summary>
		/// forceLogout is true when the flag is already set on entry, as with the call from
		/// Initialize. A forced run skips the state check, the tap guard, confirmation, the
		/// progress dialog, the error alert and stopping services, but always wipes. A non-forced
		/// call with sync false skips confirmation and the wipe, and only stops services and tags
		/// the event. Every early return yields false, and the finally block clears the flag in all
		/// cases.
		/// </summary>
		public async Task<bool> Logout(bool navigateToLoginScreen = true, bool sync = true, bool bypassConfirmation = false)
		{
			var isLocked = false;
			try
			{
				isLocked = await logoutSemaphore.WaitAsync();

				var forceLogout = LogoutIsInProgress;

				if(forceLogout == false)
				{
					LogoutIsInProgress = true;
				}

				// Guests can log out too; only the None state blocks a non-forced logout.
				if(CanLogoutAsUserOrGuest() == false && forceLogout == false)
				{
					return false;
				}

				// Ignores a second tap made within the 500 ms before the reset clears the flag.
				if(UserHasTappedLogoutButton && forceLogout == false)
				{
					return false;
				}

				if(forceLogout == false)
				{
					UserHasTappedLogoutButton = true;
					ResetUserHasTappedLogoutButton();
				}

				if(forceLogout == false
					&& bypassConfirmation == false
					&& sync)
				{
					if(await ConfirmLogoutAndSync() == false)
					{
						return false;
					}
				}

				Acr.UserDialogs.IProgressDialog progressDialog = null;

				if(forceLogout == false)
				{
					// With bypassConfirmation the loading dialog shows no text.
					var message = bypassConfirmation ? String.Empty : StringResources.LoginPageModelLoggingOut;

					progressDialog = dialogService.Loading(message, show: false);
					progressDialog.Show();
				}

				if(sync || forceLogout)
				{
					App.Localytics.SetCustomerId(null);

					await wipeoutService.RemoveUserGeneratedContent();

					await RemoveUserAndResetConfig();

					// A failed Auth0 logout only alerts on non-forced runs, and it does not stop
					// the rest of the logout.
					if(await ClearAuth0Cookie() == false && forceLogout == false)
					{
						dialogService.Alert(StringResources.LogoutErrorText, StringResources.LogoutErrorTitle);
					}
				}

				if(forceLogout == false)
				{
					await StopActiveServices();
				}

				App.Localytics.TagEvent(AnalyticsEventTags.Authentication.Logout);

				// The dialog is hidden through the thread helper and only if it is still showing.
				if(progressDialog?.IsShowing ?? false)
				{
					threadHelper.BeginInvoke(() =>
					{
						progressDialog.Hide();
					});
				}
			}
			finally
			{
				LogoutIsInProgress = false;
				if(isLocked)
				{
					logoutSemaphore.Release();
				}

				RaiseAuthenticationPropertyChanges();
			}

			return true;
		}

		/// <summary>
		/// Returns early while the tap flag is set, so a repeat tap within 500 ms is ignored. With
		/// no network it shows the error and drops into guest mode instead of leaving the user
		/// unauthenticated.
		/// </summary>
		public async Task Signup()
		{
			try
			{
				if(UserHasTappedLoginButton)
				{
					return;
				}

				if(IsUserAuthenticated)
				{
					UserHasTappedLoginButton = false;
					return;
				}

				UserHasTappedLoginButton = true;

				ResetUserHasTappedLoginButton();

				if(!networkConnectivityService.CanMakeNetworkCall())
				{
					await dialogService.ShowAndLogErrorMessage(StringResources.GlobalAlertNetworkConnectionNotAvailable, this);
					await ContinueAsGuest();
					return;
				}

				if(!IsUserAuthenticated)
				{
					await DisplayLoginUi(true);
				}
			}
			finally
			{
				RaiseAuthenticationPropertyChanges();
			}
		}

		public async Task ContinueAsGuest()
		{
			// We don't reset the config when continuing as guest (Config is reset if guest logs out)
			await authService.Upsert(a => a.ContinueAsGuest());

			RaiseAuthenticationPropertyChanges();
		}

		/// <summary>
		/// The login UI is pre-filled with the email from the stored auth state. An exception whose
		/// message contains "UserCancel" is silent, and any exception leaves auth null. A null
		/// result or missing profile goes to ProcessNullLoginResponse, which falls back to guest
		/// mode when not authenticated.
		/// </summary>
		public async Task DisplayLoginUi(bool isSignUp = false)
		{
			var cancellationTokenSource = new CancellationTokenSource();

			var authState = await authService.Get();
			AuthState auth = null;
			
			try
			{
				auth = await loginService.DisplayLoginUi(isSignUp, authState?.Profile?.Email, cancellationToken: cancellationTokenSource.Token);
			}
			catch(Exception ex)
			{
				if(!ex.Message.Contains("UserCancel"))
				{
					// if user canceled don't show alert saying login error happened
					var errorMessage = StringResources.LoginErrorUnknownTitle;
					var alertMessage = StringResources.LoginErrorUnknown + " " + ex.Message;

            		await dialogService.AlertAsync(alertMessage, errorMessage);
				}
			}

			if(auth?.Profile != null)
			{
				await ProcessLoginResponse(auth);
			}
			else
			{
				await ProcessNullLoginResponse();
			}

			cancellationTokenSource.Dispose();
		}

		/// <summary>
		/// Uses the fingerprint plugin for a biometric prompt and reports only whether it
		/// succeeded; it does not change the auth state itself.
		/// </summary>
		public async Task<bool> DisplayBiometricUi()
		{
			var config = new AuthenticationRequestConfiguration(StringResources.BiometricAuthDialogTitle,
				StringResources.BiometricAuthDialogMessage);

			var result = await CrossFingerprint.Current.AuthenticateAsync(config);

			RaiseAuthenticationPropertyChanges();

			return result.Authenticated;
		}

		/// <summary>
		/// Forces a fresh login marked as a reauth for the stored email. It returns true only when
		/// a profile comes back and does not update the local user record. Exceptions from the
		/// login UI are not caught here.
		/// </summary>
		public async Task<bool> DisplayReauthUi()
		{
			var cancellationTokenSource = new CancellationTokenSource();

			var authState = await authService.Get();
			
			var auth = await loginService.DisplayLoginUi(false, authState?.Profile?.Email, forceLogin: true, isReauth: true, cancellationToken: cancellationTokenSource.Token);

			cancellationTokenSource.Dispose();

			RaiseAuthenticationPropertyChanges();
			
			if(auth?.Profile != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Fire-and-forget: clears the tap flag about 500 ms later on a background thread.
		/// </summary>
		public void ResetUserHasTappedLoginButton()
		{
			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				await Task.Delay(500);

				UserHasTappedLoginButton = false;
			});
		}

		public string GetAuthenticationToken()
		{
			// Null when there is no authenticated auth state.
			return CurrentAuthenticatedUser?.AccessToken;
		}

		/// <summary>
		/// Posted to the main thread without being awaited. An InvalidOperationException whose
		/// message mentions Xamarin.Forms.Init is swallowed, so notifications raised before Forms
		/// starts do not fail. Other exceptions are rethrown inside the posted task.
		/// </summary>
		protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			threadHelper.InvokeOnMainThreadAsync(() =>
			{
				var changed = PropertyChanged;

				if(changed != null)
				{
					try
					{
						changed(this, new PropertyChangedEventArgs(propertyName));
					}
					catch(InvalidOperationException ex)
					{
						if(!ex.Message.Contains("Xamarin.Forms.Init"))
						{
							throw;
						}
					}
				}
			}).Forget();
		}

		private bool CanLogoutAsUserOrGuest()
		{
			return authService.CurrentState != AuthenticationState.None;
		}

		/// <summary>
		/// UserReadyException from either service is swallowed. Any other exception leaves Logout,
		/// and its finally block still clears the flag and releases the mutex.
		/// </summary>
		private async Task StopActiveServices()
		{
			if(rideRecordingService.IsRecording)
			{
				try
				{
					await rideRecordingService.StopRecording();
				}
				catch(UserReadyException)
				{

				}
			}

			if(groupRideService.Enabled)
			{
				try
				{
					await groupRideService.StopGroupRide();
				}
				catch(UserReadyException)
				{

				}
			}
		}

		private async Task<bool> ConfirmLogoutAndSync()
		{
			if(!await ConfirmLogout())
				return false;

			var progressDialog = dialogService.Loading(StringResources.LoginPageModelSyncing);
			var userCancelled = false;

			try
			{
				// Failures of remote store, remote delete or merged store become exceptions. They
				// lead to the prompt asking whether to log out without syncing.
				var ret = await synchronizerResolver().Synchronize(SyncType.CVC);
				ret.ThrowExceptionsForActions(SyncAction.RemoteStore,
					SyncAction.RemoteDelete,
					SyncAction.LocalAndRemoteStoreWithMerged);

				progressDialog.Hide();
			}
			catch(Exception ex)
			{
				progressDialog.Hide();

				var result = await dialogService.ConfirmAsync(StringResources.GlobalAlertConfirmLogoutWithoutSyncDialogPrompt,
																StringResources.GlobalAlertConfirm,
																StringResources.OkString,
																StringResources.CancelString);

				if(!result)
				{
					this.Log().Warn(ex, "Sync failed during logout attempt - user bailed.");
					userCancelled = true;
					return false;
				}

				this.Log().Warn(ex, "Sync failed during logout attempt - user continued.");
			}
			finally
			{
				// Cleared once the first prompt is accepted, unless the user cancels after a
				// failed sync.
				if(!userCancelled)
				{
					this.authService.CurrentUser = null;
				}

				RaiseAuthenticationPropertyChanges();
			}

			return true;
		}

		private async Task<bool> ConfirmLogout()
		{
			return await dialogService.ConfirmAsync(StringResources.GlobalAlertConfirmLogOutDialogPrompt,
				StringResources.GlobalAlertConfirm,
				StringResources.OkString,
				StringResources.CancelString);
		}

		/// <summary>
		/// The stored user is deleted and detached before configuration is reset, so nothing still
		/// refers to the deleted record.
		/// </summary>
		private async Task RemoveUserAndResetConfig()
		{
			await userRepository.Delete();
			this.authService.CurrentUser = null;

			await configService.ResetAllConfiguration();
		}

		/// <summary>
		/// Only a 200 OK response leads to deleting the stored auth state, and the result is
		/// whatever that delete returns. Any other status code, or an exception, is logged and
		/// yields false.
		/// </summary>
		private async Task<bool> ClearAuth0Cookie()
		{
			var result = false;
			try
			{
				using(var response = await httpClient.GetAsync(AppConfig.Auth0Logout, new CancellationToken(false)))
				{
					if(response.StatusCode == HttpStatusCode.OK)
					{
						result = await authService.Delete();
					}
					else
					{
						var ex = new Exception("Error when logging out, ClearAuth0Cookie()");
						var message = $"Response status code does not indicate succes, StatusCode: {response.StatusCode}";

						this.Log().Error(ex, message);
					}
				}
			}
			catch(Exception ex)
			{
				this.Log().Error(ex, "An error occurred while attempting to log the user out of Auth0 in order to clear any single-sign-on cookies set by Auth0 for that user");
			}
			finally
			{
				RaiseAuthenticationPropertyChanges();
			}

			return result;
		}

		/// <summary>
		/// Compares the rider id of the current authenticated user with the response. For example,
		/// stored rider A and response rider B, or no stored profile, deletes the local record,
		/// which is then recreated with B's name. The same rider keeps the existing record. The
		/// user is then reloaded, its contacts refreshed, and the referrer and analytics updated.
		/// </summary>
		private async Task ProcessLoginResponse(AuthState auth)
		{
			var existingUser = authService.CurrentAuthenticatedUser;
			var isOtherUser = existingUser?.Profile == null || existingUser.Profile.RiderId != auth.Profile.RiderId;
			if(isOtherUser)
			{
				await userRepository.Delete();
				authService.CurrentUser = null;
			}

			var local = await userRepository.Get(false);
			if(local == null)
			{
                await userRepository.Upsert(a => a.Name = auth.Profile.Name);
			}

			authService.CurrentUser = await userRepository.Get(false);

			await UpdateCheckinContacts(authService.CurrentUser);

			UpdateOwnersReferrer(auth.Profile);

			AddAnalyticsTrackingForUser(auth.Profile);

			App.Localytics.TagEvent(AnalyticsEventTags.Authentication.Login);

			RaiseAuthenticationPropertyChanges();

		}

		/// <summary>
		/// Analytics customer id is left unchanged when the profile has no rider id.
		/// </summary>
		private void AddAnalyticsTrackingForUser(UserProfileDetail profile)
		{
			if(string.IsNullOrEmpty(profile.RiderId))
			{
				return;
			}

			App.Localytics.SetCustomerId(profile.RiderId);
		}

		/// <summary>
		/// The referrer is reset only when the profile has none. The call is not awaited, and
		/// failures are only logged.
		/// </summary>
		private void UpdateOwnersReferrer(UserProfileDetail profile)
		{
			if(string.IsNullOrEmpty(profile.Referrer))
			{
				ownersServiceClient.SetReferrer(null).LogFaulted("Error when setting referrer", this);
			}
		}

		/// <summary>
		/// Tagged as a bad or cancelled login on every call, even when the state is already
		/// authenticated.
		/// </summary>
		private async Task ProcessNullLoginResponse()
		{
			App.Localytics.TagEvent(AnalyticsEventTags.Authentication.BadOrCancelledLogin);

			if(this.authService.CurrentState != AuthenticationState.Authenticated)
			{
				// If we didn't get an authenticated result, go to guest mode instead
				await ContinueAsGuest();
			}
		}

		private void ResetUserHasTappedLogoutButton()
		{
			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				await Task.Delay(500);

				UserHasTappedLogoutButton = false;
			});
		}

		/// <summary>
		/// The token checks keep repeated calls from registering twice. A LogoutMessage forwards
		/// its Sync value and never bypasses confirmation.
		/// </summary>
		private void SubscribeToMessages()
		{
			if(logoutMessageToken == null)
			{
				logoutMessageToken = eventHub.Subscribe<LogoutMessage>(async msg =>
				{
					await Logout(sync: msg.Sync, bypassConfirmation: false);
				});
			}

			if(authstateMessageToken == null)
			{
				authstateMessageToken = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg => { RaiseAuthenticationPropertyChanges(); });
			}
		}

		/// <summary>
		/// Reverses SubscribeToMessages and nulls the tokens, so a later subscribe registers again.
		/// </summary>
		private void UnsubscribeFromMessages()
		{
			if(logoutMessageToken != null)
			{
				eventHub.Unsubscribe<LogoutMessage>(logoutMessageToken);
				logoutMessageToken = null;
			}

			if(authstateMessageToken != null)
			{
				eventHub.Unsubscribe<AuthenticationStateChangedMessage>(authstateMessageToken);
				authstateMessageToken = null;
			}
		}

		/// <summary>
		/// Raises the three derived authentication properties together, because all of them read
		/// from the auth state service.
		/// </summary>
		private void RaiseAuthenticationPropertyChanges()
		{
			RaisePropertyChanged(nameof(IsUserAuthenticated));
			RaisePropertyChanged(nameof(CurrentAuthenticatedUser));
			RaisePropertyChanged(nameof(CurrentAuthenticatedUserProfile));
		}
	}
}
