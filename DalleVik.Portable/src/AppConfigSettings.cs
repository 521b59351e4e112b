using System;
using System.Globalization;

namespace DalleVik.Portable
{
    /// <summary>
    /// Plain holder of per-build settings. Nothing here checks or fills values, so every string
    /// property stays null until set. Only the culture starts with a value, the installed UI
    /// culture, and it can be overwritten.
    /// </summary>
    public class AppConfigSettings
    {
        #region P U B L I C   P R O P E R T I E S

        /// <summary>
        /// The SKU used to distinguish between builds available at the same time
        /// </summary>
        /// 
        public AppSku Sku { get; set; }

        /// <summary>
        /// The environment for the build
        /// </summary>
        /// 
        public AppEnvironment Environment { get; set; }

        /// <summary>
        /// Master version number
        /// </summary>
        /// 
        public int MajorVersion { get; set; }

        /// <summary>
        /// Minor version number
        /// </summary>
        /// 
        public int MinorVersion { get; set; }

        /// <summary>
        /// Patch version number
        /// </summary>
        /// 
        public int PatchVersion { get; set; }

        /// <summary>
        /// Timestamp of build from epoch ("unix")
        /// </summary>
        /// 
        public int BuildTimestamp { get; set; }

        /// <summary>
        /// Kept as a string and not derived from the version parts or the timestamp, so nothing
        /// keeps it in step with them.
        /// </summary>
        public string BuildNumber { get; set; }

        /// <summary>
        /// The commit ID in the repository
        /// </summary>
        /// 
        public string GitCommit { get; set; }

        /// <summary>
        /// The display name of the app for this SKU/environment
        /// </summary>
        /// 
        public string AppDisplayName { get; set; }

        /// <summary>
        /// The trail API base URL for this build
        /// </summary>
        /// 
        public string TrailApiBaseUrl { get; set; }

        public string SearchApiBaseUrl { get; set; }

        public string SearchApiKey { get; set; }

        public string MaintApiBaseUrl { get; set; }

        public string ConnectedVehicleApiBaseUrl { get; set; }

        public string MessagingApiBaseUrl { get; set; }

        public string RemoteOperationsApiBaseUrl { get; set; }

        public string RolesApiBaseUrl { get; set; }

        public string FCSApiBaseUrl { get; set; }

        public string RoutingApiBaseUrl { get; set; }

        public string ElevationApiBaseUrl { get; set; }

        public string RideCommandPlusSubscriptionApiBaseUrl { get; set; }

        /// <summary>
        /// The outside servers the app calls by host: points of interest (Factual, Yelp), Mapbox (geocoding and map
        /// styles), the Aeris weather API, and the network time server (host and UDP port).
        /// </summary>
        public string FactualApiBaseUrl { get; set; }

        public string YelpApiBaseUrl { get; set; }

        public string MapboxApiBaseUrl { get; set; }

        public string AerisApiBaseUrl { get; set; }

        public string NtpHost { get; set; }

        public int NtpPort { get; set; }

        public string DefaultMapVersion { get; set; }

        /// <summary>
        /// The Android and iOS keys are held apart. Nothing in this class picks one for the running
        /// platform.
        /// </summary>
        public string LocalyticsKeyAndroid { get; set; }

        public string LocalyticsKeyiOS { get; set; }

        public string BranchIoKey { get; set; }

        /// <summary>
        /// The plain scheme and the ORV, IND and SLG schemes are separate values, and none is
        /// derived from another.
        /// </summary>
        public string BundleUrlScheme { get; set; }

        public string BundleUrlSchemeORV { get; set; }

        public string BundleUrlSchemeIND { get; set; }

        public string BundleUrlSchemeSLG { get; set; }

        public string EtcApiBaseUrl { get; set; }

        /// <summary>
        /// The EULA settings are three separate values: token, base URL and controller. Nothing
        /// here joins them.
        /// </summary>
        public string EulaAccessToken { get; set; }

        public string EulaBaseUrl { get; set; }

        public string EulaController { get; set; }

        public string PrivacyPolicyUrl { get; set; }

        public string ParentGuardianPrivacyNoticeUrl { get; set; }

        public string RideCommandUrl { get; set; }

        /// <summary>
        /// These are per-platform keys like the Localytics pair, and each must be set for its own
        /// build.
        /// </summary>
        public string RaygunApiKeyAndroidMobile { get; set; }

        public string RaygunApiKeyIosMobile { get; set; }

        public string Auth0ClientId { get; set; }

        public string Auth0ConnectionName { get; set; }

        public string Auth0DomainName { get; set; }

        public string WhatsNewUrl { get; set; }

        public string RideReadyUrl { get; set; }

        public string ContentfulUrl { get; set; }

        /// <summary>
        /// Kept apart from ContentfulUrl; both are needed together.
        /// </summary>
        public string ContentfulToken { get; set; }

        /// <summary>
        /// Url that takes the user to the Manage Subscription page on the website
        /// </summary>
        /// 
        public string ManageRCPlusSubscriptionUrl { get; set; }

        /// <summary>
        /// Device Culture Info for Localization
        /// </summary>
        public CultureInfo DeviceCultureInfo { get; set; } = CultureInfo.InstalledUICulture;

        #endregion
    }
}
