/*
 * Drives the map drawer for one waypoint. It loads the waypoint by key on navigation and offers
 * action-sheet commands to add, replace or remove its photo, move it or delete it. When the drawer
 * is done, pending edits go to the local repository and then to the server without awaiting. The
 * Waypoint property and moveWaypointMode are the state these paths share. OnNavigatedTo must run
 * before any command, because HasPhoto and the handlers dereference Waypoint.
 */
using System;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.PageModels
{
    public class WaypointDrawerViewModel : DrawerViewModel, Splat.IEnableLogger
    {
        private WaypointRepository waypointRepository;
        private IMapOperations mapOperations;

        IWaypointServiceClient waypointServiceClient;
        CommandEx addPhotoCommand;
        CommandEx deletePhotoCommand;

        /// <summary>
        /// Set by MoveWaypoint; it makes HandleDone save even with no edits and store the map's
        /// center coordinate as the new position.
        /// </summary>
        bool moveWaypointMode = false;

        public WaypointDrawerViewModel(WaypointRepository waypointRepository, IMapOperations mapOperations, IWaypointServiceClient waypointServiceClient)
        {
            this.waypointRepository = waypointRepository;
            this.mapOperations = mapOperations;
            this.waypointServiceClient = waypointServiceClient;
            // Lets the drawer react on the UI thread when the repository reports a delete;
            // HandleDone removes this subscription.
            this.SubscribeOnMainThread((RepositoryUpdatedMessage<Waypoint> msg) => HandleWaypointDeletes(msg));
        }

        private Waypoint _Waypoint;
        public Waypoint Waypoint
        {
            get => _Waypoint;
            set 
            { 
                // Reference equality only; on a real change every command and HasPhoto is
                // re-raised, because their availability depends on the current waypoint.
                if (_Waypoint == value)
                    return;
                _Waypoint = value;
                RaisePropertyChanged(nameof(ShowMoreMenuCommand));
                RaisePropertyChanged(nameof(HasPhoto));
                RaisePropertyChanged(nameof(AddPhoto));
                RaisePropertyChanged(nameof(UpdatePhoto));
                RaisePropertyChanged(nameof(DeletePhoto));
                RaisePropertyChanged(nameof(Waypoint));
            }
        }

        public CommandEx AddPhoto
        {
            // Created once and cached; its CanExecute reads HasPhoto at the moment it is
            // evaluated.
            get => addPhotoCommand ?? (addPhotoCommand = new CommandEx(
                async () => await PickAndSetWaypointPhoto(),
                () => !HasPhoto,
                "AddPhoto"));
        }

        public CommandEx UpdatePhoto => new CommandEx(
                async () => await PickAndSetWaypointPhoto(),
                () => HasPhoto,
                "UpdatePhoto");

        public CommandEx DeletePhoto => deletePhotoCommand ?? (deletePhotoCommand = new CommandEx(
                async () => await SetWaypointPhoto(null),
                () => HasPhoto,
                "DeletePhoto"));

        public CommandEx DeleteWaypointCommand => new CommandEx(() =>
        {
            var config = new ActionSheetConfig();
            config.SetTitle("Are you sure you wish to delete this waypoint?");
            config.Add("Delete", async () => await DeleteWaypoint());
            config.Add("Cancel");

            DialogService.ActionSheet(config);
        }, "DeleteWaypointCommand");



        /// <summary>
        /// The sheet is rebuilt on each invocation and includes only photo actions whose CanExecute
        /// holds now, e.g. a waypoint with one image file gets Update and Delete but not Add.
        /// </summary>
        public CommandEx ShowMoreMenuCommand => new CommandEx(() =>
        {
            var config = new ActionSheetConfig();
            config.SetTitle(string.Empty);
            if (AddPhoto.CanExecute(null))
                config.Add("Add Photo", () => AddPhoto.Execute(null));
            if(UpdatePhoto.CanExecute(null))
                config.Add("Update Photo", () => UpdatePhoto.Execute(null));
            if(DeletePhoto.CanExecute(null))
                config.Add("Delete Photo", () => DeletePhoto.Execute(null));
            config.Add("Move Waypoint", () => MoveWaypoint());
            config.Add("Delete Waypoint", async () => await DeleteWaypoint());
            config.Add("Cancel");

            DialogService.ActionSheet(config);
        }, "ShowMoreMenuCommand");

        /// <summary>
        /// True when there is at least one image file.
        /// </summary>
        public bool HasPhoto => Waypoint.ImageFiles != null && Waypoint.ImageFiles.Count > 0;


        public override async Task OnNavigatedTo(object parameter)
        {
            // The parameter's string form is the waypoint key; clearing IsChanged afterwards keeps
            // the load itself from counting as an edit.
            Waypoint = await waypointRepository.Get(parameter.ToString());
            Waypoint.IsChanged = false;
        }

        override protected async Task HandleDone()
        {
            IsClosing = true;
            this.Unsubscribe<RepositoryUpdatedMessage<Waypoint>>();
            // Nothing is written for a soft-deleted waypoint, or when there are no edits and no
            // move is pending.
            if (Waypoint.IsSoftDeleted || (!Waypoint.IsChanged && !moveWaypointMode))
                return;
            Waypoint.IsChanged = false;
            Waypoint.LastModifiedDate = DateTime.Now;
            // Only name, description, modified date and, when moving, the coordinate are copied;
            // photo changes are saved separately through Update in SetWaypointPhoto.
            await waypointRepository.Upsert(w =>
            {
                w.Name = Waypoint.Name;
                w.Description = Waypoint.Description;
                w.LastModifiedDate = Waypoint.LastModifiedDate;
                if (moveWaypointMode)
                    w.GeoCoordinate = mapOperations.MapCenterCoordinate;
            }, Waypoint.GuidKey);

            if (moveWaypointMode)
                this.Publish(new ChangeMapCrosshairMessage(false));

            // Not awaited, so the drawer closes without waiting for the server; a failure is only
            // logged.
            waypointServiceClient.Put(Waypoint).LogFaulted("Error updating waypoint on server.", this);
        }

        async Task PickAndSetWaypointPhoto()
        {
            // Key plus a new Guid gives each photo file a distinct name per waypoint.
            var defaultFileName = $"{Waypoint.GuidKey}_{Guid.NewGuid()}.jpg";
            // Saves pending edits before the picker opens; this also unsubscribes from delete
            // messages.
            await HandleDone();
            var fileName = await DialogService.PickOrTakePhotoAsync(defaultFileName, this);
            if(fileName != null)
                await SetWaypointPhoto(defaultFileName);
        }

        async Task SetWaypointPhoto(string fileName)
        {
            // A null name means remove: the list is cleared and nothing is added.
            var delete = fileName == null;
            await waypointRepository.Update(wp =>
            {
                wp.ImageFiles.Clear();
                if (!delete)
                    wp.ImageFiles.Add(fileName);
                // Swapping in the repository's instance raises the change notifications, so the
                // menu reflects the new photo state.
                Waypoint = wp;
            }, Waypoint.GuidKey);
        }

        async Task DeleteWaypoint()
        {
            await waypointRepository.Delete(Waypoint.GuidKey, true);
            // The local delete comes first, which also reaches HandleWaypointDeletes and closes
            // this drawer.
            waypointServiceClient.Delete(Waypoint).LogFaulted("Error deleting waypoint on server.", this);
        }

        void HandleWaypointDeletes(RepositoryUpdatedMessage<Waypoint> msg)
        {
            if (msg.RepositoryOperation == RepositoryOperation.Delete)
            {
                // Deletes of other waypoints are ignored.
                if (msg.Guid == Waypoint.Guid)
                    this.NavigateToMapDrawer<NoDrawerViewModel>();
            }
        }

        void MoveWaypoint()
        {
            // The move is only committed when the drawer finishes, through HandleDone.
            moveWaypointMode = true;
            mapOperations.AnimateToLocation(Waypoint.GeoCoordinate);
            this.Publish(new ChangeMapCrosshairMessage(true));
            DialogService.InfoToast("Move the map center to desired waypoint location");
        }
    }
}
