/*
 * Loads the geofence list on a background thread as soon as the page model is built, sorts it
 * newest first and wraps each geofence in a selectable list item for binding. The vehicle arrives
 * later through navigation arguments, so the edit command depends on OnNavigatedTo having already
 * set CurrentVehicle. Choosing a list item opens the geofence edit modal with that geofence and
 * the vehicle's matching youth geofence data. A null item opens the same modal with only the
 * vehicle. When navigation returns with arguments marking a geofence as modified, this modal
 * closes itself as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class AddGeofenceSpeedLimitPageModel : PageModelBase
    {
        private readonly IGeofenceService geofenceService;
        private readonly IThreadInvocationHelper threadHelper;

        private CommandEx backCommand;

        private Vehicle currentVehicle;
        private ObservableCollectionEx<SelectableListItem<ModelBase>> listItems = new ObservableCollectionEx<SelectableListItem<ModelBase>>();

        public AddGeofenceSpeedLimitPageModel(IGeofenceService geofenceService, IThreadInvocationHelper threadHelper)
        {
            this.geofenceService = geofenceService;
            this.threadHelper = threadHelper;

            // The load is started but not awaited, so ListItems stays the initial empty collection
            // until the service answers. A null result leaves it empty. A non-null result replaces
            // the whole collection through the setter, which raises the change notification from
            // inside this callback.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                IEnumerable<Geofence> geofences = await this.geofenceService.GetGeofences();
                if (geofences != null)
                {
                    ListItems = CreateObservableCollection(geofences.ToList());
                }
            });
        }

        #region --  Properties  --

        public Vehicle CurrentVehicle
        {
            get => currentVehicle;
            private set
            {
                if (Equals(currentVehicle, value))
                {
                    return;
                }

                currentVehicle = value;

                RaisePropertyChanged(nameof(CurrentVehicle));
            }
        }

        public ObservableCollectionEx<SelectableListItem<ModelBase>> ListItems
        {
            get => listItems;
            set
            {
                if (Equals(ListItems, value))
                {
                    return;
                }

                listItems = value;

                RaisePropertyChanged(nameof(ListItems));
            }
        }

        #endregion

        #region --  Commands  --

        /// <summary>
        /// Not cached: every read of this property builds a new command, unlike BackCommand.
        /// </summary>
        public CommandEx EditGeofenceCommand => new CommandEx(async item =>
        {
            if (item != null)
            {
                //The user has selected a geofence in the list to edit. Create an EditGeofenceArguments instance from the selected Geofence
                var passAlongGeofence = (Geofence)((SelectableListItem<ModelBase>)item).TModelBase;
                // FirstOrDefault yields null when no youth entry has a GeofenceId equal to the
                // geofence Guid, and that null is handed on to the edit arguments as is.
                // CurrentVehicle must already be set by OnNavigatedTo, or this line throws.
                YouthGeofenceData passAlongYouthGeofenceElement = CurrentVehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(g => g.GeofenceId == passAlongGeofence.Guid);

                var editGeofenceArgs = new EditGeofenceArguments(CurrentVehicle, passAlongYouthGeofenceElement, passAlongGeofence, true);

                await NavigateToModal<GeofenceEditPageModel>(editGeofenceArgs);
            }
            else
            {
                var editGeofenceArgs = new EditGeofenceArguments(CurrentVehicle);

                await NavigateToModal<GeofenceEditPageModel>(editGeofenceArgs);
            }
        });

        /// <summary>
        /// Built on first read and reused after that.
        /// </summary>
        public CommandEx BackCommand => backCommand ?? (backCommand =
            new CommandEx(() => PopModal()));

        #endregion

        #region --  Overrides  --

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs?.Parameter is EditGeofenceArguments geofenceArgs)
            {
                CurrentVehicle = geofenceArgs.Vehicle;

                // A return from the edit page that reports a modified geofence also pops this
                // modal, so the user skips back past the list.
                if (geofenceArgs.GeofenceModified)
                {
                    await PopModal(false);
                }
            }

            await base.OnNavigatedTo(navEventArgs);
        }

        #endregion

        #region --  Private Methods  --

        private ObservableCollectionEx<SelectableListItem<ModelBase>> CreateObservableCollection(List<Geofence> items)
        {
            // Sorts in place, newest first, because the comparer compares y to x. A geofence
            // created later comes before an earlier one. Geofences without a CreationDate count as
            // DateTime.MinValue and so fall to the end. Only the ToList copy is reordered.
            items.Sort((x, y) => (y.CreationDate ?? default(DateTime)).CompareTo(x.CreationDate ?? default(DateTime)));

            // The projection is lazy: each geofence is wrapped once, when the loop below
            // enumerates it.
            IEnumerable<SelectableListItem<ModelBase>> selectableGeofences = items.Select(modelBase => new SelectableListItem<ModelBase> { TModelBase = modelBase });

            var observableCollection = new ObservableCollectionEx<SelectableListItem<ModelBase>>();

            foreach (SelectableListItem<ModelBase> item in selectableGeofences)
            {
                observableCollection.Add(item);
            }

            return observableCollection;
        }

        #endregion
    }
}
