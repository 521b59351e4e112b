/*
 * Single-type counterpart of the pair base: an entity's id is its GuidKey, and entities are loaded
 * by id from a repository that is created lazily through the injected getter and then cached.
 * Selection callbacks switch the model's ShouldTemporarilyShowOnMap flag on and off.
 */
using System;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels {
    public abstract class SelectableMapPlugin<T> : SelectableMapPluginBase<T>, IMapPluginWithDrawer, IEnableLogger where T : ModelBase {
        private readonly Func<IRepository<T>> repositoryGetter;

        private IRepository<T> repository;
        /// <summary>
        /// The getter runs on first access and its result is cached while non-null.
        /// </summary>
        protected IRepository<T> Repository {
            get {
                return this.repository ?? (this.repository = this.repositoryGetter.Invoke());
            }
        }
        
        protected SelectableMapPlugin(
            IEventHub eventHub,
            Func<IRepository<T>> repositoryGetter,
            IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper) : base(eventHub, ridePlanningService, threadHelper) {
            this.repositoryGetter = repositoryGetter;
        }
        
        /// <summary>
        /// The model is cast with as, so a model of another type arrives as null in the typed
        /// overload.
        /// </summary>
        protected override void OnEntitySelected(string overlayName, bool locateEntityOnMap, string entityGuid, ModelBase model) {
            OnEntitySelected(overlayName, locateEntityOnMap, entityGuid, model as T);
        }

        protected override string GetEntityId(T entity) {
            return entity.GuidKey;
        }
        
        /// <summary>
        /// Unlike the pair base, this does not check for null and assumes an entity is present.
        /// </summary>
        protected override void OnClearSelectedEntity(T entity) {
            entity.ShouldTemporarilyShowOnMap = false;
        }
        
        protected override void OnEntitiesSelectedMessageHandle(T entity) {
            entity.ShouldTemporarilyShowOnMap = true;
        }
        
        /// <summary>
        /// Blocks on the repository task; the result is null when the repository is null.
        /// </summary>
        protected override T GetEntity(string entityId) {
            return this.Repository?.Get(entityId, false).Result;
        }
    }
}
