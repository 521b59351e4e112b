/*
 * Connects map selection requests to a set of map plugins and to a side drawer that shows details.
 * Callers assign MapPlugins, then call SelectOnMap or ShowActivityFeedItemOnMap. Those methods
 * mark the entity in every selectable plugin and then open a drawer through the drawer plugin. The
 * drawer, event and collection plugins are looked up once and cached. CleanUp clears that cache,
 * so the next use looks them up again from the current MapPlugins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using Splat;

namespace DalleVik.Portable.Controllers
{
    public abstract class BaseMapController : IMapController, IEnableLogger
    {
        protected IEntityTypeProcessorService EntityTypeProcessorService { get; }

        protected IEventHub EventHub { get; }

        public IEnumerable<MapPlugin> MapPlugins { get; set; }

        /// <summary>
        /// Builds a new list on every read, so it always reflects the current MapPlugins. When
        /// MapPlugins is null it yields an empty sequence and selection loops do nothing.
        /// </summary>
        protected IEnumerable<SelectableMapPlugin> SelectableMapPlugins => MapPlugins?.OfType<SelectableMapPlugin>().ToList() ?? Enumerable.Empty<SelectableMapPlugin>();

        /// <summary>
        /// Cached on first read. Reassigning MapPlugins does not change the cached value until
        /// CleanUp resets it.
        /// </summary>
        protected DrawerMapPlugin DrawerMapPlugin => drawerMapPlugin ??= MapPlugins?.OfType<DrawerMapPlugin>().FirstOrDefault();

        protected EventMapPlugin EventMapPlugin => eventMapPlugin ??= MapPlugins?.OfType<EventMapPlugin>().FirstOrDefault();

        protected CollectionMapPlugin CollectionMapPlugin => collectionMapPlugin ??= MapPlugins?.OfType<CollectionMapPlugin>().FirstOrDefault();

        private DrawerMapPlugin drawerMapPlugin;
        private EventMapPlugin eventMapPlugin;
        private CollectionMapPlugin collectionMapPlugin;

        public BaseMapController(
            IEntityTypeProcessorService entityTypeProcessorService,
            IEventHub eventHub)
        {
            EntityTypeProcessorService = entityTypeProcessorService ?? throw new ArgumentNullException(nameof(entityTypeProcessorService));
            EventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));         
        }

        /// <summary>
        /// Selection goes through the event plugin alone, not through the selectable plugins. The
        /// drawer always opens as top-level, not as a child.
        /// </summary>
        public virtual Task SelectOnMap(Event @event, IEnumerable<ModelBase> eventContent)
        {
            EventMapPlugin.SelectEventWithContents(@event, eventContent);
            ShowDrawer(@event, false);

            return Task.CompletedTask;
        }

        public virtual async Task SelectOnMap(ModelBase model, bool addDrawerAsChild = false)
        {
            // A null model is ignored without logging, and no drawer opens.
            if (model == null)
            {
                return;
            }

            // Any failure, including a missing collection or drawer plugin, is logged and
            // swallowed. Because ShowDrawer sits inside the try, a failed selection also skips the
            // drawer.
            try
            {
                // A collection with a null Items list falls through to the single-entity branch
                // below and is selected by its own GuidKey.
                if (model is Collection collection && collection.Items != null)
                {
                    foreach (var item in collection.Items)
                    {
                        foreach (var plugin in SelectableMapPlugins)
                        {
                            // Each item is keyed by its Id and the overlay name derived from its
                            // entity type. No model is passed, and each item is located on the
                            // map.
                            plugin.SelectEntity(item.Id.ToString(), item.EntityType.ToOverlayName(), null, true);
                        }
                    }

                    // Runs only after every item has been selected, so that the collection plugin
                    // frames the group as a whole.
                    await CollectionMapPlugin.LocateEntity(collection);
                }
                else
                {
                    foreach (var plugin in SelectableMapPlugins)
                    {
                        plugin.SelectEntity(model.GuidKey, model.GetType().Name, model, true);
                    }
                }

                ShowDrawer(model, addDrawerAsChild);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to select item on map.");
            }
        }

        /// <summary>
        /// Works without a model: the caller supplies the key, the overlay name and the drawer type
        /// directly. Whether to locate the entity is left to the caller.
        /// </summary>
        public virtual Task SelectOnMap(Type drawerType, object drawerArgs, string entityGuid, string overlayName, bool locateEntityOnMap = false, bool addDrawerAsChild = false)
        {
            foreach (var plugin in SelectableMapPlugins)
            {
                plugin.SelectEntity(entityGuid, overlayName, null, locateEntityOnMap);
            }

            ShowDrawer(drawerType, drawerArgs, addDrawerAsChild);


            return Task.CompletedTask;
        }

        public virtual Task ShowActivityFeedItemOnMap(ActivityFeedItem feedItem,
            IEnumerable<ModelBase> models = null)
        {
            // Iterates all plugins, not only selectable ones. Unlike SelectableMapPlugins, this
            // throws if MapPlugins is null.
            foreach (var map in MapPlugins)
            {
                map.ShowActivityFeedItem(feedItem, models);
            }

            return Task.CompletedTask;
        }

        public virtual async Task ShowActivityFeedItemOnMap(ActivityItemDrawerViewModelArguments drawerArgs, bool addAsChild, ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            // The feed item is shown on the map before the activity drawer opens.
            await ShowActivityFeedItemOnMap(feedItem, models);
            ShowDrawer(typeof(ActivityItemDrawerViewModel), drawerArgs, addAsChild);
        }

        public virtual void CleanUp()
        {
            drawerMapPlugin = null;
            eventMapPlugin = null;
            collectionMapPlugin = null;
        }

        protected void ShowDrawer(ModelBase model, bool addDrawerAsChild)
        {
            var drawerType = GetDrawerType(model);
            ShowDrawer(drawerType, model, addDrawerAsChild);
        }

        protected void ShowDrawer(Type drawerType, object drawerArgs, bool addDrawerAsChild)
        {
            DrawerMapPlugin.ShowDrawer(drawerType, drawerArgs, addDrawerAsChild);
        }

        protected virtual Type GetDrawerType(ModelBase model)
        {
            // These four model types map to fixed drawers; a Dealer, for example, yields
            // DealerDrawerViewModel without consulting the service. Every other type is resolved
            // by EntityTypeProcessorService.
            if(model is Dealer)
            {
                return typeof(DealerDrawerViewModel);
            }
            else if (model is TrailSystem)
            {
                return typeof(TrailSystemDrawerViewModel);
            }
            else if (model is PointOfInterest)
            {
                return typeof(PointOfInterestDrawerViewModel);
            }
            else if (model is PublicWaypoint)
            {
                return typeof(PublicWaypointDrawerViewModel);
            }

            return EntityTypeProcessorService.GetMapDrawerType(model);
        }
    }
}
