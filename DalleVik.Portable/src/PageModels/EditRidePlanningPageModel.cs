/*
 * Renames a waypoint of a planned ride on a map preview. On navigation the selected
 * PlannedRideFeature becomes Model. Its waypoint name is copied into Model.Name and kept as
 * OriginalName, and the map camera pans to the waypoint. The save command rejects blank names. If
 * the name differs from the original, it publishes an EditWaypointLabelMessage on the event hub
 * carrying the new name and the waypoint's original id, then closes the modal. Nothing is written
 * to storage in this class; handling of the label change is left to whoever listens for the
 * message.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Map.Mapbox;

namespace DalleVik.Portable.PageModels
{
    public class EditRidePlanningPageModel : PageModelBase
    {
        readonly IEventHub eventHub;
        readonly IUserDialogs userDialogs;

        PlannedRideFeature feature;

        CommandEx backCommand;
        CommandEx saveCommand;

        public EditRidePlanningPageModel(
            MapStylePlugin mapStylePlugin,
            IEventHub eventHub,
            IUserDialogs userDialogs,
            IThreadInvocationHelper threadHelper)
        {
            this.eventHub = eventHub;

            // The map only has the style plugin, with rotation and tilt disabled.
            MapViewModel = new MapViewModel(threadHelper, 
                new MapPlugin[] { mapStylePlugin }, 
                true)
            {
                RotationEnabled = false,
                TiltEnabled = false
            };
            this.userDialogs = userDialogs;
        }

        MapViewModel mapViewModel;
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

        ModelBase model;
        public virtual ModelBase Model
        {
            get
            {
                return model;
            }
            set
            {
                if (Equals(model, value))
                {
                    return;
                }

                model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        string originalName;
        public string OriginalName
        {
            get
            {
                return originalName;
            }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // new value.
                if (string.Equals(originalName, value, StringComparison.Ordinal))
                {
                    return;
                }

                originalName = value;
                RaisePropertyChanged(nameof(OriginalName));
            }
        }

        public CommandEx SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new CommandEx(async () =>
                {
                    if (Model != null)
                    {
                        // A blank name keeps the page open with an alert. This check also ensures
                        // Model.Name is non-null before SaveModel compares it.
                        if (string.IsNullOrWhiteSpace(Model.Name))
                        {
                            await userDialogs.ShowAlertMessage(StringResources.NameCannotBeEmptyText);
                            return;
                        }
                        await SaveModel();
                    }

                    // Runs on both the saved path and the no-model path; the blank-name path
                    // returns before reaching it.
                    await PopModal();

                }));
            }
        }

        public CommandEx BackCommand
        {
            get
            {
                return backCommand ?? (backCommand = new CommandEx(async () => 
                {
                    await PopModal();
                }));
            }
        }

        public Task SaveModel()
        {
            // The comparison is case-sensitive, so "Stop" renamed to "stop" is published. An
            // unchanged name publishes nothing.
            if (!Model.Name.Equals(OriginalName))
            {
                // With no feature, for example when the parameter was a ModelBase but not a
                // PlannedRideFeature, the message carries an empty original id.
                string originalId = feature != null ? ((PlannedRideFeatureWaypointProperties)feature.Properties).OriginalId : string.Empty;
                EditWaypointLabelMessage editWaypointLabelMessage = 
                    new EditWaypointLabelMessage(Model.Name, originalId);
                eventHub.Publish(editWaypointLabelMessage);
            }
            return Task.CompletedTask;
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs.Parameter is ModelBase)
            {
                Model = (ModelBase)navEventArgs.Parameter;
                // Model and feature are the same object here, so setting Model.Name below
                // overwrites the model's name with the one from the waypoint properties.
                var selectedFeature = navEventArgs.Parameter as PlannedRideFeature;
                if (selectedFeature != null)
                {
                    // Selected entity is a point
                    feature = selectedFeature;
                    // Properties must be PlannedRideFeatureWaypointProperties; any other type
                    // makes the cast throw.
                    OriginalName = ((PlannedRideFeatureWaypointProperties)feature.Properties).Name;
                    Model.Name = OriginalName;
                }

                // Without a feature this returns at once and the camera stays where it is.
                NavigateToSelectedEntity();
            }

            return base.OnNavigatedTo(navEventArgs);
        }

        void NavigateToSelectedEntity()
        {
            if (feature == null)
            {
                return;
            }

            // Selected entity is a point
            GeoCoordinate coordinate = ((PlannedRidePointGeometry)feature.Geometry).Coordinate;
            GentlyPanCameraToCoordinate(coordinate);
        }

        void GentlyPanCameraToCoordinate(ILatLon position)
        {
            // Invalid coordinates are skipped, so the camera is only moved to a valid position.
            if (position.IsValid())
            {
                MapViewModel.KeyTargetCamera = CameraUpdate.LookAt(position, 12, 0, 0);
            }
        }

    }
}
