/*
 * Shows the current authentication state for inspection and lets one persisted boolean flag be
 * toggled. The constructor starts background work that fetches the auth state and copies its
 * authenticated result, current state and both tokens into bindable properties. It then looks up
 * the persisted setting and reflects its value in HasAccessTokenExpired. Until that work finishes,
 * every property holds its default (null or false).
 */
namespace DalleVik.Portable.PageModels
{
    using System.Diagnostics.CodeAnalysis;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Services;

    public class Auth0SettingsPageModel : PageModelBase
    {
        private readonly IAuthStateService authStateService;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Stays null until the background load resolves it, and HasAccessTokenExpired writes
        /// through to it only after that.
        /// </summary>
        private IPersisted<bool> persistedHasAccessTokenExpiredSetting;

        private AuthState authState;
        private bool hasAccessTokenExpired;

        private string isAuthenticated;
        private AuthenticationState? authenticationState;
        private string accessToken;
        private string refreshToken;

        public Auth0SettingsPageModel(IAuthStateService authStateService, IConfigurationService configurationService, IThreadInvocationHelper threadHelper)
        {
            this.authStateService = authStateService;
            this.threadHelper = threadHelper;

            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                this.authState = await authStateService.Get();

                // A null auth state leaves the four display properties at their defaults, but the
                // persisted setting is still loaded.
                if (this.authState != null)
                {
                    this.IsAuthenticated = this.authState.IsAuthenticated().ToString();
                    this.AuthenticationState = this.authState.CurrentState();
                    this.AccessToken = this.authState.AccessToken;
                    this.RefreshToken = this.authState.RefreshToken;
                }

                this.persistedHasAccessTokenExpiredSetting = await configurationService.GetPersistedProperty<bool>(nameof(this.HasAccessTokenExpired));
                // This goes through the setter. A value that differs from the current field raises
                // a notification and is written back to the same persisted setting it was just
                // read from.
                this.HasAccessTokenExpired = this.persistedHasAccessTokenExpiredSetting.Value;
            });
        }

        public string IsAuthenticated
        {
            get => this.isAuthenticated;

            set => this.SetProperty(ref this.isAuthenticated, value);
        }

        public AuthenticationState? AuthenticationState
        {
            get => this.authenticationState;

            set => this.SetProperty(ref this.authenticationState, value);
        }

        public string AccessToken
        {
            get => this.accessToken;

            set => this.SetProperty(ref this.accessToken, value);
        }

        public string RefreshToken
        {
            get => this.refreshToken;

            set => this.SetProperty(ref this.refreshToken, value);
        }

        public bool HasAccessTokenExpired
        {
            get => this.hasAccessTokenExpired;

            set
            {
                // An unchanged value neither notifies nor writes to storage. A change made before
                // the background load assigns the persisted setting is kept only in memory, and
                // the load can overwrite it with the stored value.
                if (this.hasAccessTokenExpired == value)
                {
                    return;
                }

                this.hasAccessTokenExpired = value;
                this.RaisePropertyChanged();
                if (this.persistedHasAccessTokenExpiredSetting != null)
                {
                    this.persistedHasAccessTokenExpiredSetting.Value = value;
                }
            }
        }

        public CommandEx InvalidateCacheCommand => new CommandEx(() =>
        {
            this.authStateService.Upsert(a =>
            {
                a.CurrentState();
            });
        });
    }
}
