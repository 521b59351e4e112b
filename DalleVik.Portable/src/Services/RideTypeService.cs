/*
 * Keeps the app's current ride type and whether the user chose it, and keeps configuration, the
 * stored user and the remote rider profile in step. When the feature is enabled, the constructor
 * starts Initialize on a background thread. Under a mutex, Initialize applies the configured type,
 * then the stored user's type, subscribes to authentication changes and completes OnReady.
 * ChangeCurrentRideType is where state changes and change notifications are raised.
 * UpdateCurrentRideType then writes a change to all three stores. If the feature is disabled,
 * IsEnabled stays false and OnReady never completes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using PropertyChanged;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.CommunityToolkit.Helpers;

namespace DalleVik.Portable.Services
{
    public class RideTypeService : IRideTypeService, IEnableLogger, INotifyPropertyChanged
    {
        private readonly ISingletonRepository<User> userRepository;
        private readonly IConfigurationService configService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;

        private readonly IThreadInvocationHelper mainThread;
        private readonly IEventHub eventHub;
        /// <summary>
        /// Completed once, by Initialize, and exposed as OnReady so callers can wait for the stored
        /// ride type to be applied.
        /// </summary>
        private readonly TaskCompletionSource<bool> isReady = new TaskCompletionSource<bool>();
        /// <summary>
        /// Handlers are held through a weak event manager. They are raised on the main thread with
        /// the new sku.
        /// </summary>
        private readonly WeakEventManager<AppSku> rideTypeChangedEventManager = new WeakEventManager<AppSku>();
        private bool showDebugInfo;

        /// <summary>
        /// This mutex makes concurrent Initialize calls run one at a time.
        /// </summary>
        private SafeMutex initializeMutex = new SafeMutex();

        [DoNotNotify]
        private Configuration Configuration => configService.CurrentConfiguration;

        public RideTypeService(
            ISingletonRepository<User> userRepository,
            IConfigurationService configService,
            IFeatureService featureService,
            IRiderProfileServiceClient riderProfileServiceClient,
            IThreadInvocationHelper mainThread,
            IEventHub eventHub)
        {
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.userRepository = userRepository;
            this.configService = configService;
            this.mainThread = mainThread;
            this.eventHub = eventHub;

            if (featureService.IsRideTypesEnabled())
            {
                IsEnabled = true;
                // The task is not awaited; callers that need the initial state should await
                // OnReady.
                mainThread.InvokeOnBackgroundThread(() => Initialize());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<AppSku> RideTypeChanged
        {
            add => rideTypeChangedEventManager.AddEventHandler(value);
            remove => rideTypeChangedEventManager.RemoveEventHandler(value);
        }

        public Task OnReady => isReady.Task;

        public bool IsInitialized
        {
            get; protected set;
        } = false;

        /// <summary>
        /// These two properties are excluded from automatic notification because
        /// ChangeCurrentRideType raises PropertyChanged for them by hand.
        /// </summary>
        [DoNotNotify]
        public AppSku CurrentRideType
        {
            get; private set;
        } = AppConfig.AppSku;

        [DoNotNotify]
        public bool UserHasChosenRideType
        {
            get; private set;
        } = false;

        public bool IsEnabled
        {
            get; private set;
        } = false;

        /// <summary>
        /// The choice is marked as made by the user. It is saved only when something changed, so
        /// picking the current type again, when it was already user-chosen, writes nothing. A
        /// change to the chosen flag alone is still saved.
        /// </summary>
        public async Task UpdateCurrentRideType(AppSku sku)
        {
            if (ChangeCurrentRideType(sku, true))
            {
                PersistChangeToConfiguration();
                await PersistChangeForUser();
            }
        }

        /// <summary>
        /// This returns true if the type or the chosen flag changed. With no configuration it
        /// changes nothing. NONE and the current sku leave the type as is, but the flag can still
        /// change: passing the current sku with true, while the flag is false, raises only the
        /// flag's notification and returns true. Exceptions are logged, and the result found so far
        /// is returned.
        /// </summary>
        private bool ChangeCurrentRideType(AppSku sku, bool userhasChosen)
        {
            if (configService.CurrentConfiguration == null)
            {
                return false;
            }
            var result = false;
            try
            {
                if (sku != CurrentRideType && sku != AppSku.NONE)
                {
                    CurrentRideType = sku;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentRideType)));
                    result = true;

                    // Call any subscribed changed handlers
                    mainThread.BeginInvoke(() => rideTypeChangedEventManager.RaiseEvent(this, sku, nameof(RideTypeChanged)));

                    // Track ride type change event
                    var metaData = new System.Collections.Generic.Dictionary<string, string>();
                    metaData.Add("New Ride Type", CurrentRideType.ToString());
                    App.Localytics.TagEvent(AnalyticsEventTags.MapPage.RideTypeChanged, metaData);
                }
                if (userhasChosen != UserHasChosenRideType)
                {
                    UserHasChosenRideType = userhasChosen;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserHasChosenRideType)));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Could not save user's sport preference.");
            }
            return result;
        }

        private void PersistChangeToConfiguration()
        {
            try
            {
                // The configuration also records the local time of the change.
                configService.ApplyChanges(c =>
                {
                    c.CurrentRideType = CurrentRideType;
                    c.HasSelectedRideType = UserHasChosenRideType;
                    c.CurrentRideTypeLastModifiedDate = DateTime.Now;
                });
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Error updating configuration repository with new ride type.");
            }
        }

        /// <summary>
        /// Each store is updated in its own try block, so a failed local upsert still lets the
        /// remote profile be updated. The whole profile is fetched and sent back with only
        /// CurrentRideType changed; a null profile skips the remote update.
        /// </summary>
        private async Task PersistChangeForUser()
        {
            try
            {
                await userRepository.Upsert(u =>
                {
                    u.CurrentRideType = CurrentRideType;
                });
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Error updating user repository with new ride type.");
            }
            try
            {
                var profile = await riderProfileServiceClient.GetRiderProfile();
                if (profile != null)
                {
                    profile.CurrentRideType = CurrentRideType;
                    await riderProfileServiceClient.UpdateRiderProfile(profile);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Error updating rider profile in services with new ride type.");
            }
        }

        /// <summary>
        /// The lock is released only if it was taken. The IsInitialized check makes later calls do
        /// nothing. The configured type is applied first, so the stored user's type applied next
        /// takes precedence. OnReady completes even if reading the user failed.
        /// </summary>
        private async Task Initialize()
        {
            var isLocked = false;
            try
            {
                isLocked = await initializeMutex.WaitAsync();
                if (!IsInitialized)
                {
                    // Update initialization
                    if (Configuration != null)
                    {
                        ChangeCurrentRideType(Configuration.CurrentRideType, Configuration.HasSelectedRideType);
                    }

                    // Ride type update for user changes
                    try
                    {
                        await InitializeForUserChanges();
                    }
                    catch (Exception ex)
                    {
                        this.Log().Warn(ex, "Error reading user's ride type during initialization.");
                    }

                    // Now that we are initialized and have performed the correct checks, trigger ready for others
                    isReady.TrySetResult(true);

                    IsInitialized = true;
                }
            }
            finally
            {
                if (isLocked)
                {
                    initializeMutex.Release();
                }
            }
        }

        /// <summary>
        /// The subscription is made before the first read, and only once, because Initialize runs
        /// its body a single time. Each authentication change reads the stored user again.
        /// </summary>
        private async Task InitializeForUserChanges()
        {
            // Update ride type when user changes
            eventHub.Subscribe<AuthenticationStateChangedMessage>(async msg => { await HandleUserChanged(); });
            await HandleUserChanged();
        }

        /// <summary>
        /// The current chosen flag is kept, so only the type can change here. A change is saved to
        /// configuration only, not back to the user store or the rider profile.
        /// </summary>
        private async Task HandleUserChanged()
        {
            // Update localy ride type choice
            var user = await userRepository.Get();
            if (user != null)
            {
                if (ChangeCurrentRideType(user.CurrentRideType, UserHasChosenRideType))
                {
                    PersistChangeToConfiguration();
                }
            }
        }
    }
}
