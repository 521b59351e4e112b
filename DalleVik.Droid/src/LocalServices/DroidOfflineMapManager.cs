/*
 * Downloads, lists and removes offline map packages on Android. A download looks up the package's
 * file in the catalog, streams it into a .part file while reporting percent progress, then renames
 * it into place. InstalledPackages skips .part files, so a download that is in progress or was
 * left behind is never listed. CancelDownload stops the current download through a shared token
 * source.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable;
using XLabs.Platform.Services;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// Android offline map packages: each package is one file, named by its code, in the Maps folder of the app's data.
    /// </summary>
    public class DroidOfflineMapManager : OfflineMapManager
    {
        CancellationTokenSource download;

        public DroidOfflineMapManager(INetwork network) : base(network)
        {
            // CreateDirectory leaves an existing folder as it is and returns it.
            MapDirectory = Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Maps")).FullName;
        }

        public override void CancelDownload() => download?.Cancel();

        public override string[] InstalledPackages() => Directory.GetFiles(MapDirectory).Select(Path.GetFileName).Where(f => !f.EndsWith(".part")).ToArray();

        public override void UninstallPackage(string package) => File.Delete(Path.Combine(MapDirectory, package));

        public override void UninstallAllPackages()
        {
            foreach (var package in InstalledPackages())
                UninstallPackage(package);
        }

        protected override string GetMapCatalogJsonUrl() => AppConfig.TrailApiBaseUrl + "maps/catalog.json";

        protected override string GetThirdPartyMapCatalogJsonUrl() => AppConfig.TrailApiBaseUrl + "maps/thirdparty/catalog.json";

        protected override async Task<Result> DownloadAndInstallPackageHelper(string package, Action<int> onProgressUpdate)
        {
            var info = await GetPackageInfo(package);
            if (info == null)
                return new Result(false, LostNetworkConnection);
            // Each download gets a new token source, so CancelDownload affects only the latest
            // one.
            download = new CancellationTokenSource();
            var path = Path.Combine(MapDirectory, package);
            try
            {
                // The package's file path is resolved against the catalog URL, and
                // ResponseHeadersRead lets the body stream instead of being buffered whole.
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(new Uri(new Uri(GetMapCatalogJsonUrl()), info.File), HttpCompletionOption.ResponseHeadersRead, download.Token))
                {
                    response.EnsureSuccessStatusCode();
                    // Prefers the server's Content-Length and falls back to the size given in the
                    // catalog.
                    var size = response.Content.Headers.ContentLength ?? info.Size;
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(path + ".part"))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, download.Token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            // For example, 40960 of 81920 bytes gives 50; with no usable size,
                            // only the final 100 is reported.
                            if (size > 0)
                                onProgressUpdate((int)(output.Length * 100 / size));
                        }
                    }
                }
                // Runs after the output file is closed, and replaces any existing package file.
                File.Move(path + ".part", path, true);
                onProgressUpdate(100);
                return new Result(true, null);
            }
            catch (Exception e)
            {
                File.Delete(path + ".part");
                // A cancelled download fails with no message; any other error reports a lost
                // connection.
                return new Result(false, e is OperationCanceledException ? null : LostNetworkConnection);
            }
        }
    }
}
