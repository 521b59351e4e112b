/*
 * Base class for offline map packages: platform subclasses supply the catalog URLs and the
 * download, install, cancel and uninstall steps, and this class adds network watching and catalog
 * fetching around them. DownloadAndInstallPackage listens for reachability changes only while the
 * subclass helper runs. It cancels on lost connectivity and swaps a cancelled result for one
 * carrying the reason. DownloadMapCatalog fetches two JSON catalogs one after the other, each
 * failing on its own, and stores them in fields. The package-info lookups call it again each time.
 * A fixed code-to-name table backs the Canadian and US code lists and the display names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using Splat;

namespace DalleVik.Portable
{
    /// <summary>
    /// Implementing Splat's IEnableLogger is what makes the this.Log() calls below available.
    /// </summary>
    public abstract class OfflineMapManager : IEnableLogger
    {
        /// <summary>
        /// Texts returned in Result.Error; the first two are assigned by the reachability handler
        /// in DownloadAndInstallPackage.
        /// </summary>
        protected const string LostWifiConnection = "No Wi-Fi connection available for a Wi-Fi-only download.";
        protected const string LostNetworkConnection = "No Internet connection available.";
        protected const string InsufficientSpace = "Insufficient space on phone to download map.";
        /// <summary>
        /// Each key is a two-letter country prefix plus a two-letter region code; the prefix is
        /// what GetAvailableMapCodesCA and GetAvailableMapCodesUS filter on, and the value is the
        /// display name GetPackageName returns.
        /// </summary>
        private Dictionary<string, string> offlineMapNames = new Dictionary<string, string>
        {
            // Canadian provinces/territories
            {"CAAB", "Alberta"},
            {"CABC", "British Columbia"},
            {"CAMB", "Manitoba"},
            {"CANB", "New Brunswick"},
            {"CANL", "Newfoundland and Labrador"},
            {"CANS", "Nova Scotia"},
            {"CANT", "Northwest Territories"},
            {"CANU", "Nunavut"},
            {"CAON", "Ontario"},
            {"CAPE", "Prince Edward Island"},
            {"CAQC", "Québec"},
            {"CASK", "Saskatchewan"},
            {"CAYT", "Yukon"},

            // US states
            {"USAL", "Alabama"},
            {"USAK", "Alaska"},
            {"USAZ", "Arizona"},
            {"USAR", "Arkansas"},
            {"USCA", "California"},
            {"USCO", "Colorado"},
            {"USCT", "Connecticut"},
            {"USDE", "Delaware"},
            {"USDC", "District Of Columbia"},
            {"USFL", "Florida"},
            {"USGA", "Georgia"},
            {"USHI", "Hawaii"},
            {"USID", "Idaho"},
            {"USIL", "Illinois"},
            {"USIN", "Indiana"},
            {"USIA", "Iowa"},
            {"USKS", "Kansas"},
            {"USKY", "Kentucky"},
            {"USLA", "Louisiana"},
            {"USME", "Maine"},
            {"USMD", "Maryland"},
            {"USMA", "Massachusetts"},
            {"USMI", "Michigan"},
            {"USMN", "Minnesota"},
            {"USMS", "Mississippi"},
            {"USMO", "Missouri"},
            {"USMT", "Montana"},
            {"USNE", "Nebraska"},
            {"USNV", "Nevada"},
            {"USNH", "New Hampshire"},
            {"USNJ", "New Jersey"},
            {"USNM", "New Mexico"},
            {"USNY", "New York"},
            {"USNC", "North Carolina"},
            {"USND", "North Dakota"},
            {"USOH", "Ohio"},
            {"USOK", "Oklahoma"},
            {"USOR", "Oregon"},
            {"USPA", "Pennsylvania"},
            {"USRI", "Rhode Island"},
            {"USSC", "South Carolina"},
            {"USSD", "South Dakota"},
            {"USTN", "Tennessee"},
            {"USTX", "Texas"},
            {"USUT", "Utah"},
            {"USVT", "Vermont"},
            {"USVA", "Virginia"},
            {"USWA", "Washington"},
            {"USWV", "West Virginia"},
            {"USWI", "Wisconsin"},
            {"USWY", "Wyoming"}
        };

        /// <summary>
        /// Hold the last catalogs that parsed; a failed download leaves the earlier value in place,
        /// so a later call can return a catalog from a previous fetch, or null if none has ever
        /// succeeded.
        /// </summary>
        private MapCatalog catalog;
        private MapCatalog thirdPartyCatalog;

        /// <summary>
        /// Subscribed to only for the length of one DownloadAndInstallPackage call.
        /// </summary>
        private XLabs.Platform.Services.INetwork network;

        /// <summary>
        /// Called from the reachability handler, which may fire while
        /// DownloadAndInstallPackageHelper is still awaiting.
        /// </summary>
        public abstract void CancelDownload();
        public abstract string[] InstalledPackages();
        public abstract void UninstallPackage(string package);
        public abstract void UninstallAllPackages();

        /// <summary>
        /// Both URL strings go through UriBuilder, which throws on a string it cannot parse; that
        /// happens before the try blocks in DownloadMapCatalog, so the exception reaches the
        /// caller.
        /// </summary>
        protected abstract string GetMapCatalogJsonUrl();
        protected abstract string GetThirdPartyMapCatalogJsonUrl();
        /// <summary>
        /// Should report Completed as false when CancelDownload stopped it, since that is what lets
        /// the wrapper substitute the network error text.
        /// </summary>
        protected abstract Task<Result> DownloadAndInstallPackageHelper(string package, Action<int> onProgressUpdate);

        public int Version { get; set; }
        public int ThirdPartyVersion { get; set; }
        public string MapDirectory { get; set; }

        public OfflineMapManager(XLabs.Platform.Services.INetwork network)
        {

            this.network = network;
        }

        /// <summary>Downloads and installs package simultaneously.</summary>
        public async Task<Result> DownloadAndInstallPackage(string package, Action<int> onProgressUpdate, bool wifiOnlyDownload)
        {
            // Captured by the handler closure and written from the reachability event, then read
            // after the helper finishes.
            string error = null;

            // NotReachable always cancels; any other status other than Wi-Fi cancels only for
            // Wi-Fi-only downloads. For example, switching to cellular with wifiOnlyDownload true
            // sets LostWifiConnection, and with it false nothing happens.
            Action<XLabs.Platform.Services.NetworkStatus> networkHandler = (XLabs.Platform.Services.NetworkStatus status) =>
            {
                this.Log().Info("Network Changed: " + status.ToString());

                if (status == XLabs.Platform.Services.NetworkStatus.NotReachable)
                {
                    error = LostNetworkConnection;
                    CancelDownload();
                }
                else if (status != XLabs.Platform.Services.NetworkStatus.ReachableViaWiFiNetwork &&
                    wifiOnlyDownload)
                {
                    error = LostWifiConnection;
                    CancelDownload();
                }
            };

            // Subscribed before the helper starts so a drop at any point of the download is seen.
            network.ReachabilityChanged += networkHandler;
            // If the handler fired but the helper still reported Completed true, the helper's own
            // result is returned and the error text is dropped.
            Result result;
            try
            {
                result = await DownloadAndInstallPackageHelper(package, onProgressUpdate);
            }
            finally
            {
                // Unsubscribing in finally, even when the helper throws, keeps this handler from
                // cancelling a later, unrelated download.
                network.ReachabilityChanged -= networkHandler;
            }

            // A download the handler cancelled reports why.
            return error != null && !result.Completed ? new Result(false, error) : result;
        }

        public async Task<Tuple<MapCatalog, MapCatalog>> DownloadMapCatalog()
        {
            var builder = new UriBuilder(GetMapCatalogJsonUrl());
            var mapCatalogJsonUrl = builder.Uri;

            var thirdPartyBuilder = new UriBuilder(GetThirdPartyMapCatalogJsonUrl());
            var thirdPartyMapCatalogJsonUrl = thirdPartyBuilder.Uri;

            // One HttpClient serves both requests and is disposed once both are done.
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                string json = string.Empty;
                string thirdPartyJson = string.Empty;
                HttpResponseMessage response = null;
                // Download our Map Catalog
                try
                {
                    // ConfigureAwait(false) means the rest of the method, including
                    // OnMapCatalogJsonDownloaded, may run off the caller's synchronization
                    // context.
                    response = await client.GetAsync(mapCatalogJsonUrl).ConfigureAwait(continueOnCapturedContext: false);
                    // A non-success status throws here and is handled by the catch below, leaving
                    // catalog unchanged.
                    response.EnsureSuccessStatusCode();

                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                    {
                        using (var reader = new System.IO.StreamReader(stream, new UTF8Encoding()))
                        {
                            json = await reader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }


                    // The hook receives the raw text before deserialization, so it sees JSON that
                    // may later fail to parse.
                    OnMapCatalogJsonDownloaded(json);
                    catalog = JsonConvert.DeserializeObject<MapCatalog>(json);
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown by the hook or by JsonConvert, is only
                    // logged; the third-party fetch still runs.
                    this.Log().Warn("Error while downloading map catalog: " + ex.Message);
                }

                // Download our Third-Party Map Catalog
                try
                {
                    response = await client.GetAsync(thirdPartyMapCatalogJsonUrl).ConfigureAwait(continueOnCapturedContext: false);
                    response.EnsureSuccessStatusCode();

                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                    {
                        using (var reader = new System.IO.StreamReader(stream, new UTF8Encoding()))
                        {
                            thirdPartyJson = await reader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }


                    // Same hook as the main catalog; an override tells the two apart only by the
                    // JSON content.
                    OnMapCatalogJsonDownloaded(thirdPartyJson);
                    thirdPartyCatalog = JsonConvert.DeserializeObject<MapCatalog>(thirdPartyJson);
                }
                catch (Exception ex)
                {
                    this.Log().Warn("Error while downloading third-party map catalog: " + ex.Message);
                }
            }

            // The tuple itself is never null, but either item can be null or a leftover from an
            // earlier call.
            return Tuple.Create(catalog, thirdPartyCatalog);
        }

        /// <summary>
        /// Returns the 13 keys starting with "CA", such as "CAAB"; nothing is downloaded or checked
        /// against the catalog.
        /// </summary>
        public string[] GetAvailableMapCodesCA()
        {
            var caMaps = (from code
                          in offlineMapNames.Keys
                          where code.StartsWith("CA")
                          select code).ToArray();

            return caMaps;
        }

        /// <summary>
        /// Returns the 51 keys starting with "US", District of Columbia included.
        /// </summary>
        public string[] GetAvailableMapCodesUS()
        {
            var usMaps = (from code
                          in offlineMapNames.Keys
                          where code.StartsWith("US")
                          select code).ToArray();

            return usMaps;
        }

        /// <summary>
        /// An unknown code comes back unchanged, so "USPR" yields "USPR" rather than null.
        /// </summary>
        public string GetPackageName(string packageCode)
        {
            string name;
            if (offlineMapNames.TryGetValue(packageCode, out name))
                return name;

            return packageCode;
        }
        /// <summary>
        /// Downloads both catalogs on every call and searches only the first; returns null when
        /// that catalog is unavailable or has no package with a matching code.
        /// </summary>
        public async Task<MapPackage> GetPackageInfo(string packageCode)
        {
            var catalogs = await DownloadMapCatalog();
            if (catalogs == null || catalogs.Item1 == null)
                return null;

            var mapCatalog = catalogs.Item1;
            return mapCatalog.Packages.FirstOrDefault((p) => p.PackageCode == packageCode);
        }

        /// <summary>
        /// Same as GetPackageInfo but searches the third-party catalog, Item2.
        /// </summary>
        public async Task<MapPackage> GetThirdPartyPackageInfo(string packageCode)
        {
            var catalogs = await DownloadMapCatalog();
            if (catalogs == null || catalogs.Item2 == null)
                return null;

            var mapCatalog = catalogs.Item2;
            return mapCatalog.Packages.FirstOrDefault((p) => p.PackageCode == packageCode);
        }

        /// <summary>
        /// Called once per downloaded catalog, main then third-party; the default does nothing.
        /// </summary>
        protected virtual void OnMapCatalogJsonDownloaded(string json) { }

        /// <summary>
        /// Completed false with Error set is how DownloadAndInstallPackage reports a
        /// network-triggered cancellation.
        /// </summary>
        public class Result
        {
            public Result(bool completed, string error)
            {
                Completed = completed;
                Error = error;
            }

            public bool Completed { get; set; }
            public string Error { get; set; }
        }
    }
}
