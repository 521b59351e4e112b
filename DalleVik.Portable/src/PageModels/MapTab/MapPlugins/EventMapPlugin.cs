/*
 * Shows one Event at a time as a point on the "events" layer and moves the map camera to it.
 * Initialize runs the base setup, enables selection on Models for that layer, and only then
 * subscribes to three hub messages, keeping each token so CleanUp can unsubscribe. Every path ends
 * in ShowEvent, which replaces Models with the single event and reports it as selected. When
 * related content comes with the event, it is published as a ShowEntitiesMessage and the camera is
 * fitted around the content and the event. The public entry points and message handlers return
 * early while AreMessagesEnabled is false, but ShowEvent has no such check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class EventMapPlugin : SwitchableSelectableMapPlugin<Event>, IEnableLogger
    {
        /// <summary>
        /// Layer name that Initialize passes to EnableSelection, so selection works on features
        /// drawn under it.
        /// </summary>
        public const string RootLayerName = "events";

        /// <summary>
        /// Subscription tokens from SubscribeOnUiThread. CleanUp needs them to remove the matching
        /// handlers.
        /// </summary>
        private object showEventMessageToken;
        private object showActivityFeedItemMessageToken;
        private object hideExternalContentMessageToken;

        public EventMapPlugin(IEventHub eventHub, Func<IEventRepository> repositoryGetter,
            IRidePlanningService ridePlanningService, IThreadInvocationHelper threadHelper)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            // Created here rather than in Initialize, so Models is already non-null if ShowEvent
            // runs first.
            Models = new ObservableCollectionEx<Event>();
        }

        public override Task ShowDrawer(object parameter)
        {
            // intentionally does nothing
            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns an event into exactly one point feature, keyed by its GuidKey and placed at its
        /// GeoCoordinate. A null event yields an empty sequence, so nothing is drawn.
        /// </summary>
        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(Event entity)
        {
            if (entity == null)
            {
                return Task.FromResult(Enumerable.Empty<MapFeature>());
            }

            var point = new PointFeature(entity.GuidKey, null)
            {
                Coordinate = entity.GeoCoordinate,
            };

            return Task.FromResult(Enumerable.Repeat(point as MapFeature, 1));
        }

        public ObservableCollectionEx<Event> Models { get; }
        
        /// <summary>
        /// The order matters: selection is enabled on Models before the subscriptions exist, so no
        /// message can fill Models before selection is in place.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            await EnableSelection(Models, new[] { RootLayerName });
            
            SubscribeToEvents();
        }

        /// <summary>
        /// A null event clears the map. Any other event replaces the whole collection, so only one
        /// event is ever shown, and is then raised as the selected entity by its GuidKey.
        /// </summary>
        public void ShowEvent(Event eventModel)
        {
            if (eventModel == null)
            {
                Models.Clear();
                return;
            }

            Models.Set(new List<Event> { eventModel });
            OnEntitySelected(nameof(Event), false, Models?.FirstOrDefault()?.GuidKey, null);
        }

        public override void ShowActivityFeedItem(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            var @event = feedItem?.Content?.Event;
            if (@event != null)
            {
                ShowEvent(@event);

                // Centres on the event at zoom 12 only when the caller passed no related models.
                // When models are given, the camera is left for whatever handles those models.
                if ((models == null || !models.Any()) && @event.GeoCoordinate.IsValid())
                {
                    Mapbox.KeyTargetCamera = CameraUpdate.LookAt(@event.GeoCoordinate, 12f, 0f, 0f);
                }
            }
        }

        public void SelectEventWithContents(Event @event, IEnumerable<ModelBase> eventContent)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            ShowEvent(@event);

            // A null content list becomes empty arrays, so the ShowEntitiesMessage is still
            // published, with no entities.
            var content = eventContent?.OfType<IShareableModel>() ?? new IShareableModel[0];
            var modelsWithBounds = eventContent?.OfType<IModelWithBounds>() ?? new IModelWithBounds[0];
            // ExternalShareMapPlugin listens for this message and moves the camera to the shared
            // entities. LocateEvent below then sets the camera as well.
            EventHub.Publish(new ShowEntitiesMessage(content));
            LocateEvent(@event, modelsWithBounds);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            
            EventHub.Unsubscribe<ShowEventMessage>(showEventMessageToken);
            EventHub.Unsubscribe<ShowActivityFeedItemMessage>(showActivityFeedItemMessageToken);
            EventHub.Unsubscribe<HideExternalContentMessage>(hideExternalContentMessageToken);
        }

        private void SubscribeToEvents()
        {
            // Does the same as SelectEventWithContents, but takes the event and its content from
            // the message.
            showEventMessageToken = EventHub.SubscribeOnUiThread<ShowEventMessage>(message =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                ShowEvent(message.EventModel);

                var content = message.EventContent?.OfType<IShareableModel>() ?? new IShareableModel[0];
                var modelsWithBounds = message.EventContent?.OfType<IModelWithBounds>() ?? new IModelWithBounds[0];
                EventHub.Publish(new ShowEntitiesMessage(content));
                LocateEvent(message.EventModel, modelsWithBounds);
            });

            // Does the same as ShowActivityFeedItem, with the related models taken from
            // message.Models.
            showActivityFeedItemMessageToken = EventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>((message) =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                var @event = message.FeedItem?.Content?.Event;
                if (@event != null)
                {
                    ShowEvent(@event);

                    if ((message.Models == null || !message.Models.Any()) && @event.GeoCoordinate.IsValid())
                    {
                        Mapbox.KeyTargetCamera = CameraUpdate.LookAt(@event.GeoCoordinate, 12f, 0f, 0f);
                    }
                }
            });

            // Hiding external content removes the shown event from the layer, but only while
            // messages are enabled.
            hideExternalContentMessageToken = EventHub.SubscribeOnUiThread<HideExternalContentMessage>((message) =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                Models.Clear();
            });
        }

        /// <summary>
        /// Builds one region from the bounds of each related model plus a zero-size box at the
        /// event's coordinate. For example, a route's bounds plus an event point outside it give a
        /// region that covers both. An invalid region leaves the camera unchanged. Exceptions
        /// thrown while the bounds are built are logged as warnings and otherwise ignored.
        /// </summary>
        private void LocateEvent(Event eventModel, IEnumerable<IModelWithBounds> modelsWithBounds)
        {
            if (eventModel == null || modelsWithBounds == null)
            {
                return;
            }

            try
            {
                var bounds = new List<Bounds>();
                foreach (var model in modelsWithBounds)
                {
                    bounds.Add(model.GetBounds());
                }

                bounds.Add(new Bounds(eventModel.GeoCoordinate, eventModel.GeoCoordinate));
                var region = new Bounds(bounds);

                if (region == null || !region.IsValid)
                {
                    return;
                }

#pragma warning disable 4014
                // The camera change is queued on a background thread and not awaited, so
                // LocateEvent returns before the camera moves.
                threadHelper.InvokeOnBackgroundThread(() =>
                {
                    Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(region, 0.3, 0.2, 0d, 0d);
                }).Forget();
#pragma warning restore 4014
            }
            catch (System.Exception ex)
            {
                this.Log().Warn(ex, "Could not zoom to bounds.");
                // ingore...
            }
        }
    }
}
