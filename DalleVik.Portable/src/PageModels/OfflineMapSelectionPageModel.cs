/*
 * Lets the user frame an area of the map to download for offline use. The selected area is the
 * page minus fixed margins: 50 on the left and right, 100 on the top and bottom, and a further 50
 * for the action bar. Whenever the camera settles, EstimateDownload turns that rectangle into map
 * bounds, flags whether the area is too large and estimates its size. The download command
 * snapshots the map, starts the download and closes the page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Map.Mapbox;
using Acr.UserDialogs;
using Naxam.Mapbox;
using Xamarin.Forms;
using MapViewModel = DalleVik.Portable.Map.Mapbox.MapViewModel;

namespace DalleVik.Portable.PageModels
{
    public class OfflineMapSelectionPageModel : PageModelBase
    {
        /// <summary>
        /// These are static and publicly writable, so every instance shares them;
        /// GetDownloadScreenCoordinates uses them to size the selection.
        /// </summary>
        public static GridLength MapShadeTopBottomHeight = new GridLength(100d);

        public static GridLength MapShadeLeftRightWidth = new GridLength(50d);

        public static GridLength ActionViewHeight = new GridLength(50d);

        private CommandEx downloadCommand;
        private CommandEx cancelCommand;
        private CommandEx backButtonPressedCommand;

        private readonly IOfflineMapService mapDownloadService;
        private DeviceInformationServiceBase deviceInformationService;
        private IUserDialogs dialogService;
        private IEventHub eventHub;

        /// <summary>
        /// Only its HasValue is checked, in GetScreenBounds; the rectangle's size comes from
        /// PageWidth and PageHeight instead.
        /// </summary>
        private Rectangle? pageBounds;

        public Rectangle? PageBounds
        {
            get => pageBounds;
            set {
                if (Equals(PageBounds, value))
                {
                    return;
                }

                pageBounds = value;
                this.RaisePropertyChanged(nameof(PageBounds));
            }
        }

        private double pageWidth;

        public double PageWidth
        {
            get => pageWidth;

            set
            {
                if (pageWidth == value)
                {
                    return;
                }

                pageWidth = value;
                this.RaisePropertyChanged(nameof(PageWidth));
            }
        }

        private double pageHeight;

        public double PageHeight
        {
            get => pageHeight;

            set
            {
                if (pageHeight == value)
                {
                    return;
                }

                pageHeight = value;
                this.RaisePropertyChanged(nameof(PageHeight));
            }
        }

        public OfflineMapSelectionPageModel(IOfflineMapService mapDownloadService, MapStylePlugin mapStylePlugin, FirstViewReadOnlyMapPlugin firstViewReadOnlyMapPlugin,
            DeviceInformationServiceBase deviceInformationService, IUserDialogs dialogService, IEventHub eventHub, IThreadInvocationHelper threadHelper)
        {
            this.mapDownloadService = mapDownloadService;
            this.deviceInformationService = deviceInformationService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;

            // Only style and first-view plugins are attached, and rotation and tilt are off, so
            // the selection stays a flat, axis-aligned area.
            this.MapViewModel = new MapViewModel(threadHelper, new MapPlugin[] { mapStylePlugin, firstViewReadOnlyMapPlugin }, true)
            {
                RotationEnabled = false,
                TiltEnabled = false
            };

            this.MapViewModel.PropertyChanged += Map_PropertyChanged;
            // PageBounds is still null here, so this first estimate uses the fallback bounds from
            // GetScreenBounds.
            EstimateDownload();
        }

        private MapViewModel mapViewModel;

        public MapViewModel MapViewModel
        {
            get
            {
                return mapViewModel;
            }

            set
            {
                if (Equals(mapViewModel, value))
                {
                    return;
                }

                mapViewModel = value;
                RaisePropertyChanged(nameof(MapViewModel));
            }
        }

        public CommandEx DownloadCommand
        {
            get
            {
                return this.downloadCommand ?? (this.downloadCommand = new CommandEx(async () =>
                {
                    // A too-large area only shows an alert and leaves the page open, so the user
                    // can zoom in and try again.
                    if (this.IsMapTooLarge)
                    {
                        await dialogService.ShowAlertMessage(StringResources.DownloadTooLargeText, null, StringResources.OkButtonText);
                    }
                    else
                    {
                        var region = GetScreenBounds();
                        // With no region, nothing is downloaded, but the page still closes below.
                        if (region != null)
                        {
                            // take a map snapshot to store the area of the map where the user has selected to download
                            var snapshot = await GenerateSnapshot();
                            await this.mapDownloadService.StartMapDownload(region, snapshot);
                        }

                        // Android also moves the main view to the map before the modal is popped.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            PageNavigationHelper.NavigateToMap(eventHub);
                        }

                        await PopModal();
                    }
                }));
            }
        }

        public CommandEx CancelCommand
        {
            get
            {
                return this.cancelCommand ?? (this.cancelCommand = new CommandEx(async () =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        PageNavigationHelper.NavigateToMap(eventHub);
                    }

                    await PopModal();
                }));
            }
        }

        public CommandEx BackButtonPressedCommand
        {
            get
            {
                // This only switches Android to the map; it does not pop the page itself.
                return this.backButtonPressedCommand ?? (this.backButtonPressedCommand = new CommandEx(() =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        PageNavigationHelper.NavigateToMap(eventHub);
                    }
                }));
            }
        }

        private bool isMapTooLarge;
        public bool IsMapTooLarge
        {
            get => isMapTooLarge;
            set
            {
                if (isMapTooLarge == value)
                {
                    return;
                }

                isMapTooLarge = value;
                RaisePropertyChanged(nameof(IsMapTooLarge));
            }
        }

        private long downloadSize;
        public long DownloadSize
        {
            get => downloadSize;
            set
            {
                if (downloadSize == value)
                {
                    return;
                }

                downloadSize = value;
                RaisePropertyChanged(nameof(DownloadSize));
            }
        }

        public async Task<byte[]> GenerateSnapshot()
        {
            byte[] snapshot = null;
            // On Android the snapshot wait is capped at 2000 ms. Result is read only when Timeout
            // returns true; otherwise the download starts with a null snapshot.
            if (Device.RuntimePlatform == Device.Android)
            {
                var snapshotTask = MapViewModel.MapFunctions?.TakeSnapshotAsync();
                if (await TaskExtensions.Timeout(snapshotTask, 2000))
                {
                    snapshot = snapshotTask.Result;
                }
            }
            else
            {
                // Other platforms wait for the snapshot with no time limit.
                snapshot = await MapViewModel.MapFunctions?.TakeSnapshotAsync();
            }

            return snapshot;
        }

        public Bounds GetScreenBounds()
        {
            if (!PageBounds.HasValue)
            {
                // Until the page reports its bounds, these fixed bounds stand in for the
                // selection.
                return new Bounds(80d, -80d, -170d, 170d);
            }

            var rect = GetDownloadScreenCoordinates();
            // Edges are passed in left, top, right, bottom order to convert the screen rectangle
            // into map bounds.
            return MapViewModel.GetBounds(rect.Left,
                rect.Top,
                rect.Right,
                rect.Bottom);
        }

        public Rectangle GetDownloadScreenCoordinates()
        {
            // For a 400 by 800 page this gives x 50, y 100, width 400 minus 100 = 300, and height
            // 800 minus 200 minus 50 = 550. That puts the right edge at 350 and the bottom edge at
            // 650.
            return new Rectangle(MapShadeLeftRightWidth.Value, MapShadeTopBottomHeight.Value,
                PageWidth - (2 * MapShadeLeftRightWidth.Value),
                PageHeight - (2 * MapShadeTopBottomHeight.Value) - ActionViewHeight.Value);
        }

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Workaround for when the map has finished moving.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, every camera change triggers a fresh estimate.
                if (e.PropertyName == nameof(MapViewModel.CurrentCamera))
                {
                    EstimateDownload();
                }
            }
            else
            {
                // Elsewhere, the estimate waits until the camera stops animating, so it runs once
                // per completed move.
                if (e.PropertyName == nameof(MapViewModel.CurrentCamera) && !MapViewModel.CurrentCamera.IsAnimating)
                {
                    EstimateDownload();
                }
            }
        }

        private void EstimateDownload()
        {
            var bounds = GetScreenBounds();
            // The size check runs before the size estimate, and a new estimator is created on each
            // call.
            this.IsMapTooLarge = !mapDownloadService.CanDownloadMap(bounds);
            var offlinePackEstimator = new OfflinePackEstimator();
            this.DownloadSize = offlinePackEstimator.EstimateDownloadSize(bounds);
        }
    }
}
