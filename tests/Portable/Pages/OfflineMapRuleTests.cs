/*
 * Tests the offline map rules. With three installed packages the page model reports the download
 * limit as reached and shows only the continue button. Deleting one map uninstalls it through the
 * manager and lowers the count in the label. A Wi-Fi-only download ends with an error once the
 * network reports mobile data. Each test uses its own OfflineMapManager subclass, which overrides
 * the package, catalog and download hooks so that package state stays in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using TinyIoC;
using XLabs.Platform.Services;
using Xunit;

namespace DalleVik.Tests.Portable.Pages
{
    public class OfflineMapRuleTests
    {
        /// <summary>
        /// Holds the installed packages in a public list that starts with three entries. The page
        /// model reads it through InstalledPackages and removes from it through UninstallPackage,
        /// so the test can check the list directly.
        /// </summary>
        class Maps : OfflineMapManager
        {
            public readonly List<string> Installed = new List<string> { "USMN", "USWI", "CAON" };
            public Maps() : base(null) { }
            public override void CancelDownload() { }
            public override string[] InstalledPackages() => Installed.ToArray();
            public override void UninstallPackage(string package) => Installed.Remove(package);
            public override void UninstallAllPackages() => Installed.Clear();
            protected override string GetMapCatalogJsonUrl() => "http://127.0.0.1:9/";
            protected override string GetThirdPartyMapCatalogJsonUrl() => "http://127.0.0.1:9/";
            /// <summary>
            /// Every download finishes at once with a successful result.
            /// </summary>
            protected override Task<Result> DownloadAndInstallPackageHelper(string package, Action<int> onProgressUpdate) => Task.FromResult(new Result(true, null));
        }

        /// <summary>
        /// Reports every host as reachable; Change raises ReachabilityChanged so the test can
        /// switch the network by hand.
        /// </summary>
        class Wifi : INetwork
        {
            public event Action<NetworkStatus> ReachabilityChanged;
            public Task<bool> IsReachable(string host, TimeSpan timeout) => Task.FromResult(true);
            public void Change(NetworkStatus status) => ReachabilityChanged?.Invoke(status);
        }

        // A download runs until CancelDownload, which ends it as the Android manager does: not completed, no error of its own.
        class RunningDownload : OfflineMapManager
        {
            /// <summary>
            /// The download helper returns this source's task, so a download stays pending until
            /// CancelDownload completes it.
            /// </summary>
            readonly TaskCompletionSource<Result> download = new TaskCompletionSource<Result>();
            public RunningDownload(INetwork network) : base(network) { }
            /// <summary>
            /// TrySetResult makes a second cancel do nothing instead of throwing.
            /// </summary>
            public override void CancelDownload() => download.TrySetResult(new Result(false, null));
            public override string[] InstalledPackages() => new string[0];
            public override void UninstallPackage(string package) { }
            public override void UninstallAllPackages() { }
            protected override string GetMapCatalogJsonUrl() => "http://127.0.0.1:9/";
            protected override string GetThirdPartyMapCatalogJsonUrl() => "http://127.0.0.1:9/";
            protected override Task<Result> DownloadAndInstallPackageHelper(string package, Action<int> onProgressUpdate) => download.Task;
        }

        [Fact]
        public void ThreeOfflineMapsAreTheLimitAndRemovingOneUninstallsIt()
        {
            TinyIoCContainer.Current.Register<IUserDialogs>(UserDialogs.Instance);
            var maps = new Maps();
            var model = new OfflineMapPageModel(maps);
            // Three maps are installed and the label shows a limit of three, so the limit is
            // already reached when the model is built.
            Assert.True(model.DownloadLimitReached);
            Assert.True(model.IsButtonContinueVisible);
            Assert.False(model.IsButtonSkipVisible || model.IsButtonDownloadVisible);

            // Deletes the USWI entry, picked from the model's selected maps.
            model.DeleteDownloadedMapCommand.Execute(model.SelectedMaps.Single(m => m.Code == "USWI"));

            Assert.False(model.DownloadLimitReached);
            Assert.Equal(new[] { "USMN", "CAON" }, maps.Installed);
            // After one of the three maps is removed, the label reads 2 of 3.
            Assert.Equal("SELECTED MAPS (2 OF 3)", model.SelectedMapsLabelText);
        }

        [Fact]
        public async Task AWifiOnlyDownloadStopsWhenThePhoneSwitchesToMobileData()
        {
            var network = new Wifi();
            // The last argument asks for a Wi-Fi-only download. The task is kept rather than
            // awaited because it stays pending until it is cancelled.
            var download = new RunningDownload(network).DownloadAndInstallPackage("USMN", p => { }, true);

            // The base manager is expected to react to carrier data by cancelling, which completes
            // the pending helper as not completed, and then to set its own Wi-Fi error.
            network.Change(NetworkStatus.ReachableViaCarrierDataNetwork);

            // Racing against a five-second delay bounds the wait: if the download is still
            // pending, the delay wins and Assert.Same fails instead of the test hanging.
            Assert.Same(download, await Task.WhenAny(download, Task.Delay(TimeSpan.FromSeconds(5))));
            Assert.False(download.Result.Completed);
            Assert.Equal("No Wi-Fi connection available for a Wi-Fi-only download.", download.Result.Error);
        }
    }
}
