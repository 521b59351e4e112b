/*
 * Lets the user build a list of up to three offline map packages and download them one after
 * another. SelectedMaps starts with the installed packages. ShowMapList opens a list page of US or
 * Canadian codes not yet chosen and hooks each entry, so that marking it Selected adds it here.
 * Every change to SelectedMaps re-raises the computed button and label properties through Refresh,
 * and the download command does the same before and after its run. Status drives the flow:
 * Selected means chosen but not downloaded, Downloading means in progress, and a completed
 * download moves the map to AvailableForDownload.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    /// <summary>Picks up to three states or provinces from OfflineMapListPage and downloads them through the OfflineMapManager.</summary>
    public class OfflineMapPageModel : PageModelBase
    {
        /// <summary>
        /// DownloadLimitReached turns true at this count, and the list-page handler then refuses
        /// further additions.
        /// </summary>
        const int MaxMaps = 3;
        readonly OfflineMapManager mapManager;

        public OfflineMapPageModel(OfflineMapManager mapManager)
        {
            this.mapManager = mapManager;
            SelectedMaps = new ObservableCollection<OfflineMap>(mapManager.InstalledPackages().Select(code => new OfflineMap { Code = code, Name = mapManager.GetPackageName(code) }));
            // Adding or removing maps, from either the list page or the delete command, updates
            // the visibility flags and the label through this handler.
            SelectedMaps.CollectionChanged += (s, e) => Refresh();
            ShowMapListUSCommand = new CommandEx(() => ShowMapList(mapManager.GetAvailableMapCodesUS()), "ShowMapListUSCommand");
            ShowMapListCACommand = new CommandEx(() => ShowMapList(mapManager.GetAvailableMapCodesCA()), "ShowMapListCACommand");
            DoneCommand = new CommandEx(async () => await GoBack(), null, "DoneCommand");
            CancelDownloadsCommand = new CommandEx(() => mapManager.CancelDownload(), "CancelDownloadsCommand");
            // Unlike CancelDownloadsCommand, this asks for confirmation first and cancels only on
            // Yes.
            PromptDownloadsCancelCommand = new CommandEx(async () =>
            {
                if (await DialogService.ConfirmAsync("Cancel the map download?", "Offline Maps", "Yes", "No"))
                    mapManager.CancelDownload();
            }, null, "PromptDownloadsCancelCommand");
            DeleteDownloadedMapCommand = new CommandEx(item =>
            {
                // A map being downloaded cannot be removed. A map still only Selected has nothing
                // installed, so it is just dropped from the list; any other status uninstalls the
                // package first.
                if (!(item is OfflineMap map) || map.IsDownloading)
                    return;
                if (map.Status != OfflineMapDownloadStatus.Selected)
                    mapManager.UninstallPackage(map.Code);
                SelectedMaps.Remove(map);
            }, "DeleteDownloadedMapCommand");
            DownloadMapsCommand = new CommandEx(async () =>
            {
                IsDownloading = true;
                Refresh();
                // Only Selected maps are downloaded, in list order. ToList takes a snapshot, so
                // the collection can change during the awaits without breaking the enumeration.
                foreach (var map in SelectedMaps.Where(m => m.Status == OfflineMapDownloadStatus.Selected).ToList())
                {
                    map.Status = OfflineMapDownloadStatus.Downloading;
                    // The progress callback value is divided by 100, so 40 becomes 0.4 for
                    // DownloadProgress; the current DownloadWifi value is passed on to the
                    // manager.
                    var result = await mapManager.DownloadAndInstallPackage(map.Code, p => map.DownloadProgress = p / 100.0, DownloadWifi);
                    map.Status = result.Completed ? OfflineMapDownloadStatus.AvailableForDownload : OfflineMapDownloadStatus.Selected;
                    // An incomplete result puts the map back to Selected, shows the error if there
                    // is one and stops the loop. Later maps stay Selected, and the download button
                    // reappears for another try.
                    if (!result.Completed)
                    {
                        if (!string.IsNullOrEmpty(result.Error))
                            await DialogService.AlertAsync(result.Error, "Offline Maps", "OK");
                        break;
                    }
                }
                IsDownloading = false;
                Refresh();
            }, null, "DownloadMapsCommand");
        }

        public ObservableCollection<OfflineMap> SelectedMaps { get; }
        public bool DownloadWifi { get; set; } = true;
        public bool IsDownloading { get; private set; }
        public bool DownloadLimitReached => SelectedMaps.Count >= MaxMaps;
        public double SelectedMapsGridHeight => SelectedMaps.Count * 40;
        public string SelectedMapsLabelText => $"SELECTED MAPS ({SelectedMaps.Count} OF {MaxMaps})";
        public bool IsButtonSkipVisible => SelectedMaps.Count == 0;
        public bool IsButtonCancelDownloadVisible => IsDownloading;
        public bool IsButtonDownloadVisible => !IsDownloading && SelectedMaps.Any(m => m.Status == OfflineMapDownloadStatus.Selected);
        /// <summary>
        /// True only when idle, with at least one map, and with none still waiting in Selected.
        /// </summary>
        public bool IsButtonContinueVisible => !IsDownloading && !IsButtonSkipVisible && !IsButtonDownloadVisible;

        public CommandEx ShowMapListUSCommand { get; }
        public CommandEx ShowMapListCACommand { get; }
        public CommandEx DoneCommand { get; }
        public CommandEx CancelDownloadsCommand { get; }
        public CommandEx PromptDownloadsCancelCommand { get; }
        public CommandEx DeleteDownloadedMapCommand { get; }
        public CommandEx DownloadMapsCommand { get; }

        void ShowMapList(IEnumerable<string> codes)
        {
            // Codes already in SelectedMaps are left out, and the rest are sorted by package name.
            var maps = new ObservableCollection<OfflineMap>(codes.Where(c => SelectedMaps.All(m => m.Code != c))
                .Select(c => new OfflineMap { Code = c, Name = mapManager.GetPackageName(c) }).OrderBy(m => m.Name));
            // OfflineMapListPage marks the tapped map Selected before it goes back.
            foreach (var map in maps)
                map.PropertyChanged += async (s, e) =>
                {
                    // Reacts only to a Status change into Selected; it ignores maps already added
                    // and any addition beyond the limit.
                    if (e.PropertyName != nameof(OfflineMap.Status) || map.Status != OfflineMapDownloadStatus.Selected || SelectedMaps.Contains(map) || DownloadLimitReached)
                        return;
                    SelectedMaps.Add(map);
                    // The size is filled in after the map is added: SkmSize divided by 1048576
                    // with at most one decimal, so 5767168 gives "5.5 MB". When no info comes
                    // back, FileSize stays unset.
                    var info = await mapManager.GetPackageInfo(map.Code);
                    if (info != null)
                        map.FileSize = $"{info.SkmSize / 1048576.0:0.#} MB";
                };
            NavigateTo<OfflineMapListPageModel>(new object[] { maps });
        }

        void Refresh()
        {
            foreach (var name in new[] { nameof(DownloadLimitReached), nameof(SelectedMapsGridHeight), nameof(SelectedMapsLabelText), nameof(IsButtonSkipVisible),
                nameof(IsButtonCancelDownloadVisible), nameof(IsButtonDownloadVisible), nameof(IsButtonContinueVisible) })
                RaisePropertyChanged(name);
        }
    }
}
