/*
 * Keeps entities of one model type in an Akavache blob cache under each entity's GuidKey string,
 * and publishes a repository-updated message after writes. Create stamps the creation date. Writes
 * that go through the shared private update helper stamp the modification date. Soft-deleted
 * entities are hidden by every read unless the caller opts in. Updates first prove the entity
 * exists through GetOrThrow, while upserts fall back to Create when Get finds nothing. Delete
 * either stamps a deletion date and rewrites the entity, or invalidates the key outright.
 */
namespace DalleVik.Portable.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Threading.Tasks;
	using System.Threading.Tasks;

    using Akavache;

    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Services;

    using Splat;


    /// <summary>
    /// Tutaj zamieskamy klasę bazową do kolejnych repozytoriów AlbeTia
    /// </summary>
    public class Repository<T> : IEnableLogger, IMessenger, IRepository<T> where T : ModelBase
	{
		/// <summary>
		/// Each closed generic type such as Repository&lt;X&gt; runs this once, before its first
		/// use, so the application name is set before any cache access through that type.
		/// </summary>
		static Repository() 
        {
            BlobCache.ApplicationName = "DalleVik";
		}

		private IBlobCache blobCache;

		protected readonly Extensions.SafeMutex safeMutex = new Extensions.SafeMutex();

		public int ItemCount { get; private set; }

		/// <summary>
		/// The index tables beside the cache (map-area lookups) live in one SQLite file in the app's data folder.
		/// </summary>
		protected Akavache.Sqlite3.Internal.SQLiteConnection RawConnection => rawConnection.Value;

		/// <summary>
		/// Static fields of a generic class exist once per closed type, so each Repository&lt;X&gt;
		/// holds its own lazy connection to the same index.db file, opened on first access of
		/// RawConnection.
		/// </summary>
		static readonly Lazy<Akavache.Sqlite3.Internal.SQLiteConnection> rawConnection = new Lazy<Akavache.Sqlite3.Internal.SQLiteConnection>(
			() => new Akavache.Sqlite3.Internal.SQLiteConnection(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "index.db")));

		/// <summary>
		/// Counts only entities that are not soft-deleted, because GetAll is called with its
		/// default flag.
		/// </summary>
		protected async Task SetItemCount() => ItemCount = (await GetAll().ConfigureAwait(false)).Count();

		public Repository(IBlobCache blobCache) { this.blobCache = blobCache; }

		/// <summary>
		/// Only the blob cache is kept. The event hub and in-memory cache arguments are not stored.
		/// </summary>
		public Repository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<T> inMemoryDataCache) : this(blobCache) { }

		public async Task Create(T entity)
		{
            PreLog<T>("Create entity");

            if (entity == null)
				throw new ArgumentNullException("Entity is null");

			if (string.IsNullOrEmpty(entity.GuidKey))
				throw new ArgumentException("Entity key is null or empty");

			// CreationDate is always overwritten, but an existing LastModifiedDate is kept. An
			// entity arriving with LastModifiedDate 09:00 and created at 10:00 keeps 09:00, and
			// one with none gets 10:00.
			var now = Now();
			entity.CreationDate = now;

			if (!entity.LastModifiedDate.HasValue)
				entity.LastModifiedDate = now;

			await this.blobCache.InsertObject<T>(entity.GuidKey, entity).ToTask().ConfigureAwait(false);
            this.Publish(new RepositoryUpdatedMessage<T>(RepositoryOperation.Create, entity.Guid));
		}

		public virtual async Task<T> Get(string key, bool includeSoftDeleted = false)
		{
            PreLog<T>($"Get entity with key '{key}'");

            T entity = null;

            try
            {
                // A missing key surfaces as KeyNotFoundException and is turned into a null result
                // below.
                entity = await this.blobCache.GetObject<T>(key).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException) {}

            return entity == null || ( entity.IsSoftDeleted && !includeSoftDeleted ) ? null : entity;
		}

        public virtual async Task<IEnumerable<T>> GetAll(bool includeSoftDeleted = false)
        {
            PreLog<T>("Get all entities");

            var entities = await this.blobCache.GetAllObjects<T>();

            if (includeSoftDeleted)
                return entities;

            return entities.Where(e => !e.IsSoftDeleted);
        }

        public async Task Update(T entity, bool setLastModifiedDate = true, bool includeSoftDeleted = false)
        {
            this.PreLog<T>("Update entity");

            if (entity == null)
                throw new ArgumentNullException("Entity is null");

            // This only checks that a live stored copy exists. The caller's entity, not the stored
            // copy, is what gets written.
            await this.GetOrThrow(entity, includeSoftDeleted).ConfigureAwait(false);

            await this._Update(entity, setLastModifiedDate).ConfigureAwait(false);
        }

		public async Task Update(Action<T> action, string key, bool setLastModifiedDate = true, bool includeSoftDeleted = false)
        {
            PreLog<T>($"Update entity with key {key}");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("Key is null or empty");

            var entity = await this.GetOrThrow(key, includeSoftDeleted).ConfigureAwait(false);

            // The action mutates the freshly loaded stored instance, so fields it does not touch
            // keep their stored values.
            action(entity);

            await this._Update(entity, setLastModifiedDate).ConfigureAwait(false);
		}

        public async Task Upsert(T entity, bool setLastModifiedDate = true, bool includeSoftDeleted = false, bool enableSchemaCheck = true)
        {
            PreLog<T>("Upsert entity");

            if (entity == null)
                throw new ArgumentNullException("Entity is null");

            if (string.IsNullOrEmpty(entity.GuidKey))
                throw new ArgumentException("Entity key is null or empty");

            // A soft-deleted stored copy counts as absent unless includeSoftDeleted is set, so it
            // is replaced through Create with a fresh CreationDate.
            var stored = await this.Get(entity.GuidKey, includeSoftDeleted).ConfigureAwait(false);

            if (stored == null)
            {
                await this.Create(entity).ConfigureAwait(false);
                this.Publish(new RepositoryUpdatedMessage<T>(RepositoryOperation.Create, entity.Guid) );
            }
            else
            {
                await this._Update(entity, setLastModifiedDate).ConfigureAwait(false);
            }
        }

        public async Task Upsert(Action<T> action, string key = null, bool setLastModifiedDate = true, bool includeSoftDeleted = false, bool updateCache = true)
        {
            this.PreLog<T>($"Upsert entity with key {key}");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("Key is null or empty");

            var entity = await this.Get(key, includeSoftDeleted).ConfigureAwait(false);

            if ( entity == null)
            {
                // This needs a public parameterless constructor on T. Create then stores the new
                // instance under its own GuidKey rather than under key.
                entity = Activator.CreateInstance<T>();
                action(entity);
                await this.Create(entity).ConfigureAwait(false);
                this.Publish(new RepositoryUpdatedMessage<T>(RepositoryOperation.Create, entity.Guid));
            }
            else
            {
                action(entity);
                await this._Update(entity, setLastModifiedDate).ConfigureAwait(false);
            }
        }

		public virtual async Task Delete(string key, bool softDelete = true, bool setLastModifiedDate = true) // inactive by default
		{
			PreLog<T>("Delete entity");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("Key is null or empty");

			if (softDelete)
			{
				// A soft delete requires a live entity. Deleting an already soft-deleted key
				// throws InvalidOperationException.
				var entity = await this.GetOrThrow(key).ConfigureAwait(false);

				entity.DeletionDate = Now();

				await this.blobCache.InsertObject<T>(key, entity).ToTask().ConfigureAwait(false);
			}
			else 
			{
				// A hard delete needs no existing entry and does not read the entity first.
				await this.blobCache.Invalidate(key).ToTask().ConfigureAwait(false);
			}

            // The key must be GUID text, or Guid.Parse throws FormatException after the store has
            // already changed.
            this.Publish(new RepositoryUpdatedMessage<T>(RepositoryOperation.Delete, Guid.Parse(key)));
		}

		/// <summary>
		/// Removes every entry, including soft-deleted ones, by hard-deleting each of them.
		/// </summary>
		public Task Wipe() => this.DeleteAll(false, true);

		public virtual async Task DeleteAll(bool softDelete = true, bool includeSoftDeleted = false) // inactive by default
		{
			var entities = await this.GetAll(includeSoftDeleted);

			// Deletes run one at a time, and each one publishes its own Delete message.
			foreach(var entity in entities)
			{
				await this.Delete(entity.GuidKey, softDelete);
			}
		}

		private static DateTime Now()
		{
			// Returns local time, not UTC.
			return DateTime.Now;
		}

		private async Task<T> GetOrThrow(string key, bool includeSoftDeleted = false)
		{
			this.PreLog<T>($"Get entity with key '{key}' or throw");

			if (string.IsNullOrEmpty(key))
				throw new ArgumentException("Key is null or empty");

            T entity = null;

            try
            {
                entity = await this.blobCache.GetObject<T>(key).ToTask().ConfigureAwait(false);
                // This exception is not caught by the KeyNotFoundException handler below, so it
                // reaches the caller unchanged.
                if (!includeSoftDeleted && entity.IsSoftDeleted)
                    throw new InvalidOperationException("Entity does not exist");
            }
            catch (KeyNotFoundException e)
            {
                // Wraps the cache's miss so that every "not found" case reports the same exception
                // type.
                throw new InvalidOperationException("Entity does not exist", e);
            }
            
            return entity;
		}

        private async Task<T> GetOrThrow(T entity, bool includeSoftDeleted = false)
        {
            PreLog<T>("Get entity or throw");

            if (entity == null)
                throw new ArgumentNullException("Entity is null");

            if (string.IsNullOrEmpty(entity.GuidKey))
                throw new ArgumentException("Entity key is null or empty");

            return await this.GetOrThrow(entity.GuidKey, includeSoftDeleted).ConfigureAwait(false);
        }

        private void PreLog<TOperation>(string operation)
        {
            var generic = typeof(TOperation);
            // Logs through Splat's per-instance logger at Debug level, using the full name of the
            // type argument.
            this.Log().Debug("{0} entity of type {1}", operation, generic.FullName);
        }

        private async Task _Update(T entity, bool setLastModifiedDate = true)
        {
            if (entity == null)
                throw new ArgumentNullException("Entity is null");

            // With setLastModifiedDate false, the entity's existing LastModifiedDate is written
            // through as it is.
            if (setLastModifiedDate)
                entity.LastModifiedDate = Now();

            await this.blobCache.InsertObject<T>(entity.GuidKey, entity).ToTask().ConfigureAwait(false);
            this.Publish(new RepositoryUpdatedMessage<T>(RepositoryOperation.Update, entity.Guid));
        }

	}
}
