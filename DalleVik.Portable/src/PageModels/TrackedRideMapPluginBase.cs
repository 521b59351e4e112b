using Splat;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Storage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    // Overview: This base class provides an abstraction for common functionality for tracked rides
    // between the main map and the ride preview map.  By optionally using a given set of tracked
    // rides, this will handle showing them on the map and associating taps on the map with the 
    // taskedRide click handling, which is more complicated than using a simple overlay since their
    // size is variant based on the length of the ride.
    public abstract class TrackedRideMapPluginBase : SwitchableSelectableMapPlugin<RideRecording>
    {
        public const string RootLayerName = "trackedRides";

        private Dictionary<Guid, PolylineFeature> cachedRideDetails = new Dictionary<Guid, PolylineFeature>();

        // NOTE: Avoids specifying a color in the FeatureCollection, which allows for a better batch render to include
        // different colored lines in one layer.  In case we find it creates other issues, the alternative would be to
        // create a layer per-color (or even one per ride), which will incur some performance overhead.
        private const string EntityColorField = "color";

        #region Functions to be overridden by children

        // Overview: When the user taps on the overlay, open up the ride drawer to display ride statistics
        public override Task ShowDrawer(object parameter)
        {
            this.ShowDrawer<RideDrawerViewModel>(parameter);
            return Task.CompletedTask;
        }

        public async Task<RideRecording> GetRideWithDetails(Guid guid)
        {
            var ride = await this.Repository.Get(guid.ToString(), false);

            if (ride != null)
            {
                // The constructor only accepts an IRideRecordingRepository, so this cast holds.
                var positionDetailsTask = ((IRideRecordingRepository)this.Repository).GetRidePositionLogs(ride);

                var positionDetails = await positionDetailsTask;

                ride.PositionDetails = positionDetails;
            }

            return ride;
        }

        protected override bool IsThisPluginOverlay(string overlayName) => base.IsThisPluginOverlay(overlayName) || overlayName == nameof(Models.Search.TrackRideSearch);

        #endregion Functions to be overridden by children

        protected TrackedRideMapPluginBase(Func<IRideRecordingRepository> repositoryGetter, Common.Events.IEventHub eventHub, Services.IRidePlanningService ridePlanningService,
            Extensions.IThreadInvocationHelper threadHelper)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
        }

        protected override void OnMyEntitySelected(RideRecording entity)
        {
            if (entity != null)
            {
                // Lets EntityToFeatures draw a selected ride even when ShouldShowOnMap is off. The
                // message announces the change.
                entity.ShouldTemporarilyShowOnMap = true;
                this.EventHub.Publish(new ModelUpdatedMessage<RideRecording>(entity));
            }
        }

        protected override void LocateMyEntity(RideRecording entity)
        {
            if (entity == null)
            {
                return;
            }

            // Runs in the background and is not awaited. The camera moves after this method has
            // returned, once the position logs are loaded.
            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                // In this mode, we know that we will have the polyline detail available.
                var ride = await this.GetRideWithDetails(entity.Guid);

                // That way, we can use that to get proper bounds.
                if (ride != null)
                {
                    var bounds = new Bounds(ride.PositionDetails);

                    // A ride whose positions give no valid bounds leaves the camera unchanged.
                    if (bounds.IsValid)
                    {
                        this.Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(bounds, 0.3, 0.1);
                    }
                }
            }).Forget();
        }

        // Annoyingly enough, using polyline features seems to prevent you from being able to use the style=global directive
        // making it seemingly impossible to have an expression color both the circles and the line based on the same property.
        // So we have to store the color associated with the ride before creating the features.
        protected override async Task<IEnumerable<MapFeature>> EntityToFeatures(RideRecording entity)
        {
            // Hidden rides give an empty list, never null.
            if (entity == null || (!entity.ShouldShowOnMap && !entity.ShouldTemporarilyShowOnMap))
            {
                return new List<MapFeature>();
            }

            // A ride with no color is drawn blue.
            string color = entity.Color == null ? EntityColor.Blue.ToColorString() : entity.Color.Value.ToColorString();

            var point = new PointFeature(entity.GuidKey, "a");
            point.StringAttributes[EntityColorField] = color;
            point.Coordinate = entity.GeoCoordinate;

            var features = new List<MapFeature>();
            features.Add(point);

            // Each ride's path is built once per plugin and then reused. Later calls do not reload
            // its positions.
            if (!this.cachedRideDetails.TryGetValue(entity.Guid, out PolylineFeature ridePath))
            {
                ridePath = new PolylineFeature(entity.GuidKey, "b");
                // Cached before the await, so a second call for the same ride during the fetch
                // reuses this feature instead of fetching again.
                this.cachedRideDetails[entity.Guid] = ridePath;

                // Have to use the given entity if possible since a lot of callers of this don't need to get the polyline stuff and
                // in some cases, fetching the details at all unnecessarily can quickly cause major performance problems.
                var rideDetails = entity.PositionDetails == null ? await this.GetRideWithDetails(entity.Guid) : entity;

                ridePath.Coordinates.Clear();

                // If we got it back, assign it
                if (rideDetails != null)
                {
                    ridePath.Coordinates.AddRange(rideDetails.PositionDetails);
                }

                this.cachedRideDetails[entity.Guid] = ridePath;
            }

            features.Add(ridePath);
            // The color is set on every call, cached or not, so a color change reaches the cached
            // path.
            ridePath.StringAttributes[EntityColorField] = color;

            return features;
        }
    }
}
