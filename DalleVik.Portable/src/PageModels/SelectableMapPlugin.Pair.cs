/*
 * Base for selectable map plugins whose entity is a pair of models loaded from two separate
 * repositories. A pair's identity is both GuidKeys joined by a delimiter, with an empty string for
 * a missing side. GetEntity splits such an id back apart and loads each side. PreProcessId turns a
 * single-side id coming from one overlay into that pair form, using a loaded pair when one
 * matches. The overlay name is the two type names joined by the same delimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels {

    public abstract class SelectableMapPlugin<T1, T2> : SelectableMapPluginBase<Tuple<T1, T2>>, IMapPluginWithDrawer, IEnableLogger where T1 : ModelBase where T2 : ModelBase {
        /// <summary>
        /// Separator used both in pair ids and in the combined overlay name; subclasses can replace
        /// it through EntityIdDelimiter.
        /// </summary>
        private const string DefaultEntityIdDelimiter = "|";

        private readonly Func<IRepository<T1>> item1RepositoryGetter;
        private readonly Func<IRepository<T2>> item2RepositoryGetter;

        private IRepository<T1> item1Repository;
        protected IRepository<T1> Item1Repository {
            get {
                // The repository is created by the getter on first use and cached; each getter
                // runs at most once while it returns non-null.
                return this.item1Repository ?? (this.item1Repository = this.item1RepositoryGetter.Invoke());
            }
        }
        
        private IRepository<T2> item2Repository;
        protected IRepository<T2> Item2Repository {
            get {
                return this.item2Repository ?? (this.item2Repository = this.item2RepositoryGetter.Invoke());
            }
        }

        private string overlayName;
        /// <summary>
        /// Cached join of OverlayNames; with T1 named A and T2 named B, this gives "A|B".
        /// </summary>
        protected override string OverlayName {
            get {
                return this.overlayName ?? 
                    (this.overlayName = String.Join(this.EntityIdDelimiter, this.OverlayNames));
            }
        }

        private IList<string> overlayNames;
        protected virtual IList<string> OverlayNames {
            get {
                return this.overlayNames ?? 
                    (this.overlayNames = new List<string> {
                        typeof(T1).Name,
                        typeof(T2).Name
                    });
            }
        }

        protected virtual string EntityIdDelimiter => DefaultEntityIdDelimiter;

        protected SelectableMapPlugin(
            IEventHub eventHub,
            Func<IRepository<T1>> item1RepositoryGetter,
            Func<IRepository<T2>> item2RepositoryGetter,
            IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper) : base(eventHub, ridePlanningService, threadHelper) {
				this.item1RepositoryGetter = item1RepositoryGetter;
				this.item2RepositoryGetter = item2RepositoryGetter;
        }

        /// <summary>
        /// Returns an empty string when the pair is null or building the id throws, so callers
        /// always get a string.
        /// </summary>
        protected override string GetEntityId(Tuple<T1, T2> entity) {
            var entityId = String.Empty;
            try {
                if (entity != null) {
                    entityId = CreateEntityId(entity.Item1?.GuidKey, entity.Item2?.GuidKey);
                }
                else {
                    this.Log().Warn("Passed parameter to construct entity identifier is null.  Returning empty string.");
                }
            }
            catch (Exception ex) {
                this.Log().Warn("Failed attempting to construct entity identifier.  " + ex.Message);
            }
            
            return entityId;
        }
        
        /// <summary>
        /// Clears the temporary show flag on whichever sides are present.
        /// </summary>
        protected override void OnClearSelectedEntity(Tuple<T1, T2> entity) {
            if (entity.Item1 != null) {
                entity.Item1.ShouldTemporarilyShowOnMap = false;
            }

            if (entity.Item2 != null) {
                entity.Item2.ShouldTemporarilyShowOnMap = false;
            }
        }
        
        /// <summary>
        /// Sets the temporary show flag on whichever sides are present.
        /// </summary>
        protected override void OnEntitiesSelectedMessageHandle(Tuple<T1, T2> entity) {
            if (entity.Item1 != null) {
                entity.Item1.ShouldTemporarilyShowOnMap = true;
            }

            if (entity.Item2 != null) {
                entity.Item2.ShouldTemporarilyShowOnMap = true;
            }
        }

        /// <summary>
        /// Splits into at most two parts. "a|b" loads a and b; "a" with no delimiter looks up "a"
        /// in both repositories; "|b" skips the first side. A null id yields two empty parts, so
        /// both sides stay default. Lookups block on Result.
        /// </summary>
        protected override Tuple<T1, T2> GetEntity(string entityId) {
            var id1 = entityId;
            var id2 = entityId;

            var ids = entityId?.Split(this.EntityIdDelimiter, 2) ?? new[] { string.Empty, string.Empty };
            
            if (ids.Length >= 2) {
                id1 = ids[0];
                id2 = ids[1];
            }
            else if (ids.Length >= 1) {
                id1 = ids[0];
                id2 = ids[0];
            }

            var entity1 = default(T1);
            var entity2 = default(T2);

            if (string.IsNullOrEmpty(id1) == false){
                entity1 = this.Item1Repository.Get(id1, false).Result;
            }

            if (string.IsNullOrEmpty(id2) == false){
                entity2 = this.Item2Repository.Get(id2, false).Result;
            }
            
            return Tuple.Create(entity1, entity2);
        }

        protected override bool IsThisPluginOverlay(string overlayName) {
            // Matches the combined overlay name (through the base) or either single type name.
            return base.IsThisPluginOverlay(overlayName) || this.OverlayNames.Contains(overlayName);
        }

        /// <summary>
        /// Ids that are empty or already contain the delimiter go to the base unchanged.
        /// </summary>
        protected override string PreProcessId(string overlayName, string entityId) {
            if (String.IsNullOrEmpty(entityId) || entityId.Contains(this.EntityIdDelimiter)) {
                return base.PreProcessId(overlayName, entityId);
            }

            // A loaded pair with a side whose GuidKey equals the id yields that pair's full id.
            var entity = this.DynamicEntities?
                .FirstOrDefault(e => 
                    e.Item1?.GuidKey == entityId ||
                    e.Item2?.GuidKey == entityId
                );

            if (entity != null) {
                return this.GetEntityId(entity);
            }

            // Otherwise the id is placed in the slot of the overlay it came from, with other slots
            // empty: an overlay named after T2 with id x gives "|x", and an overlay matching
            // neither name gives "|".
            var ids = this.OverlayNames?.Select(on => (on == overlayName ? entityId : String.Empty));

            return ids == null ? base.PreProcessId(overlayName, entityId)
                : String.Join(this.EntityIdDelimiter, ids);
        }

        /// <summary>
        /// Null ids become empty strings, so each value keeps its position when the id is later
        /// split.
        /// </summary>
        protected string CreateEntityId(params string[] ids) {
            return String.Join(this.EntityIdDelimiter, ids.Select(id => (id ?? String.Empty))); 
        }
    }
}
