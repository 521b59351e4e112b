/*
 * Keeps the app's single view of the signed-in user's authentication state. It loads that state
 * from the auth repository, validates it, and refreshes an expired access token through the OIDC
 * client. Get is the central path: under a static mutex it reads the stored state and logs it out
 * when it is missing, suspect, from another install or from another environment. It then refreshes
 * an expired token, swaps the result into currentAuthState and publishes a change message. Upsert
 * and Delete write through the repository and publish their own changes, and Get calls both while
 * holding the mutex, which they do not take.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Xamarin.Essentials;
using Splat;

namespace DalleVik.Portable.Services
{
    public class AuthStateService
        : BindableBase
        , IAuthStateService
        , IEnableLogger
    {
        //Lock AuthState activities -- Get/Upsert/Delete can interfeare with 
        // reading and writing AuthState depending on its current value
        static readonly SafeMutex tokenRenewalSemaphore = new SafeMutex();

        /// <summary>
        /// Last state produced by Get, Upsert or Delete. It is null until one of them sets it, and
        /// it returns to null after a successful Delete of a non-None state.
        /// </summary>
        protected AuthState currentAuthState;

        /// <summary>
        /// Non-production override read by Get: when it holds true, the access token is treated as
        /// expired. It stays null until the background load in CheckForDebugSettings completes, and
        /// Get's null-conditional check then counts it as false.
        /// </summary>
        protected IPersisted<bool> persistedHasAccessTokenExpiredSetting;

        readonly IAuthRepository authRepository;
        readonly IOidcClient authClient;
        readonly IEventHub eventHub;
        readonly INetworkConnectivityService networkConnectivityService;
        readonly IThreadInvocationHelper threadHelper;
        readonly IXamarinEssentialsService xamarinEssentialsService;

        bool showDebugInfo = false;

        User user;

        /// <summary>
        /// Per-install identifier kept in preferences. Get logs out any stored state whose
        /// non-empty AuthInstallToken differs from it.
        /// </summary>
        string authInstallToken;

        public AuthState CurrentAuthenticatedUser => currentAuthState;

        /// <summary>
        /// Derives the state from currentAuthState without taking the mutex. When the access token
        /// has expired, it still returns the current state but starts a Get in the background. A
        /// caller may therefore read a stale value once and get the corrected one after the
        /// property-change notification. An exception outside the expired branch leaves None; a
        /// failure inside it yields Anonymous.
        /// </summary>
        public AuthenticationState CurrentState
        {
            get
            {
                AuthenticationState state = AuthenticationState.None;

                try
                {
                    if (currentAuthState != null)
                    {
                        bool tokenIsExpired = authClient.HasTokenExpired(currentAuthState.AccessToken);
                        if (tokenIsExpired)
                        {
                            try
                            {
                                state = currentAuthState.CurrentState();
                                // Not awaited; the continuation only logs a faulted task, so the
                                // getter returns before the refresh finishes.
                                Get().ContinueWith(t => this.Log().Error(t.Exception, "Failed to reauthenticate user."),
                                                   TaskContinuationOptions.OnlyOnFaulted);
                            }
                            catch (Exception ex)
                            {
                                this.Log().Error(ex, "Failed to reauthenticate user.");
                                state = AuthenticationState.Anonymous;
                            }
                        }
                        else
                        {
                            state = currentAuthState.CurrentState();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, "Failed to get current state.");
                }

                return state;
            }
        }

        public User CurrentUser
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        /// <summary>
        /// True only until the first Get ends, whatever its outcome, because the finally block
        /// clears it.
        /// </summary>
        bool initialGet = true;

        public AuthStateService(IOidcClient authClient,
                                IAuthRepository authRepository,
                                IEventHub eventHub,
                                INetworkConnectivityService networkConnectivityService,
                                IConfigurationService configurationService,
                                IThreadInvocationHelper threadHelper,
                                IXamarinEssentialsService xamarinEssentialsService)
        {
            this.authClient = authClient;
            this.eventHub = eventHub;
            this.authRepository = authRepository;
            this.networkConnectivityService = networkConnectivityService;
            this.threadHelper = threadHelper;
            this.xamarinEssentialsService = xamarinEssentialsService;

            // This is checking for a preference saved with AuthStateService and is using it 
            // as an identifier token for the login. It must be unique per app install;
            // if it were the same on every device, one device logging in would take the
            // existing login on other devices.

            if (xamarinEssentialsService.PreferencesContainsKey("AuthInstallToken"))
                this.authInstallToken = xamarinEssentialsService.PreferencesGet("AuthInstallToken", string.Empty);
            else
            {
                // First run on this install: a fresh GUID is generated and saved, so later
                // launches reuse the same value.
                this.authInstallToken = Guid.NewGuid().ToString();
                xamarinEssentialsService.PreferencesSet("AuthInstallToken", authInstallToken);
            }


            // Runs before the initial Get is scheduled, but the setting loads on a background
            // thread, so that first Get may still run without the override.
            CheckForDebugSettings(configurationService);

            // Not awaited: using .Wait() ran the risk of hanging the app.
            threadHelper.InvokeOnMainThreadAsync(() => Get()).Forget();
        }

        /// <summary>
        /// Captures the old state first, so a change message is published only when a stored
        /// non-None state was removed. Deleting while already None, or a failed TryDelete, leaves
        /// memory untouched. Exceptions are logged and reported as false.
        /// </summary>
        public virtual async Task<bool> Delete()
        {
            try
            {
                AuthenticationState oldState = currentAuthState?.CurrentState() ?? AuthenticationState.None;

                bool deleted = await authRepository.TryDelete();

                if (deleted && oldState != AuthenticationState.None)
                {
                    this.Log().Info($"Changing AuthState from {oldState} to {AuthenticationState.None}...");
                    currentAuthState = null; //CurrentState will return AuthenticationState.None
                    eventHub.Publish(new AuthenticationStateChangedMessage(AuthenticationState.None));
                }

                return deleted;
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Error deleting authentication state");
                return false;
            }
        }

        /// <summary>
        /// The checks run in order, and the first one that matches decides the outcome: missing
        /// state, Anonymous on the first Get, a different install token, a different non-None
        /// environment, a non-None state without a refresh token. Otherwise Get checks expiry and
        /// may refresh the token. The log-out branches change only the object read; only the
        /// missing-state branch also calls Delete.
        /// </summary>
        public virtual async Task<AuthState> Get()
        {
            this.Log().Debug($"AuthStateService.Get()");

            // Default result if acquiring the lock throws before any state is loaded.
            AuthState authState = new AuthState().LogOut();
            bool isLocked = false;

            try
            {
                // ConfigureAwait(false) lets the rest of Get continue off the calling context,
                // which is why property changes are routed back through the thread helper at the
                // end.
                isLocked = await tokenRenewalSemaphore.WaitAsync().ConfigureAwait(false);

                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine("Entered AuthStateService.Get() mutex:" + Thread.CurrentThread.ManagedThreadId);

                authState = await GetFromRepository();

                if (authState == null)
                {
                    if (showDebugInfo)
                        System.Diagnostics.Debug.WriteLine("Logging out... there's no current auth state.");
                    // Delete is virtual, so an overriding class's Delete runs here.
                    await Delete();
                    authState = new AuthState().LogOut();
                }
                else
                {
                    if (showDebugInfo)
                        System.Diagnostics.Debug.WriteLine($"Got current auth state from repository, state is '{authState.CurrentState()}'  -- {Thread.CurrentThread.ManagedThreadId}");

                    // Example: a state stored as Anonymous and read by the first Get after launch
                    // is logged out, while the same state read by a later Get passes this check.
                    if (initialGet && authState.CurrentState() == AuthenticationState.Anonymous)
                    {
                        // This AuthenticationState is suspect; force log out.
                        this.Log().Warn("Logging out... during initial get of state, the incoming value from repository is 'Anonymous'.");
                        authState.LogOut();
                    }
                    else if (!String.IsNullOrEmpty(authState.AuthInstallToken) && authState.AuthInstallToken != this.authInstallToken)
                    {
                        // Reached only when the stored token is non-empty and differs from this
                        // install's token; an empty stored token passes, so states saved without
                        // one are not rejected.
                        this.Log().Warn("Logging out... during initial get of state, the incoming value from repository is 'Anonymous'.");
                        authState.LogOut();
                    }
                    else if (authState.AuthStateEnvironment != AppEnvironment.None && authState.AuthStateEnvironment != AppConfig.Environment)
                    {
                        this.Log().Warn("Logging out... environments do to not match'.");
                        authState.LogOut();                        
                    }
                    else if (authState.CurrentState() != AuthenticationState.None && authState.RefreshToken == null)
                    {
                        if (showDebugInfo)
                            System.Diagnostics.Debug.WriteLine("Logging out... there's no current refresh token.");

                        // Unlike the other log-out branches, this one also publishes a
                        // LogoutMessage and replaces the object instead of logging out the one
                        // read.
                        eventHub.Publish(new LogoutMessage(false));

                        this.Log().Warn("Logging out... Failed to retrieve the refresh token.");
                        // Something went wrong. Force log out.
                        authState = new AuthState().LogOut();
                    }
                    else
                    {
                        bool accessTokenHasExpired = authClient.HasTokenExpired(authState.AccessToken);
                        // Outside production the persisted override can force the expired path,
                        // for example to exercise offline behaviour, without waiting for real
                        // expiry.
                        if (AppConfig.Environment != AppEnvironment.Prod)
                        {
                            if (persistedHasAccessTokenExpiredSetting?.Value == true)
                                accessTokenHasExpired = true;
                        }

                        if (showDebugInfo)
                            System.Diagnostics.Debug.WriteLine($"AccessTokenHasExpired returned {accessTokenHasExpired}");

                        // AttemptReAuthentication writes the new access token into authState in
                        // place, so the refreshed token is what lands in currentAuthState below.
                        if (accessTokenHasExpired)
                        {
                            // attempt re-authentication.
                            await AttemptReAuthentication(authState);
                        }

                        authState.AuthStateEnvironment = AppConfig.Environment;
                    }
                }

                // Holds the state just read, which is the value published below. The other value
                // is the state held before this call; it is null when nothing has set
                // currentAuthState yet, so such a Get always publishes a change.
                AuthenticationState previousAuthenticationState = authState.CurrentState();
                AuthenticationState? newAuthenticationState = currentAuthState?.CurrentState();

                currentAuthState = authState;

                // Updating currentAuthState before raising events so for state checking in event handlers
                // is accurate at the time of raising the event.
                if (previousAuthenticationState != newAuthenticationState)
                {
                    eventHub.Publish(new AuthenticationStateChangedMessage(previousAuthenticationState));
                }

                if (showDebugInfo)
                    System.Diagnostics.Debug.WriteLine("Exited1 AuthStateService.Get() mutex:" + Thread.CurrentThread.ManagedThreadId);

                return currentAuthState;
            }
            catch (SafeMutexDeadlockException ex)
            {
                // Returns the last-known value unchanged, which is null if no earlier call has set
                // it.
                this.Log().Warn($"[SafeMutex] Deadlock encountered retrieving current authentication state; returning last-known value. {ex}");
                // Something is up with the lock held elsewhere
                return currentAuthState;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error getting authentication state; logging user out of the application.");
                // Any other failure replaces the in-memory state with a logged-out one without
                // writing to the repository or publishing a change message.
                currentAuthState = new AuthState().LogOut();
                return currentAuthState;
            }
            finally
            {
                initialGet = false;
                // Releases only when WaitAsync reported the lock as taken, so a failed wait never
                // releases a lock another caller holds.
                if (isLocked)
                    tokenRenewalSemaphore.Release();

                RaiseAuthenticationPropertyChanges();
            }
        }

        /// <summary>
        /// The repository hands the stored state to the callback, which records its state before
        /// and after upsertAction. A failed save throws. On success, currentAuthState is replaced
        /// and a message is published only when the state value changed, so a token-only update
        /// leaves currentAuthState as it was.
        /// </summary>
        public virtual async Task Upsert(Action<AuthState> upsertAction)
        {
            AuthenticationState oldState = AuthenticationState.None;
            AuthenticationState newState = AuthenticationState.None;
            AuthState updatedAuth = null;

            bool upserted = await authRepository.TryUpsert(auth =>
            {
                oldState = auth.CurrentState();
                upsertAction(auth);
                updatedAuth = auth;
                newState = auth.CurrentState();
            });

            if (!upserted)
            {
                throw new Exception("Could not save authentication.");
            }

            if (oldState != newState)
            {
                this.Log().Debug($"Changing AuthState from {oldState} to {newState}...");
                currentAuthState = updatedAuth;
                eventHub.Publish(new AuthenticationStateChangedMessage(newState));
            }
        }

        /// <summary>
        /// Returns null on any repository error, which Get treats the same as having no stored
        /// state.
        /// </summary>
        async Task<AuthState> GetFromRepository()
        {
            AuthState value = null;

            try
            {
                value = await authRepository.TryGet();
                //Protect the local read from errors.
            }
            catch (Exception e)
            {
                this.Log().Error(e);
            }

            return value;
        }

        /// <summary>
        /// Returns without change, leaving the expired token in place, when there is no refresh
        /// token or no network. A failed refresh is logged, InvalidOperationException as a warning
        /// and anything else as an error, and also keeps the old token.
        /// </summary>
        async Task AttemptReAuthentication(AuthState authState)
        {
            bool networkCallPossible = networkConnectivityService.CanMakeNetworkCall();

            if (showDebugInfo)
                System.Diagnostics.Debug.WriteLine($"AuthStateService.AttemptReAuthentication .CanMakeNetworkCall() {networkCallPossible}");

            if (string.IsNullOrEmpty(authState.RefreshToken) || !networkCallPossible)
                return;

            var newToken = String.Empty;
            try
            {
                this.Log().Debug($"RefreshAccessToken");
                newToken = await authClient.RefreshAccessToken(authState.RefreshToken).ConfigureAwait(false);
            }
            catch (InvalidOperationException ex)
            {
                this.Log().Warn($"Failed refreshing authorization: {ex}");
            }
            catch (Exception e)
            {
                this.Log().Error(e, $"Exception in AuthStateService.Get() on RefreshAccessToken()");
            }

            if (!string.IsNullOrEmpty(newToken))
            {
                // Set on the caller's object first, because Upsert may not replace
                // currentAuthState for a token-only change.
                authState.AccessToken = newToken;

                await Upsert(u => u.AccessToken = authState.AccessToken).ConfigureAwait(false);
                RaiseAuthenticationPropertyChanges();
                this.Log().Debug("RefreshAccessToken complete");
            }
            else
            {
                this.Log().Error("Refreshing authorization returned no new access token.");
            }
        }

        /// <summary>
        /// In production the override is never loaded and stays null.
        /// </summary>
        void CheckForDebugSettings(IConfigurationService configurationService)
        {
            //Non-production only -- to force debugging offline behavior
            if (AppConfig.Environment != AppEnvironment.Prod)
                threadHelper.InvokeOnBackgroundThread(async () => persistedHasAccessTokenExpiredSetting = await configurationService.GetPersistedProperty<bool>("HasAccessTokenExpired"));
        }

        /// <summary>
        /// Queued through the thread helper instead of raised inline, and both state properties are
        /// notified together.
        /// </summary>
        void RaiseAuthenticationPropertyChanges()
        {
            threadHelper.BeginInvoke(() =>
            {
                RaisePropertyChanged(nameof(CurrentAuthenticatedUser));
                RaisePropertyChanged(nameof(CurrentState));
            });
        }
    }
}
