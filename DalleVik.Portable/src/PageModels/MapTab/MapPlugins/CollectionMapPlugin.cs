/*
 * Turns collection-related events into selection broadcasts and camera moves. The two event
 * subscriptions are made in the constructor, and their tokens are kept for CleanUp to remove. A
 * ShowEntitiesMessage is republished as one EntitiesSelectedMessage that lists its located
 * entities. An EntitySelectedMessage carrying a Collection is expanded into that collection's
 * entity messages and, when asked, followed by zooming to bounds fetched from the collection
 * service. Both handlers return early while messages are disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    /// <summary>
    /// Displays a collection on a map.
    /// </summary>
    public class CollectionMapPlugin : MapPlugin, IEnableLogger
    {
        private readonly ICollectionService collectionService;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;

        private object showEntitiesMessageToken;
        private object entitySelectedMessageToken;

        public CollectionMapPlugin(ICollectionService collectionService, IEventHub eventHub, IThreadInvocationHelper threadHelper)
        {
            this.collectionService = collectionService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            // Subscribing in the constructor means events are handled from construction on,
            // without waiting for Initialize.
            SubscribeToSelectionEvents();
        }

        /// <summary>
        /// Zooms in to the collection.
        /// </summary>
        /// <param name="collection">given collection.</param>
        public async Task LocateEntity(Collection collection)
        {
            if (collection == null)
            {
                return;
            }

            try
            {
                // The bounds come from the collection service, so this can fail or return an
                // unusable region; both cases end without moving the camera.
                var collectionBounds = await this.collectionService.GetBounds(collection);
                var region = collectionBounds;

                if (region == null || !region.IsValid)
                {
                    return;
                }

                // The returned task is not awaited, so LocateEntity completes without waiting for
                // the camera change.
                TaskExtensions.Forget(threadHelper.InvokeOnBackgroundThread(() =>
                {
                    var mapbox = this.Mapbox;

                    // 30% of screen width and 20% of screen height
                    mapbox.KeyTargetCamera = CameraUpdate.FitBounds(region, 0.3, 0.2);
                }));
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and not rethrown, so the selection handler that
                // awaits this still completes.
                this.Log().Warn(ex, "Could not zoom to bounds.");
            }
        }

        /// <summary>
        /// Publishes the entities of a given collection as selected.
        /// </summary>
        public async Task OnFeatureSelected(Collection collection)
        {
            if (collection == null)
            {
                return;
            }

            // Delay(0) yields an already completed task, so this await continues at once.
            await Task.Delay(0);

            var someEntities =
                collection.ToEntitySelectedMessages();

            // All entity messages of the collection go out in a single batch.
            this.eventHub.Publish(new EntitiesSelectedMessage(someEntities));
        }

        /// <summary>
        /// Shows a generic ShareableModel (Collection or ActivityFeedItem).
        /// </summary>
        public void ShowSharedContent(IEnumerable<IShareableModel> entities)
        {
            if (entities == null)
            {
                return;
            }

            var entitiesToShow = new List<EntitySelectedMessage>();

            // Only ModelWithLocation entities are kept and the rest are dropped; an input with
            // none of them still publishes an empty batch.
            foreach (var shareable in entities.OfType<ModelWithLocation>())
            {
                entitiesToShow.Add(new EntitySelectedMessage(shareable, shareable.GuidKey, false));
            }

            this.eventHub.Publish(new EntitiesSelectedMessage(entitiesToShow));
        }

        public override void CleanUp()
        {
            this.eventHub.Unsubscribe<ShowEntitiesMessage>(this.showEntitiesMessageToken);
            this.eventHub.Unsubscribe<EntitySelectedMessage>(this.entitySelectedMessageToken);
        }

        /// <summary>
        /// Subscribes to show and select events.
        /// </summary>
        private void SubscribeToSelectionEvents()
        {
            this.showEntitiesMessageToken = this.eventHub.SubscribeOnUiThread<ShowEntitiesMessage>(message =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                ShowSharedContent(message.Entities);
            });

            // Only Collection models are handled: their entities are published first, and the zoom
            // follows only when LocateEntityOnMap is set.
            this.entitySelectedMessageToken = this.eventHub.SubscribeOnUiThread<EntitySelectedMessage>(async obj =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                if (obj.Model is Collection collection)
                {
                    await OnFeatureSelected(collection);
                    if (obj.LocateEntityOnMap)
                    {
                        await LocateEntity(collection);
                    }
                }
            });
        }
    }
}
