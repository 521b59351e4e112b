/*
 * Exposes build configuration from one embedded JSON resource, which is parsed once when the class
 * is first used. Most values come from the deserialized AppConfigSettings. Others are read by key
 * straight from the raw JSON: a missing key gives null for strings, and an exception for the int
 * and date values. SKU-specific links are templates with "{sku}" replaced by the lower-case SKU
 * name. Bundle URL schemes are chosen per SKU, with a shared default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable
{
    /// <summary>
    /// The build's settings, read once from the AppConfig.json resource shipped in this assembly: the AppConfigSettings
    /// values, plus the web links and ids kept beside them. "{sku}" in a link is replaced by the SKU asked for.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Static initializers run in textual order. Raw is declared before Settings and
        /// RentalsUrls, which both read from it, so it is loaded first.
        /// </summary>
        static readonly JObject Raw = Load();

        public static AppConfigSettings Settings { get; } = Raw.ToObject<AppConfigSettings>();

        static JObject Load()
        {
            var assembly = typeof(AppConfig).Assembly;
            // GetManifestResourceStream returns null when the name does not match, so a renamed or
            // missing resource makes the StreamReader throw. The type then fails to initialize on
            // any use.
            using (var reader = new StreamReader(assembly.GetManifestResourceStream("DalleVik.Portable.AppConfig.json")))
                return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// The explicit string conversion of the JToken gives null for a missing key or a JSON
        /// null.
        /// </summary>
        static string Value(string key) => (string)Raw[key];

        /// <summary>
        /// Null for a missing or empty value; otherwise a new Uri, which throws for a malformed
        /// value.
        /// </summary>
        static Uri Link(string key) => string.IsNullOrEmpty(Value(key)) ? null : new Uri(Value(key));

        /// <summary>
        /// Example: with the template "/{sku}/rent" and sku IND the result is "/ind/rent". A null
        /// sku falls back to the build's own AppSku, and a missing key stays null.
        /// </summary>
        static string SkuLink(string key, AppSku? sku) => Value(key)?.Replace("{sku}", (sku ?? AppSku).ToString().ToLowerInvariant());

        public static AppSku AppSku => Settings.Sku;
        public static AppEnvironment Environment => Settings.Environment;
        /// <summary>
        /// For example, major 5, minor 2 and patch 1 give "5.2.1"; VersionAndBuildNumber then
        /// appends "-" and the build number.
        /// </summary>
        public static string Version => $"{Settings.MajorVersion}.{Settings.MinorVersion}.{Settings.PatchVersion}";
        public static string BuildNumber => Settings.BuildNumber;
        public static string VersionAndBuildNumber => $"{Version}-{BuildNumber}";
        public static int BuildTimestamp => Settings.BuildTimestamp;
        public static string GitCommit => Settings.GitCommit;
        public static string AppDisplayName => Settings.AppDisplayName;

        /// <summary>
        /// The setter writes into the shared Settings instance, so every reader in the process sees
        /// the new culture.
        /// </summary>
        public static CultureInfo DeviceCultureInfo
        {
            get => Settings.DeviceCultureInfo;
            set => Settings.DeviceCultureInfo = value;
        }

        public static string TrailApiBaseUrl => Settings.TrailApiBaseUrl;
        public static string SearchApiBaseUrl => Settings.SearchApiBaseUrl;
        public static string SearchApiKey => Settings.SearchApiKey;
        public static string MaintApiBaseUrl => Settings.MaintApiBaseUrl;
        public static string ConnectedVehicleApiBaseUrl => Settings.ConnectedVehicleApiBaseUrl;
        public static string MessagingApiBaseUrl => Settings.MessagingApiBaseUrl;
        public static string RemoteOperationsApiBaseUrl => Settings.RemoteOperationsApiBaseUrl;
        public static string RolesApiBaseUrl => Settings.RolesApiBaseUrl;
        public static string FCSApiBaseUrl => Settings.FCSApiBaseUrl;
        public static string RoutingApiBaseUrl => Settings.RoutingApiBaseUrl;
        public static string ElevationApiBaseUrl => Settings.ElevationApiBaseUrl;
        public static string RideCommandPlusSubscriptionApiBaseUrl => Settings.RideCommandPlusSubscriptionApiBaseUrl;
        public static string EtcApiBaseUrl => Settings.EtcApiBaseUrl;
        public static string FactualApiBaseUrl => Settings.FactualApiBaseUrl;
        public static string YelpApiBaseUrl => Settings.YelpApiBaseUrl;
        public static string MapboxApiBaseUrl => Settings.MapboxApiBaseUrl;
        public static string AerisApiBaseUrl => Settings.AerisApiBaseUrl;
        public static string NtpHost => Settings.NtpHost;
        public static int NtpPort => Settings.NtpPort;
        public static string EulaBaseUrl => Settings.EulaBaseUrl;
        public static string EulaController => Settings.EulaController;
        public static string EulaAccessToken => Settings.EulaAccessToken;
        public static string DefaultMapVersion => Settings.DefaultMapVersion;
        public static string LocalyticsKeyAndroid => Settings.LocalyticsKeyAndroid;
        public static string LocalyticsKeyiOS => Settings.LocalyticsKeyiOS;
        public static string BranchIoKey => Settings.BranchIoKey;
        public static string PrivacyPolicyUrl => Settings.PrivacyPolicyUrl;
        public static string ParentGuardianPrivacyNoticeUrl => Settings.ParentGuardianPrivacyNoticeUrl;
        public static string RideCommandUrl => Settings.RideCommandUrl;
        public static string RaygunApiKeyAndroidMobile => Settings.RaygunApiKeyAndroidMobile;
        public static string Auth0ClientId => Settings.Auth0ClientId;
        public static string Auth0ConnectionName => Settings.Auth0ConnectionName;
        public static string Auth0DomainName => Settings.Auth0DomainName;
        /// <summary>
        /// Built from the raw OidcAuthority value with the logout path appended; a new Uri is
        /// created on each read.
        /// </summary>
        public static Uri Auth0Logout => new Uri(Value("OidcAuthority") + "/logout?returnTo=");
        public static string WhatsNewUrl => Settings.WhatsNewUrl;
        public static string RideReadyUrl => Settings.RideReadyUrl;
        public static string ContentfulUrl => Settings.ContentfulUrl;
        public static string ContentfulToken => Settings.ContentfulToken;
        public static string ManageRCPlusSubscriptionUrl => Settings.ManageRCPlusSubscriptionUrl;

        public static string MapboxOwnerId => Value(nameof(MapboxOwnerId));
        public static string ExternalLogClientId => Value(nameof(ExternalLogClientId));
        public static string MedalliaGenericFormId => Value(nameof(MedalliaGenericFormId));
        public static string MedalliaInterceptFormId => Value(nameof(MedalliaInterceptFormId));
        public static string MedalliaAppBrandParam => Value(nameof(MedalliaAppBrandParam));
        public static string MedalliaTrackingParam => Value(nameof(MedalliaTrackingParam));
        public static string AerisID => Value(nameof(AerisID));
        public static string AerisSecret => Value(nameof(AerisSecret));
        /// <summary>
        /// Casting a JToken to int throws when the key is missing or null, unlike the string-valued
        /// getters.
        /// </summary>
        public static int MinOsVersion => (int)Raw[nameof(MinOsVersion)];
        public static int NextMinOsVersion => (int)Raw[nameof(NextMinOsVersion)];
        /// <summary>
        /// Parsed with the invariant culture, so the result does not depend on the device culture.
        /// </summary>
        public static DateTime NextMinOsVersionDate => DateTime.Parse(Value(nameof(NextMinOsVersionDate)), CultureInfo.InvariantCulture);
        public static Uri ShoppingUrl => Link(nameof(ShoppingUrl));
        public static Uri FinanceUrl => Link(nameof(FinanceUrl));
        public static Uri InsuranceUrl => Link(nameof(InsuranceUrl));
        public static Uri SyroViosRidersGroupUrl => Link(nameof(SyroViosRidersGroupUrl));
        public static string ExtendedWarrantyUrl => Value(nameof(ExtendedWarrantyUrl));
        public static string DefaultOwnersManualUrl => Value(nameof(DefaultOwnersManualUrl));
        public static string SMSTermsAndConditionUrl => Value(nameof(SMSTermsAndConditionUrl));
        public static string PrivacyNoticeUrl => Value(nameof(PrivacyNoticeUrl));

        /// <summary>
        /// Filled once at type initialization, with one entry per AppSku member, NONE and All
        /// included. Each entry holds the rentals template filled in with that SKU, or null when
        /// the key is absent.
        /// </summary>
        public static IReadOnlyDictionary<AppSku, string> RentalsUrls { get; } =
            Enum.GetValues(typeof(AppSku)).Cast<AppSku>().ToDictionary(sku => sku, sku => SkuLink("RentalsUrl", sku));

        /// <summary>
        /// Called without an SKU, these getters use the build's own SKU; the platform store and
        /// help getters require one.
        /// </summary>
        public static string GetRecommendedMaintenanceUrl(AppSku? sku = null) => SkuLink("RecommendedMaintenanceUrl", sku);
        public static string GetVehicleHelpUrl(AppSku? sku = null) => SkuLink("VehicleHelpUrl", sku);
        public static string GetPartsCatalogUrl(AppSku? sku = null) => SkuLink("PartsCatalogUrl", sku);
        public static string GetMaintenanceItemsUrl(AppSku? sku = null) => SkuLink("MaintenanceItemsUrl", sku);
        public static string GetPlatformBrandStoreUrl(AppSku sku) => SkuLink("PlatformBrandStoreUrl", sku);
        public static string GetHelpUrl(AppSku sku) => SkuLink("HelpUrl", sku);

        /// <summary>
        /// ORV, IND and SLG have their own schemes; every other SKU, NONE included, gets the
        /// default BundleUrlScheme.
        /// </summary>
        public static string GetBundleUrlScheme(AppSku sku)
        {
            switch (sku)
            {
                case AppSku.ORV: return Settings.BundleUrlSchemeORV;
                case AppSku.IND: return Settings.BundleUrlSchemeIND;
                case AppSku.SLG: return Settings.BundleUrlSchemeSLG;
                default: return Settings.BundleUrlScheme;
            }
        }
    }
}
