/*
 * Edits a geofence on a map preview. It adds geofence saving, synchronisation and a redraw option
 * to the shared edit flow in EditMapEntityPageModel. On navigation the preview plugin learns which
 * geofence to highlight, and then the base stores the model and its original name and colour.
 * Saving writes the geofence through the service, then synchronises it, and once the base has
 * closed the modal the geofence is selected on the main map. RedrawCommand replaces this page with
 * the geofence selection page for the same geofence.
 */
using DalleVik.Portable.Synchronizer2;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class EditGeofencePageModel : EditMapEntityPageModel
    {
        protected readonly IGeofenceService geofenceService;
        protected readonly ISynchronizer synchronizer;
        protected readonly MapTab.MapPlugins.GeofencePreviewMapPlugin geofenceMapPlugin;
        protected readonly IEventHub eventHub;
        protected readonly IMainMapController mapController;
        protected CommandEx redrawCommand;

        public EditGeofencePageModel(
            IGeofenceService geofenceService,
            ISynchronizer synchronizer,
            MapStylePlugin mapStylePlugin,
            MapTab.MapPlugins.GeofencePreviewMapPlugin geofenceMapPlugin,
            IUserDialogs userDialogs,
            IEventHub eventHub,
            IMainMapController mapController,
            IThreadInvocationHelper threadHelper
            )
            : base(mapStylePlugin, userDialogs, threadHelper, geofenceMapPlugin)
        {
            this.geofenceService = geofenceService;
            this.synchronizer = synchronizer;
            this.geofenceMapPlugin = geofenceMapPlugin;
            this.eventHub = eventHub;
            this.mapController = mapController;
        }

        /// <summary>
        /// Turns on the redraw option that the base class disables by default.
        /// </summary>
        public override bool CanRedraw => true;

        public CommandEx RedrawCommand
        {
            get
            {
                return redrawCommand ?? (redrawCommand = new CommandEx(async () =>
                {
                    // This modal is popped before the selection page is pushed, so the selection
                    // page takes its place instead of stacking on top of it.
                    await PopModal();
                    await NavigateToModal<GeofenceSelectionPageModel>(new GeofenceSelectionArguments((Geofence)Model, true));
                }));
            }
        }

        public async override Task SaveModel()
        {
            // The local save finishes before the sync starts, so the sync sees the updated
            // geofence. Both calls are awaited, so a failure in either one reaches the caller.
            await geofenceService.SaveGeofence((Geofence)Model);
            await synchronizer.Synchronize<Geofence>(Model.Guid, SyncType.CVC, false);
        }

        protected override async Task ExecuteSave()
        {
            // The base validates the name, calls SaveModel and pops the modal. Selecting on the
            // main map happens after that.
            await base.ExecuteSave();

            await mapController.SelectOnMap(Model, false);
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs.Parameter is ModelBase guidModelBase)
            {
                // The highlight is set before the base sets Model, so the preview plugin already
                // knows the selected geofence.
                geofenceMapPlugin.SelectedGuid = guidModelBase.GuidKey;
            }

            await base.OnNavigatedTo(navEventArgs);
        }
    }
}
