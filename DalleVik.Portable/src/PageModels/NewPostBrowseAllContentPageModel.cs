/*
 * Loads the user's rides, waypoints, areas, collections and routes into five separate bindable
 * lists, for browsing content while creating a post. Each list has its own refreshing flag, so a
 * view can load and show them independently. Once a list has been assigned, its Load method
 * returns straight away, so reloading needs a new page model. Every list wraps its models in
 * SelectableListItem<ModelBase>, which lets different model types share one item shape.
 * ShareCommand takes the item the user picks and opens the community post preview with the model
 * inside it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;

namespace DalleVik.Portable.PageModels
{
    public class NewPostBrowseAllContentPageModel : PageModelBase
    {
        private readonly IRideService rideService;
        private readonly IWaypointService waypointService;
        private readonly IGeofenceService geofenceService;
        private readonly ICollectionService collectionService;
        private readonly IPlannedRideService plannedRideService;
        /// <summary>
        /// A second planned-ride service from the V2 namespace; LoadRoutes reads from both services
        /// and merges the results into Routes.
        /// </summary>
        private readonly Services.V2.IPlannedRideService v2PlannedRideService;
        private readonly INavigationService navigationService;

        private CommandEx shareCommand;
        /// <summary>
        /// Each list stays null until its Load method first assigns it; that null is the only
        /// marker of "not loaded yet" that the loaders check.
        /// </summary>
        private ObservableCollection<SelectableListItem<ModelBase>> rides;
        private ObservableCollection<SelectableListItem<ModelBase>> waypoints;
        private ObservableCollection<SelectableListItem<ModelBase>> areas;
        private ObservableCollection<SelectableListItem<ModelBase>> collections;
        private ObservableCollection<SelectableListItem<ModelBase>> routes;

        /// <summary>
        /// Each flag is true while the matching Load method runs and false otherwise.
        /// </summary>
        private bool isRidesRefreshing;
        private bool isWaypointsRefreshing;
        private bool isAreasRefreshing;
        private bool isCollectionsRefreshing;
        private bool isRoutesRefreshing;

        public NewPostBrowseAllContentPageModel(
            IRideService rideService,
            IWaypointService waypointService,
            IGeofenceService geofenceService,
            ICollectionService collectionService,
            IPlannedRideService plannedRideService,
            Services.V2.IPlannedRideService v2PlannedRideService,
            INavigationService navigationService)
        {
            this.rideService = rideService;
            this.waypointService = waypointService;
            this.geofenceService = geofenceService;
            this.collectionService = collectionService;
            this.plannedRideService = plannedRideService;
            this.v2PlannedRideService = v2PlannedRideService;
            this.navigationService = navigationService;
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Rides
        {
            get => rides;
            private set
            {
                // ObservableCollection does not override Equals, so this compares references: any
                // new collection instance notifies, even one with the same contents.
                if (Equals(Rides, value))
                {
                    return;
                }

                rides = value;
                RaisePropertyChanged(nameof(Rides));
            }
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Waypoints
        {
            get => waypoints;
            private set
            {
                if (Equals(Waypoints, value))
                {
                    return;
                }

                waypoints = value;
                RaisePropertyChanged(nameof(Waypoints));
            }
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Areas
        {
            get => areas;
            private set
            {
                if (Equals(Areas, value))
                {
                    return;
                }

                areas = value;
                RaisePropertyChanged(nameof(Areas));
            }
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Collections
        {
            get => collections;
            private set
            {
                if (Equals(Collections, value))
                {
                    return;
                }

                collections = value;
                RaisePropertyChanged(nameof(Collections));
            }
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Routes
        {
            get => routes;
            private set
            {
                if (Equals(Routes, value))
                {
                    return;
                }

                routes = value;
                RaisePropertyChanged(nameof(Routes));
            }
        }

        public bool IsRidesRefreshing
        {
            get => isRidesRefreshing;
            private set
            {
                if (isRidesRefreshing == value)
                {
                    return;
                }

                isRidesRefreshing = value;
                RaisePropertyChanged(nameof(IsRidesRefreshing));
            }
        }

        public bool IsWaypointsRefreshing
        {
            get => isWaypointsRefreshing;
            private set
            {
                if (isWaypointsRefreshing == value)
                {
                    return;
                }

                isWaypointsRefreshing = value;
                RaisePropertyChanged(nameof(IsWaypointsRefreshing));
            }
        }

        public bool IsAreasRefreshing
        {
            get => isAreasRefreshing;
            private set
            {
                if (isAreasRefreshing == value)
                {
                    return;
                }

                isAreasRefreshing = value;
                RaisePropertyChanged(nameof(IsAreasRefreshing));
            }
        }

        public bool IsCollectionsRefreshing
        {
            get => isCollectionsRefreshing;
            private set
            {
                if (isCollectionsRefreshing == value)
                {
                    return;
                }

                isCollectionsRefreshing = value;
                RaisePropertyChanged(nameof(IsCollectionsRefreshing));
            }
        }

        public bool IsRoutesRefreshing
        {
            get => isRoutesRefreshing;
            private set
            {
                if (isRoutesRefreshing == value)
                {
                    return;
                }

                isRoutesRefreshing = value;
                RaisePropertyChanged(nameof(IsRoutesRefreshing));
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding gets the same instance. Arguments
        /// that are not a SelectableListItem&lt;ModelBase&gt; are ignored.
        /// </summary>
        public CommandEx ShareCommand => shareCommand ??= new CommandEx(async arg =>
        {
            if (arg is SelectableListItem<ModelBase> selectableListItem)
            {
                var item = selectableListItem.TModelBase;
                await navigationService.NavigateTo<CommunityPreviewPostPageModel>(
                    new CommunityPreviewPostPageModelArguments(item));
            }
        });

        public void LoadRides()
        {
            // Guard that makes loading a one-time step per instance: later calls return without
            // fetching again.
            if (Rides != null)
            {
                return;
            }
            // LoadRides is synchronous and reads RideRecordings directly, so the flag is set and
            // cleared within the same call, with no await in between.
            IsRidesRefreshing = true;
            // The ObservableCollection constructor copies the items enumerated now; recordings
            // added to the service afterwards do not appear in Rides.
            Rides = new ObservableCollection<SelectableListItem<ModelBase>>(rideService.RideRecordings.Select(x => new SelectableListItem<ModelBase>(x)));
            IsRidesRefreshing = false;
        }

        public async Task LoadWaypoints()
        {
            if (Waypoints != null)
            {
                return;
            }
            IsWaypointsRefreshing = true;
            // This local shadows the waypoints field, which is only set through the Waypoints
            // property on the next line.
            var waypoints = await waypointService.GetLocalWaypoints();
            Waypoints = new ObservableCollection<SelectableListItem<ModelBase>>(waypoints.Select(x => new SelectableListItem<ModelBase>(x)));
            IsWaypointsRefreshing = false;
        }

        public async Task LoadAreas()
        {
            if (Areas != null)
            {
                return;
            }
            IsAreasRefreshing = true;
            // Geofences from the geofence service are what the page shows as Areas.
            var geoFences = await geofenceService.GetGeofences();
            Areas = new ObservableCollection<SelectableListItem<ModelBase>>(geoFences.Select(x => new SelectableListItem<ModelBase>(x)));
            IsAreasRefreshing = false;
        }

        public async Task LoadCollections()
        {
            if (Collections != null)
            {
                return;
            }
            IsCollectionsRefreshing = true;
            var collections = await collectionService.GetCollections();
            Collections = new ObservableCollection<SelectableListItem<ModelBase>>(collections.Select(x => new SelectableListItem<ModelBase>(x)));
            IsCollectionsRefreshing = false;
        }

        public async Task LoadRoutes()
        {
            if (Routes != null)
            {
                return;
            }
            IsRoutesRefreshing = true;
            // The first-version routes are fetched first, and Routes is assigned before the V2
            // fetch starts.
            var plannedRides = await this.plannedRideService.Get();
            Routes = new ObservableCollection<SelectableListItem<ModelBase>>(plannedRides.Select(x => new SelectableListItem<ModelBase>(x)));
            var plannedRidesV2 = await v2PlannedRideService.Get();
            // V2 routes are appended to the collection that is already assigned. Routes therefore
            // holds the first-version routes followed by the V2 ones, each group in the order its
            // service returned it.
            Routes.AddRange(plannedRidesV2.Select(x => new SelectableListItem<ModelBase>(x)));
            IsRoutesRefreshing = false;
        }
    }
}
