/*
 * Holds nullable on/off switches for app features, each tagged with a display name and the SKUs it
 * applies to. Reset fills every flag with a default worked out from AppConfig.AppSku and
 * AppConfig.Environment. HasNewValues reports whether any flag is still unset. After Reset,
 * HasNewValues returns false until some flag is set back to null.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class ConfigurableFeatureFlags : ModelBase
    {
        [ConfigurableFeatureFlag("Location Alerts", AppSku.IND, AppSku.ORV)]
        public bool? IsLocationAlertsEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Group Ride Multi-Device", AppSku.IND, AppSku.SNO, AppSku.ORV)]
        public bool? IsGroupRideMultiDeviceEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Rider Access", AppSku.IND, AppSku.SLG, AppSku.ORV)]
        public bool? IsRiderAccessEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Ride Recording Plus", AppSku.IND, AppSku.ORV)]
        public bool? IsRideRecordingPlusEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Ignition Lock", AppSku.ORV)]
        public bool? IsIgnitionLockEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Check-In Contacts", AppSku.ORV)]
        public bool? IsCheckInContactsEnabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Search V2 Release V2", AppSku.ORV)]
        public bool? IsSearchV2ReleaseV2Enabled
        {
            get; set;
        }

        [ConfigurableFeatureFlag("Pull To Refresh Forces Full Resync", AppSku.ORV, AppSku.IND, AppSku.SLG)]
        public bool? DoesPullToRefreshForcesFullResync
        {
            get; set;
        }

        /// <summary>
        /// Example, SKU ORV in Prod: location alerts, group ride, recording plus, check-in contacts
        /// and pull-to-refresh resync are true, while rider access, ignition lock and search V2 are
        /// false.
        /// </summary>
        public void Reset()
        {
            IsLocationAlertsEnabled = (AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.All);
            IsGroupRideMultiDeviceEnabled = (AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.All);

            IsRiderAccessEnabled = false;

            // && binds tighter than ||, so IND turns this on only outside Prod, while ORV and All
            // turn it on in any environment.
            IsRideRecordingPlusEnabled =
                (AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.All || AppConfig.Environment != AppEnvironment.Prod && AppConfig.AppSku == AppSku.IND);
            // Ignition lock needs both conditions: an ORV or All SKU, and a non-Prod environment.
            IsIgnitionLockEnabled = (AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.All) &&
                                    AppConfig.Environment != AppEnvironment.Prod;

            IsCheckInContactsEnabled = (AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.SNO);

            // Only environments other than Stage and Prod get search V2.
            if (AppConfig.Environment != AppEnvironment.Stage && AppConfig.Environment != AppEnvironment.Prod)
            {
                IsSearchV2ReleaseV2Enabled = true;
            }
            else
            {
                IsSearchV2ReleaseV2Enabled = false;
            }

            DoesPullToRefreshForcesFullResync = true;
        }

        /// <summary>
        /// Returns true if any of the eight flags is null, meaning it has not been given a value
        /// yet.
        /// </summary>
        public bool HasNewValues()
        {
            return (!IsLocationAlertsEnabled.HasValue || !IsGroupRideMultiDeviceEnabled.HasValue || !IsRiderAccessEnabled.HasValue ||
                    !IsRideRecordingPlusEnabled.HasValue || !IsIgnitionLockEnabled.HasValue || !IsCheckInContactsEnabled.HasValue ||
                    !IsSearchV2ReleaseV2Enabled.HasValue || !DoesPullToRefreshForcesFullResync.HasValue);
        }
    }
}
