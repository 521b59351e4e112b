/*
 * Holds a set of boolean switches that disable or enable app features, each kept in a private
 * field behind a property. Every setter ignores an assignment of the value it already holds.
 * Otherwise it stores the value, marks the model dirty through IsChanged, and raises a change
 * notification for that one property. Defaulted is the only code here that derives values: it
 * reads AppConfig.AppSku and AppConfig.Environment for each flag and returns a new instance.
 */
using PropertyChanged;
using System;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// DoNotNotify and DoNotCheckEquality tell the PropertyChanged weaver to add no notification or
    /// equality code of its own, so the hand-written setters are the only path that sets IsChanged
    /// and raises events.
    /// </summary>
    [DoNotNotify]
    [DoNotCheckEquality]
    public class RemoteFeatureFlags : ModelBase
    {
        /// <summary>
        /// All backing fields start false. A plain new instance therefore has nothing disabled and
        /// both positive flags, DoesPullToRefreshForcesFullResync and
        /// IsForceSyncOnNewVersionEnabled, turned off; Defaulted gives different starting values.
        /// </summary>
        private bool isLocationAlertsDisabled;
        private bool isCheckInContactsDisabled;
        private bool isConnectedVehicleLocationDisabled;
        private bool isOwnerControlsDisabled;
        private bool isRideRecordingPlusDisabled;
        private bool isIgnitionSecurityDisabled;
        private bool isSearchV2ReleaseV2Disabled;
        private bool doesPullToRefreshForcesFullResync;
        private bool isForceSyncOnNewVersionEnabled;
        private bool isRemoteOperationsDisabled;
        private bool isRemoteWakeDisabled;
        private bool isRideCommandPlusSubscriptionsDisabled;

        public bool IsLocationAlertsDisabled
        {
            get => isLocationAlertsDisabled;
            set
            {
                // Assigning the value already held returns here, so it neither flags the model as
                // changed nor raises an event; every property below repeats this guard.
                if (isLocationAlertsDisabled == value)
                    return;
                isLocationAlertsDisabled = value;
                // IsChanged is set before the event is raised, so a handler that reads it already
                // sees the model as dirty.
                IsChanged = true;
                OnPropertyChanged(nameof(IsLocationAlertsDisabled));
            }
        }

        public bool IsCheckInContactsDisabled
        {
            get => isCheckInContactsDisabled;
            set
            {
                if (isCheckInContactsDisabled == value)
                    return;
                isCheckInContactsDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsCheckInContactsDisabled));
            }
        }

        public bool IsConnectedVehicleLocationDisabled
        {
            get => isConnectedVehicleLocationDisabled;
            set
            {
                if (isConnectedVehicleLocationDisabled == value)
                    return;
                isConnectedVehicleLocationDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsConnectedVehicleLocationDisabled));
            }
        }

        public bool IsOwnerControlsDisabled
        {
            get => isOwnerControlsDisabled;
            set
            {
                if (isOwnerControlsDisabled == value)
                    return;
                isOwnerControlsDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsOwnerControlsDisabled));
            }
        }

        public bool IsRideRecordingPlusDisabled
        {
            get => isRideRecordingPlusDisabled;
            set
            {
                if (isRideRecordingPlusDisabled == value)
                    return;
                isRideRecordingPlusDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsRideRecordingPlusDisabled));
            }
        }

        public bool IsIgnitionSecurityDisabled
        {
            get => isIgnitionSecurityDisabled;
            set
            {
                if (isIgnitionSecurityDisabled == value)
                    return;
                isIgnitionSecurityDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsIgnitionSecurityDisabled));
            }
        }

        public bool IsSearchV2ReleaseV2Disabled
        {
            get => isSearchV2ReleaseV2Disabled;
            set
            {
                if (isSearchV2ReleaseV2Disabled == value)
                    return;
                isSearchV2ReleaseV2Disabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsSearchV2ReleaseV2Disabled));
            }
        }

        /// <summary>
        /// Unlike the Is...Disabled flags, this one and IsForceSyncOnNewVersionEnabled are
        /// positive: true turns the behaviour on.
        /// </summary>
        public bool DoesPullToRefreshForcesFullResync
        {
            get => doesPullToRefreshForcesFullResync;
            set
            {
                if (doesPullToRefreshForcesFullResync == value)
                    return;
                doesPullToRefreshForcesFullResync = value;
                IsChanged = true;
                OnPropertyChanged(nameof(DoesPullToRefreshForcesFullResync));
            }
        }

        public bool IsForceSyncOnNewVersionEnabled
        {
            get => isForceSyncOnNewVersionEnabled;
            set
            {
                if (isForceSyncOnNewVersionEnabled == value)
                    return;
                isForceSyncOnNewVersionEnabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsForceSyncOnNewVersionEnabled));
            }
        }

        public bool IsRemoteOperationsDisabled
        {
            get => isRemoteOperationsDisabled;
            set
            {
                if (isRemoteOperationsDisabled == value)
                    return;
                isRemoteOperationsDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsRemoteOperationsDisabled));
            }
        }

        public bool IsRemoteWakeDisabled
        {
            get => isRemoteWakeDisabled;
            set
            {
                if (isRemoteWakeDisabled == value)
                    return;
                isRemoteWakeDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsRemoteWakeDisabled));
            }
        }

        public bool IsRideCommandPlusSubscriptionsDisabled
        {
            get => isRideCommandPlusSubscriptionsDisabled;
            set
            {
                if (isRideCommandPlusSubscriptionsDisabled == value)
                    return;
                isRideCommandPlusSubscriptionsDisabled = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsRideCommandPlusSubscriptionsDisabled));
            }
        }

        /// <summary>
        /// Builds the fallback flag set from the running app's SKU and environment. Location alerts
        /// and check-in contacts are disabled for any SKU other than ORV and O, and connected
        /// vehicle location and owner controls also require the environment to be Prod. Ignition
        /// security is disabled for every SKU but ORV. Remote operations, remote wake and
        /// RideCommand Plus subscriptions are disabled only in Prod, and search V2 in every
        /// environment except Dev.
        /// </summary>
        public static RemoteFeatureFlags Defaulted()
        {
            // In the ride recording line && binds tighter than ||, so the SLG term stands alone:
            // SLG in a non-Prod environment gives true, while another SKU outside ORV and O gives
            // false there. Traced for ORV in Prod, every SKU test fails, so the first six flags
            // are false. Only the three Prod-driven flags, search V2 and the two positive flags
            // are true.
            return new RemoteFeatureFlags
            {
                IsLocationAlertsDisabled = AppConfig.AppSku != AppSku.ORV && AppConfig.AppSku != AppSku.O,
                IsCheckInContactsDisabled = AppConfig.AppSku != AppSku.ORV && AppConfig.AppSku != AppSku.O,
                IsConnectedVehicleLocationDisabled = AppConfig.AppSku != AppSku.ORV && AppConfig.AppSku != AppSku.O && AppConfig.Environment == AppEnvironment.Prod,
                IsOwnerControlsDisabled = AppConfig.AppSku != AppSku.ORV && AppConfig.AppSku != AppSku.O && AppConfig.Environment == AppEnvironment.Prod,
                IsRideRecordingPlusDisabled = AppConfig.Environment == AppEnvironment.Prod && (AppConfig.AppSku != AppSku.ORV && AppConfig.AppSku != AppSku.O) || AppConfig.AppSku == AppSku.SLG,
                IsIgnitionSecurityDisabled = AppConfig.AppSku != AppSku.ORV,
                IsRemoteOperationsDisabled = AppConfig.Environment == AppEnvironment.Prod,
                IsRemoteWakeDisabled = AppConfig.Environment == AppEnvironment.Prod,
                IsRideCommandPlusSubscriptionsDisabled = AppConfig.Environment == AppEnvironment.Prod,
                IsSearchV2ReleaseV2Disabled = AppConfig.Environment != AppEnvironment.Dev,
                DoesPullToRefreshForcesFullResync = true,
                IsForceSyncOnNewVersionEnabled = true
            };
        }
    }
}
