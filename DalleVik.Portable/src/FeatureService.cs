/*
 * Answers the app's feature questions from three sources. The first is a ConfigurableFeatureFlags
 * object, replaced by the stored copy once its load completes. The second is a RemoteFeatureFlags
 * object set through InitializeRemoteFeatureFlags, and the third is the stored User. Until those
 * arrive, the reset flags and a default RemoteFeatureFlags are used, so early calls see defaults.
 * Several switches need both a configurable flag that is exactly true and a remote disable flag
 * that is false.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable
{
    /// <summary>
    /// The switches: the configurable flags (stored, else their SKU defaults) and the remote kill-switches decide
    /// where the code has a rule; a feature with no rule in the code is on.
    /// </summary>
    public class FeatureService : IFeatureService
    {
        readonly ISingletonRepository<User> userRepository;
        ConfigurableFeatureFlags flags = new ConfigurableFeatureFlags();
        /// <summary>
        /// InitializeRemoteFeatureFlags turns null into a fresh default, so the remote checks below
        /// never read through a null reference.
        /// </summary>
        RemoteFeatureFlags remote = new RemoteFeatureFlags();

        public FeatureService(ISingletonRepository<User> userRepository, ISingletonRepository<ConfigurableFeatureFlags> flagsRepository)
        {
            this.userRepository = userRepository;
            // Reset runs first so the defaults are in place while the stored copy is still
            // loading.
            flags.Reset();
            // The load is not awaited, and the constructor returns at once. The stored flags
            // replace the defaults only if the load completed, returned an object, and that object
            // reports no new values. A faulted or cancelled load leaves the reset defaults.
            flagsRepository.Get().ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result != null && !t.Result.HasNewValues())
                    flags = t.Result;
            });
        }

        public void InitializeRemoteFeatureFlags(RemoteFeatureFlags remoteFlags) => remote = remoteFlags ?? new RemoteFeatureFlags();

        /// <summary>
        /// A null user, a null vehicle list and an empty list all give false, because the lifted
        /// comparison of null with 0 is false.
        /// </summary>
        public async Task<bool> HasVehicles() => (await userRepository.Get())?.Vehicles?.Count > 0;

        /// <summary>
        /// No stored user means the login page is shown at start.
        /// </summary>
        public async Task<bool> ShowLoginAtAppStart() => await userRepository.Get() == null;

        public bool IsAreaFeatureEnabled() => true;
        public bool IsDisplayEnabled() => true;
        public bool IsFuriousDisplayEnabled() => true;
        public bool IsRideConditionsEnabled() => true;
        public bool IsPublicWaypointsEnabled() => true;
        public bool IsMotorcycleEnabled() => AppConfig.AppSku == AppSku.IND || AppConfig.AppSku == AppSku.SLG;
        public bool IsPolarisIVIProxyEnabled() => true;
        public bool IsConnectedVehicleLocationEnabled() => !remote.IsConnectedVehicleLocationDisabled;
        public bool IsWinchEnabled() => true;
        public bool IsRadarEnabled() => true;
        public bool IsRideTypesEnabled() => true;
        public bool IsSatelliteEnabled() => true;
        public bool IsSnowDepthEnabled() => AppConfig.AppSku == AppSku.SNO;
        public bool IsTrailSystemEnabled() => true;
        public bool IsAreaEnabled() => true;
        public bool IsSponsorPOIEnabled() => true;
        public bool IsRouteEstimatedRideTimeEnabled() => true;
        public bool IsVehicleTelemetryEnabled() => true;
        public bool SkuHastutorial() => true;
        public bool UseRoutesText() => true;
        public bool IsMapGasSwitchEnabled() => true;
        public bool IsTrailsLayerEnabled() => true;
        public bool IsRidePlanningEnabled() => true;
        public bool IsNFCScanningEnabled() => true;
        public bool ShouldPersistConditionsReportLifespan() => true;
        public bool IsOwnerControlsEnabled() => !remote.IsOwnerControlsDisabled;
        /// <summary>
        /// Either side alone can turn this off: the configurable flag must compare equal to true,
        /// and the remote kill-switch must be false.
        /// </summary>
        public bool IsLocationAlertsEnabled() => flags.IsLocationAlertsEnabled == true && !remote.IsLocationAlertsDisabled;
        public bool IsParcelInformationEnabled() => true;
        public bool IsGroupRideMultiDeviceEnabled() => flags.IsGroupRideMultiDeviceEnabled == true;
        public bool IsRiderAccessEnabled() => flags.IsRiderAccessEnabled == true;
        public bool IsGroupMessagingEnabled() => true;
        public bool IsRideRecordingPlusEnabled() => flags.IsRideRecordingPlusEnabled == true && !remote.IsRideRecordingPlusDisabled;
        public bool IsIgnitionSecurityEnabled() => flags.IsIgnitionLockEnabled == true && !remote.IsIgnitionSecurityDisabled;
        public bool IsCheckInContactsEnabled() => flags.IsCheckInContactsEnabled == true && !remote.IsCheckInContactsDisabled;
        public bool IsSearchV2ReleaseV2Enabled() => flags.IsSearchV2ReleaseV2Enabled == true && !remote.IsSearchV2ReleaseV2Disabled;
        public bool IsVehicleImageBackgroundEnabled() => true;
        public bool IsForceSyncOnNewVersionEnabled() => remote.IsForceSyncOnNewVersionEnabled;
        /// <summary>
        /// Unlike the AND-combined switches, this is an OR: either the configurable flag or the
        /// remote flag turns on the full resync.
        /// </summary>
        public bool DoesPullToRefreshForcesFullResync() => flags.DoesPullToRefreshForcesFullResync == true || remote.DoesPullToRefreshForcesFullResync;
        public bool IsRemoteOperationsEnabled() => !remote.IsRemoteOperationsDisabled;
        public bool IsRemoteWakeEnabled() => !remote.IsRemoteWakeDisabled;
        public bool IsRideCommandPlusSubscriptionsEnabled() => !remote.IsRideCommandPlusSubscriptionsDisabled;
    }
}
