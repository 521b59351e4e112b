/*
 * Builds a list of the 50 newest items across rides, geofences, planned routes, waypoints and
 * collections, so the user can choose what to post. GetRecentRidesAndPlaces runs when the page
 * loads and on refresh. It clears Items, reads every repository in turn, merges and sorts the
 * results by creation date, then replaces Items, keeping the spinner on throughout. A failure is
 * logged and leaves the list empty. Picking an item opens the post preview, and BrowseAllCommand
 * opens NewPostBrowseAllContentPageModel for the full lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class NewPostPageModel : PageModelBase, IEnableLogger
    {
        private readonly IRepository<RideRecording> rideRepo;
        private readonly IRepository<Geofence> geofenceRepo;
        private readonly IRepository<Models.V2.PlannedRide> plannedRideRepo;
        private readonly IRepository<Waypoint> waypointRepo;
        private readonly ICollectionRepository collectionRepo;
        private readonly INavigationService navigationService;

        private CommandEx cancelCommand;
        private bool showWaitingSpinner;
        /// <summary>
        /// Starts as an empty collection so IsListEmpty can call Any before the first load.
        /// </summary>
        private ObservableCollection<SelectableListItem<ModelBase>> items = new ObservableCollection<SelectableListItem<ModelBase>>();

        public NewPostPageModel(
            IRepository<RideRecording> rideRepo,
            IRepository<Geofence> geofenceRepo,
            IRepository<Models.V2.PlannedRide> plannedRideRepo,
            IRepository<Waypoint> waypointRepo,
            ICollectionRepository collectionRepo,
            INavigationService navigationService)
        {
            this.rideRepo = rideRepo;
            this.geofenceRepo = geofenceRepo;
            this.plannedRideRepo = plannedRideRepo;
            this.waypointRepo = waypointRepo;
            this.collectionRepo = collectionRepo;
            this.navigationService = navigationService;
        }

        public ObservableCollection<SelectableListItem<ModelBase>> Items
        {
            get => items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                items = value;
                // IsListEmpty is derived from Items, so it must be re-announced whenever Items is
                // replaced.
                RaisePropertyChanged(nameof(IsListEmpty));
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// A new command is built on every get, unlike CancelCommand, which is cached in a field.
        /// </summary>
        public CommandEx ShareCommand => new CommandEx(async item => await NavigateToPreviewPage(item));

        public CommandEx BrowseAllCommand => new CommandEx(() => { navigationService.NavigateTo<NewPostBrowseAllContentPageModel>(); });

        public bool IsListEmpty => !Items.Any();

        /// <summary>
        /// Only signed-in users reach this page, so the empty list always gets the empty-rides text.
        /// </summary>
        public string EmptyStateOrGuestModeMessage => StringResources.EmptyRidesViewTitle;

        public CommandEx CancelCommand => cancelCommand ??= new CommandEx(() => PopModal(true));

        public CommandEx RefreshListCommand => new CommandEx(async () => await GetRecentRidesAndPlaces());

        public bool ShowWaitingSpinner
        {
            get => showWaitingSpinner;
            private set
            {
                if (showWaitingSpinner == value)
                {
                    return;
                }

                showWaitingSpinner = value;
                RaisePropertyChanged(nameof(ShowWaitingSpinner));
            }
        }

        public override async Task OnLoading(object parameter = null)
        {
            await GetRecentRidesAndPlaces();
        }

        protected async Task NavigateToPreviewPage(object item)
        {
            if (item is SelectableListItem<ModelBase> selectableListItem)
            {
                var modelBase = selectableListItem.TModelBase;
                await navigationService.NavigateTo<CommunityPreviewPostPageModel>(
                    new CommunityPreviewPostPageModelArguments(modelBase));
            }
        }

        protected async Task GetRecentRidesAndPlaces()
        {
            ShowWaitingSpinner = true;
            try
            {
                // Clearing first empties the visible list during a reload; if any fetch below
                // throws, the list stays empty.
                Items = new ObservableCollection<SelectableListItem<ModelBase>>();

                //Combine into collection
                var items = new List<ModelBase>();
                // The awaits run one after another, so each repository read finishes before the
                // next one starts.
                var rides = await rideRepo.GetAll();
                var places = await geofenceRepo.GetAll();
                var plannedRides = await plannedRideRepo.GetAll();
                var waypoints = await waypointRepo.GetAll();
                var collections = await collectionRepo.GetAll();

                items.AddRange(rides);
                items.AddRange(places);
                items.AddRange(plannedRides);
                items.AddRange(waypoints);
                items.AddRange(collections);

                // For example, 40 rides and 30 waypoints merge into 70 items, and the 50 with the
                // latest CreationDate are kept. OrderByDescending is stable, so items with equal
                // dates stay in merge order (rides, places, planned rides, waypoints,
                // collections).
                var result = items.OrderByDescending(x => x.CreationDate).Take(50).Select(
                    modelBase => new SelectableListItem<ModelBase>
                    {
                        IsSelected = false,
                        ShowCheckboxColumn = false,
                        TModelBase = modelBase
                    });

                // The query is deferred and only runs here, when the collection constructor
                // enumerates it.
                Items = new ObservableCollection<SelectableListItem<ModelBase>>(result);
            }
            catch (Exception ex)
            {
                // Logs through Splat's IEnableLogger extension; the exception is swallowed, so
                // callers such as OnLoading never see it.
                this.Log().Warn(ex, "Error loading recent rides and places while creating community post.");
            }
            finally
            {
                ShowWaitingSpinner = false;
            }
        }
    }
}
