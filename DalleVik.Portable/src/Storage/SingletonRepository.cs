/*
 * Keeps at most one live entity of type T in an Akavache blob cache, reading straight from the
 * cache and writing through a Repository<T> built on the same cache. Get returns the first stored
 * T without a DeletionDate. Upsert edits that entity or creates a new one, and Create refuses to
 * add anything while any object is stored. Delete removes the live entity's key and publishes a
 * RepositoryUpdatedMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Akavache;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;

namespace DalleVik.Portable.Storage
{
    public abstract class SingletonRepository<T> : ISingletonRepository<T>, IEnableLogger, IMessenger where T : ModelBase
    {
        Repository<T> repository;
        IBlobCache blobCache;

        /// <summary>
        /// Runs once per closed generic type, before its first instance is made; Akavache uses
        /// ApplicationName to name its storage location.
        /// </summary>
        static SingletonRepository ()
        {
            BlobCache.ApplicationName = "DalleVik";
        }

        public SingletonRepository (IBlobCache blobCache)
        {
            this.blobCache = blobCache;
            repository = new Repository<T> (blobCache);
        }

        public SingletonRepository (IBlobCache blobCache, Common.Events.IEventHub eventHub, IInMemoryDataCache<T> inMemoryDataCache) : this (blobCache) { }

        public async Task<bool> Any ()
        {
            PreLog<T> ("Any");
            // Counts every stored T, including those marked deleted, so a cache holding only
            // deleted entities still gives true.
            var all = await blobCache.GetAllObjects<T> ().FirstOrDefaultAsync ().ToTask ().ConfigureAwait (false);

            return all.Count () > 0;
        }

        public virtual async Task<T> Get (bool includeDeletedChildren = false)
        {
            PreLog<T> ("Get");
            var allObjects = await blobCache.GetAllObjects<T> ().FirstOrDefaultAsync ().ToTask ().ConfigureAwait (false);

            var properties = new List<T> (allObjects);
            // More than one live entity breaks the singleton rule, but it is only logged and the
            // first live one is still returned; the logged count includes deleted objects.
            if (properties.Count (check => !check.DeletionDate.HasValue) > 1) {
                var error = string.Format ("Singleton repository has {0} non-deleted instances.", allObjects.Count ());
                this.Log ().Error (error);
            }

            // The first cached object without a deletion mark is the result. It is null when every
            // object is marked deleted or the cache is empty.
            return properties.FirstOrDefault (check => !check.DeletionDate.HasValue);
        }

        public async Task Upsert (Action<T> upsertAction)
        {
            PreLog<T> ("UpsertSingleton");
            // Get returns only a live entity, so when every stored one is marked deleted a fresh T
            // is created rather than reviving one.
            var existing = await Get (true).ConfigureAwait (false);

            if (existing == null) {
                // Requires T to have a public parameterless constructor; upsertAction fills the
                // new instance before it is stored.
                var entity = Activator.CreateInstance<T> ();
                upsertAction (entity);
                await repository.Create (entity).ConfigureAwait (false);
            } else {
                upsertAction (existing);
                await repository.Update (existing, true, false).ConfigureAwait (false);
            }
        }

        public async Task Create (T entity)
        {
            PreLog<T> ("CreateSingleton");
            if (entity == null) {
                throw new ArgumentNullException ();
            }
            if (entity.Guid == default (Guid)) {
                throw new InvalidOperationException ("Unable to create null entity or entity without guid.");
            }
            // Unlike Upsert, this blocks creation even when the only stored entity is marked
            // deleted.
            if (await Any ()) {
                throw new InvalidOperationException (
                    "Cannot create entity in a singleton repository that already contains an entity."
                );
            }
            await repository.Create (entity).ConfigureAwait (false);
        }

        public async Task Delete ()
        {
            var instance = await Get ().ConfigureAwait (false);

            // With no live entity nothing is removed and no message is sent.
            if (instance != null) {
                // Removes the key from the blob cache directly rather than marking the entity
                // deleted; the message follows once removal completes.
                await blobCache.Invalidate (instance.GuidKey);

                this.Publish (new RepositoryUpdatedMessage<T> (RepositoryOperation.Delete, instance.Guid));
            }
        }

        void PreLog<TOperation> (string operation)
        {
            this.Log ().Debug ("{0} entity of type {1}", operation, typeof(TOperation).FullName);
        }
    }
}
