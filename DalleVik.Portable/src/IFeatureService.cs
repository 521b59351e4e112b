/*
 * Declares the feature-flag queries the app consults. A RemoteFeatureFlags object is supplied
 * through InitializeRemoteFeatureFlags, and synchronous methods report individual features as
 * booleans. HasVehicles and ShowLoginAtAppStart are the only asynchronous members.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Splat;

namespace DalleVik.Portable
{
    public interface IFeatureService
    {
        /// <summary>
        /// This is the only member here that takes input. Every query method has no parameters, so
        /// its answer must come from state the implementation already holds.
        /// </summary>
        void InitializeRemoteFeatureFlags(RemoteFeatureFlags remoteFlags);

        /// <summary>
        /// Returns a Task, unlike the boolean flag queries, so implementations can await data
        /// before answering and callers must await the result.
        /// </summary>
        Task<bool> HasVehicles();

        bool IsAreaFeatureEnabled();
        
        bool IsDisplayEnabled();
        
        bool IsFuriousDisplayEnabled();
        
        bool IsRideConditionsEnabled();

        bool IsPublicWaypointsEnabled();

        bool IsMotorcycleEnabled();

        bool IsPolarisIVIProxyEnabled();

        bool IsConnectedVehicleLocationEnabled();

        bool IsWinchEnabled();
        
        bool IsRadarEnabled();
        
        bool IsRideTypesEnabled();
        
        bool IsSatelliteEnabled();
        
        bool IsSnowDepthEnabled();
        
        bool IsTrailSystemEnabled();

        bool IsAreaEnabled();

        bool IsSponsorPOIEnabled();

        bool IsRouteEstimatedRideTimeEnabled();

        bool IsVehicleTelemetryEnabled();

        Task<bool> ShowLoginAtAppStart();

        bool SkuHastutorial();

        bool UseRoutesText();

        bool IsMapGasSwitchEnabled();

        bool IsTrailsLayerEnabled();

        bool IsRidePlanningEnabled();

        bool IsNFCScanningEnabled();

        bool ShouldPersistConditionsReportLifespan();

        bool IsOwnerControlsEnabled();

        bool IsLocationAlertsEnabled();

        bool IsParcelInformationEnabled();

        bool IsGroupRideMultiDeviceEnabled();

        bool IsRiderAccessEnabled();

        bool IsGroupMessagingEnabled();

        bool IsRideRecordingPlusEnabled();

        bool IsIgnitionSecurityEnabled();
        
        bool IsCheckInContactsEnabled();

        bool IsSearchV2ReleaseV2Enabled();

        bool IsVehicleImageBackgroundEnabled();

        bool IsForceSyncOnNewVersionEnabled();

        bool DoesPullToRefreshForcesFullResync();

        bool IsRemoteOperationsEnabled();

        bool IsRemoteWakeEnabled();

        bool IsRideCommandPlusSubscriptionsEnabled();
    }
}
