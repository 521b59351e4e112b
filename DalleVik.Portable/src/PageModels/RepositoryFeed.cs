/*
 * Keeps an in-memory copy of a repository's entities in step with that repository through event
 * hub messages. The constructor starts an asynchronous load of every entity without awaiting it,
 * so Entities starts out empty and fills once the load ends. Only then does it subscribe on the UI
 * thread to repository messages (add, update, delete) and to model update messages. Repository
 * messages carry only a Guid, so adds and updates read the entity back from the repository. Model
 * messages carry the model itself and are applied directly. Dispose drops both subscriptions.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Storage;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common.Events;

using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// A RepositoryFeed maintains an updated up to date ObservableCollection of all the entities stored
    /// in a repository. 
    ///
    /// Note: This is only intended for data sets that can fit reasonably in memory. (first use case was
    /// listening for public waypoint changes, which may be up to 1000 objects.)
    /// </summary>
    public class RepositoryFeed<T> : IRepositoryFeed<T>, IEnableLogger where T : ModelBase
    {
        readonly IRepository<T> repository;
        readonly IEventHub eventHub;

        /// <summary>
        /// Exposed as Entities; consumers may bind to it at any time, including before the first
        /// load ends.
        /// </summary>
        private ObservableCollectionEx<T> entities;
        object subToken;
        object modelSubToken;
        /// <summary>
        /// Turns on the debug logging in each handler when set to true.
        /// </summary>
        bool showDebugInfo = false;

        public RepositoryFeed(IRepository<T> repository, IEventHub eventHub)
        {
            this.repository = repository;
            this.eventHub = eventHub;
            entities = new ObservableCollectionEx<T>();
            // Not awaited: construction returns at once, and any failure in the load is not seen
            // by the caller.
            Initialize().Forget();
        }

        public ObservableCollection<T> Entities
        {
            get
            {
                return entities;
            }
        }

        public void Dispose()
        {
            eventHub.Unsubscribe<RepositoryUpdatedMessage<T>>(subToken);
            eventHub.Unsubscribe<ModelUpdatedMessage<T>>(modelSubToken);
        }

        private async Task Initialize()
        {
            if (showDebugInfo)
            {
                this.Log().Debug($"RepositoryFeed {typeof(T).ToString()}.Add");
            }

            // The whole repository is read in one call, which is why the feed suits only data sets
            // that fit in memory.
            entities.Set((await repository.GetAll()).ToList());

            // Subscriptions are made after the initial load, so only messages published after this
            // point are received.
            subToken = eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<T>>(async (msg) => await HandleRepoUpdates(msg));
            modelSubToken = eventHub.SubscribeOnUiThread<ModelUpdatedMessage<T>>((msg) => HandleModelUpdates(msg));

            if (showDebugInfo)
            {
                this.Log().Debug($"RepositoryFeed {typeof(T).ToString()}.Finish");
            }
        }

        async Task HandleRepoUpdates(RepositoryUpdatedMessage<T> msg)
        {
            if (showDebugInfo)
            {
                this.Log().Debug($"RepositoryFeed {typeof(T).ToString()} { msg.RepositoryOperation.ToString() } {msg.Guid.ToString()}");
            }

            if (msg.RepositoryOperation == RepositoryOperation.Delete)
            {
                // Matches on Guid, so a delete for an entity that is not held is simply a no-op.
                entities.Remove(ride => ride.Guid == msg.Guid);
            }
            else if (msg.RepositoryOperation == RepositoryOperation.Add)
            {
                Splat.LogHost.Default.Debug($"Reading ride from repository on add");
                // The entity is read by its Guid as a string; a null result, when nothing is
                // found, leaves the collection unchanged.
                var model = await repository.Get(msg.Guid.ToString());
                if (model != null)
                {
                    // An add for a Guid already held updates that entry instead of adding a
                    // duplicate.
                    if (entities.Any(e => e.Guid == msg.Guid))
                    {
                        entities.Update(model, ModelBaseEqualityComparer.Default);
                    }
                    else
                    {
                        entities.Add(model);
                    }
                }

            }
            else if (msg.RepositoryOperation == RepositoryOperation.Update)
            {
                Splat.LogHost.Default.Debug($"Reading ride from repository on update");
                var model = await repository.Get(msg.Guid.ToString());
                if (model != null)
                {
                    // Unlike the add branch, there is no presence check here; what happens to an
                    // entity not yet held is left to Update.
                    entities.Update(model, ModelBaseEqualityComparer.Default);
                }
            }
        }

        void HandleModelUpdates(ModelUpdatedMessage<T> msg)
        {
            if (showDebugInfo)
            {
                this.Log().Debug($"RepositoryFeed {typeof(T).ToString()} {msg.Model.Guid.ToString()}");
            }
            // No repository read here: the message's model is applied as is, matched by
            // ModelBaseEqualityComparer.
            entities.Update(msg.Model, ModelBaseEqualityComparer.Default);
        }
    }
}
