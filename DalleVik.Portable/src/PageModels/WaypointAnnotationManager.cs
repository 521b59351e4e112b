/*
 * Keeps the map's waypoint pins in step with the waypoint repository and lets the user add new
 * waypoints. Messenger subscriptions drive it. Drawer navigation highlights a pin or clears
 * highlighting. An add-waypoint message runs location checks and then the confirm-and-add command.
 * Repository messages cause a full refresh on create or delete, or a pin move on update. Adding a
 * waypoint stores it locally, puts a pin on the map, opens its drawer and then posts it to the
 * server in the background.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using TinyIoC;

namespace DalleVik.Portable.PageModels
{
    public class WaypointAnnotationManager : AnnotationManagerBase<Waypoint, WaypointAnnotation>, IEnableLogger, IMessenger
    {
        private const string WaypointPinImage = "PinWaypoint.png";
        private const string ActiveWaypointPinImage = "PinWaypointActive.png";

        private IUserDialogs dialogService;
        private ILocationService locationService;
        private IWaypointServiceClient waypointServiceClient;
        private WaypointRepository waypointRepository;

        private CommandEx addWaypointCommand;

        private readonly GeoCoordinate zeroLocation = new GeoCoordinate(0, 0);

        public WaypointAnnotationManager(
            IUserDialogs dialogService, 
            ILocationService locationService, 
            WaypointRepository waypointRepository,
            IWaypointServiceClient waypointServiceClient)
        {
            this.dialogService = dialogService;
            this.locationService = locationService;
            this.waypointRepository = waypointRepository;
            this.waypointServiceClient = waypointServiceClient;


            // When a waypoint drawer opens, this waits for its navigation to finish before
            // highlighting that waypoint's pin; switching to the empty drawer clears all
            // highlighting, and any other view model is ignored.
            this.SubscribeOnMainThread<NavigateToMapItemDetailMessage>(async msg =>
            {
                var drawerVm = msg.ViewModel as WaypointDrawerViewModel;
                if (drawerVm != null)
                {
                    await drawerVm.OnNavigatedToStatus;
                    this.MakeAnnotationActive(drawerVm.Waypoint.Guid);
                }
                else if (msg.ViewModel is NoDrawerViewModel)
                {
                    this.DeactivateAnnotations();
                }
            });

            this.SubscribeOnMainThread<AddWaypointMessage>(async msg => await AddWaypointAtCurrentLocation());

            // A fault while handling a repository message is logged instead of escaping the
            // subscription.
            this.SubscribeOnMainThread<RepositoryUpdatedMessage<Waypoint>>(async msg => await this.HandleWaypointRepoUpdates(msg).AwaitAndLogFaulted("Error processing waypoint repo updates", this));
        }

        public CommandEx AddWaypointCommand
        {
            get
            {
                // The command is created once and cached. Its parameter must be a GeoCoordinate,
                // because the handler casts it, and nothing is added if the user declines the
                // dialog.
                return this.addWaypointCommand ?? (this.addWaypointCommand = new CommandEx(async coordinate =>
                {
                    var result = await this.dialogService.ConfirmAsync("Add a new waypoint at this location?", "Confirm");
                    if (result)
                        await this.AddWaypoint((GeoCoordinate)coordinate);
                }));
            }
        }

        /// <summary>
        /// All stored waypoints are reloaded and passed to the base class merge, which uses
        /// DecorateAnnotation below to choose each pin image.
        /// </summary>
        protected override async Task RefreshAnnotations()
        {
            this.Log().Info("RefreshWaypointPins");
            var items = await this.waypointRepository.GetAll();
            this.MergeAnnotations(items);
        }

        protected override void DecorateAnnotation(WaypointAnnotation annotation, Waypoint entity, bool isSelected)
        {
            // A selected pin gets the active image and every other pin gets the plain one.
            annotation.PinImageName = isSelected ? ActiveWaypointPinImage : WaypointPinImage;
        }

        private async Task AddWaypoint(GeoCoordinate coordinate)
        {
            var cityName = this.locationService.GetCityName(this.MapOperations.MapCenterCoordinate);
            var name = "Waypoint";
            // With no city name, whether null or empty, the name stays plain "Waypoint".
            if (!string.IsNullOrEmpty(cityName))
            {
                name = string.Format("Waypoint near {0}", cityName);
            }

            var waypoint = new Waypoint()
            {
                GeoCoordinate = coordinate,
                Name = name,
                AppType = AppConfig.AppSku
            };

            await this.waypointRepository.Create(waypoint);

            // The pin is keyed by waypoint.Guid as read after Create, so later updates can find it
            // by the same Guid.
            var wayPointAnnotation = new WaypointAnnotation()
            {
                PinImageName = ActiveWaypointPinImage,
                ModelGuid = waypoint.Guid,
                GeoCoordinate = coordinate
            };

            // The pin is added to the tracked list and to the map directly instead of through a
            // refresh. This is why HandleWaypointRepoUpdates skips refreshes while the command
            // runs.
            this.Annotations.Add(wayPointAnnotation);
            this.NavigateToMapDrawer<WaypointDrawerViewModel>(waypoint.Guid);
            this.DeactivateAnnotations();

            this.MapOperations.AddAnnotations(new[] { wayPointAnnotation }, true);

            // The server post is not awaited; a failure is only logged, and the local waypoint and
            // pin remain.
            this.waypointServiceClient.Post(waypoint).LogFaulted("Error adding waypoint on server.", this);
        }

        /// <summary>Guard first, then run this async method to add a waypoint at the current location</summary>
        private async Task AddWaypointAtCurrentLocation()
        {
            if (!this.locationService.IsLocationServiceEnabled())
            {
                await this.dialogService.ShowAndLogErrorMessage(GlobalAlert.GPSNeedsAccessToLocationServices.GetDisplayValue(), this);
                return;
            }
            if (!this.locationService.HasValidCurrentLocation())
            {
                await this.dialogService.ShowAndLogErrorMessage(GlobalAlert.GPSHasNoPosition.GetDisplayValue(), this);
                return;
            }
            var currentLocation = this.locationService.GetCurrentLocation();
            // A fix at latitude 0, longitude 0 is treated the same as having no position.
            if (currentLocation.Equals(this.zeroLocation))
            {
                await this.dialogService.ShowAndLogErrorMessage(GlobalAlert.GPSHasNoPosition.GetDisplayValue(), this);
                return;
            }

            // Centring the map first means the city lookup in AddWaypoint uses this location.
            this.MapOperations.MapCenterCoordinate = currentLocation;

            // Going through the command shows the same confirmation dialog as a map tap; Execute
            // is not awaited.
            this.AddWaypointCommand.Execute((GeoCoordinate)currentLocation);
        }

        private async Task HandleWaypointRepoUpdates(RepositoryUpdatedMessage<Waypoint> msg)
        {
            if (msg.RepositoryOperation == RepositoryOperation.Create || msg.RepositoryOperation == RepositoryOperation.Delete)
            {
                // Create/Delete refresh is skipped while the add command runs, because AddWaypoint
                // already adds its own pin; a full refresh then would race with it. It also stays
                // off until the command has been created once.
                if (this.addWaypointCommand != null && !this.addWaypointCommand.IsExecuting)
                    await this.RefreshAnnotations();
                return;
            }

            // Repository operations other than Create, Delete and Update are ignored.
            if (msg.RepositoryOperation == RepositoryOperation.Update)
            {

                // An update only moves an existing pin. The pin is removed from the map, given the
                // stored coordinate and re-added so the map redraws it; other annotation fields
                // stay unchanged.
                var ann = this.Annotations.FirstOrDefault(a => a.ModelGuid == msg.Guid);
                if (ann != null)
                {
                    this.MapOperations.RemoveAnnotations(new[] { ann });

                    var wp = await this.waypointRepository.Get(msg.Guid.ToString());
                    ann.GeoCoordinate = wp.GeoCoordinate;

                    this.MapOperations.AddAnnotations(new[] { ann });
                }
            }
        }
    }
}
