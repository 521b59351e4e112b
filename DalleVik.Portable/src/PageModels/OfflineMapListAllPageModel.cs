/*
 * Lists every offline map and exposes the offline map service for bindings. It offers commands to
 * pick a new area to download and to go back, plus a method that opens one map's details as a
 * modal. Download progress monitoring starts in OnAppearing and stops in OnDisappearing, so it
 * runs only while the page is shown.
 */
using DalleVik.Portable.Services;
using Naxam.Mapbox;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Common.Events;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class OfflineMapListAllPageModel : PageModelBase, INotifyPropertyChanged
    {
        private readonly IOfflineMapService offlineMapService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;

        private CommandEx backCommand;

        public OfflineMapListAllPageModel(IOfflineMapService offlineMapService, IEventHub eventHub, INavigationService navigationService)
        {
            this.offlineMapService = offlineMapService;
            this.eventHub = eventHub;
            this.navigationService = navigationService;
        }

        public IOfflineMapService OfflineMapService
        {
            get => offlineMapService;
        }

        public CommandEx ChooseMapAreaCommand
        {
            get
            {
                // Unlike BackCommand, this creates a fresh CommandEx on every read.
                return new CommandEx(async () =>
                {
                    await ChooseMapArea();
                });
            }
        }

        public CommandEx BackCommand
        {
            get
            {
                return this.backCommand ?? (this.backCommand = new CommandEx(async () =>
                {
                    await navigationService.PopModal(null, true);
                }));
            }
        }

        public async Task ShowMapDownloadDetails(OfflineMap map)
        {
            // The map is passed as the parameter that OfflineMapDetailsPageModel.OnNavigatingTo
            // reads.
            await navigationService.NavigateToModal<OfflineMapDetailsPageModel>(map);
        }

        public override async Task OnAppearing()
        {
            // Monitoring is awaited before the base appearing logic runs.
            await offlineMapService.StartMonitoringMapDownloadProgress();
            await base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // Stopping is not awaited; the base task is what gets returned.
            offlineMapService.StopMonitoringMapDownloadProgress();
            return base.OnDisappearing();
        }

        private async Task ChooseMapArea()
        {
            // On Android the rides tab is first switched to recordings, and then the selection
            // page opens as a modal on every platform.
            if (Device.RuntimePlatform == Device.Android)
            {
                PageNavigationHelper.NavigateToRidesTab(eventHub, RidesTabs.RideRecordings);
            }

            await navigationService.NavigateToModal<OfflineMapSelectionPageModel>(false);
        }
    }
}
