using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using TinyIoC;
using Xunit;

namespace DalleVik.Tests.Portable.Pages
{
    public class OfflineMapRuleTests
    {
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
            protected override Task<Result> DownloadAndInstallPackageHelper(string package, Action<int> onProgressUpdate) => Task.FromResult(new Result(true, null));
        }

        [Fact]
        public void ThreeOfflineMapsAreTheLimitAndRemovingOneUninstallsIt()
        {
            TinyIoCContainer.Current.Register<IUserDialogs>(UserDialogs.Instance);
            var maps = new Maps();
            var model = new OfflineMapPageModel(maps);
            Assert.True(model.DownloadLimitReached);
            Assert.True(model.IsButtonContinueVisible);
            Assert.False(model.IsButtonSkipVisible || model.IsButtonDownloadVisible);

            model.DeleteDownloadedMapCommand.Execute(model.SelectedMaps.Single(m => m.Code == "USWI"));

            Assert.False(model.DownloadLimitReached);
            Assert.Equal(new[] { "USMN", "CAON" }, maps.Installed);
            Assert.Equal("SELECTED MAPS (2 OF 3)", model.SelectedMapsLabelText);
        }
    }
}
