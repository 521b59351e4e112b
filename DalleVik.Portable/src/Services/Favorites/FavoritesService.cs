/*
 * Keeps the user's single favorites collection on the server in step with two in-memory caches,
 * one for the collection's item list and one for the resolved item contents. Each public method
 * first loads its working fields (the collection id, the collection and the contents) through
 * AssignValues, then edits or reads them, and ends by wiping them with ClearAssignments. The
 * collection is located once per instance through a shared TaskCompletionSource. Edits send the
 * updated collection to the server before either cache is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.Favorites
{
    /// <summary>
    /// Maintains a list of favorites.
    /// </summary>
    public class FavoritesService : IFavoritesService, IEnableLogger
    {
        private readonly IFavoritesServiceClient favoritesServiceClient;
        private readonly IInMemoryDataCache<CollectionContents> favoritesContentsCache;
        private readonly IInMemoryDataCache<Collection> favoriteCollectionCache;
        private readonly IEntityTypeProcessorService entityTypeProcessorService;
        /// <summary>
        /// Shared outcome of locating the collection: later callers await it instead of repeating
        /// Initialize, and it is replaced when faulted or canceled so a later call tries again.
        /// </summary>
        private TaskCompletionSource<Guid?> favoriteInitialization;
        /// <summary>
        /// While true, ClearAssignments leaves the working fields loaded, so chained or nested
        /// calls share one loaded copy.
        /// </summary>
        private bool retainAssignments = false;
        /// <summary>
        /// Per-call working state filled by AssignValues; collectionId is the string form of
        /// collectionGuid and serves as the cache key, and ClearAssignments resets the first three
        /// fields but leaves collectionGuid.
        /// </summary>
        private Collection collection;
        private CollectionContents contents;
        private string collectionId;
        private Guid collectionGuid;

        public FavoritesService(
            IFavoritesServiceClient favoritesServiceClient,
            IInMemoryDataCache<CollectionContents> favoriteCache,
            IInMemoryDataCache<Collection> favoriteCollectionCache,
            IEntityTypeProcessorService entityTypeProcessorService)
        {
            this.favoritesServiceClient = favoritesServiceClient;
            favoritesContentsCache = favoriteCache;
            this.favoriteCollectionCache = favoriteCollectionCache;
            this.entityTypeProcessorService = entityTypeProcessorService;

            // Both caches expire entries after 30 minutes.
            favoritesContentsCache.Expiration = this.favoriteCollectionCache.Expiration = TimeSpan.FromMinutes(30);
        }

        public async Task UpsertFavorite<T>(T model, Guid? shareId = null)
            where T : ModelBase
        {
            // Keeps the loaded state across the nested RemoveFavorite and AddFavorite calls; the
            // finally block restores the flag and clears the state even if a step throws.
            retainAssignments = true;
            try
            {
                await AssignValues(false);
                // An existing entry is removed first so that the re-add carries the new shareId;
                // an item stored with share A and upserted with share B ends with a single entry
                // holding B.
                if (contents.Any(i => i.Guid == model.Guid))
                {
                    await RemoveFavorite(model.Guid);
                }
                
                await AddFavorite(model, shareId);
            }
            finally
            {
                retainAssignments = false;
                ClearAssignments();
            }
        }      
        
        public async Task AddFavorite<T>(T model, Guid? shareId = null)
            where T : ModelBase
        {
            await AssignValues(false);

            // A null collection here means AssignValues logged and swallowed a load failure, so
            // the add fails with a generic exception.
            if (collection != null)
            {
                var newItem = new CollectionItem
                {
                    Id = model.Guid,
                    EntityType = entityTypeProcessorService.GetEntityTypeByModel(model),
                    ShareId = shareId
                };

                // Items may be null on a fresh collection; copying into a list lets the new item
                // be appended before Items is reassigned.
                var items = (collection?.Items?.ToList() ?? new List<CollectionItem>());

                // Adding an id that is already present does nothing: no server call, and neither
                // cache changes.
                if (items.All(i => i.Id != newItem.Id))
                {
                    items.Add(newItem);
                    collection.Items = items;

                    // The caches are written only after the server update returns.
                    collection.LastModifiedDate = SyncTime.UtcNow;
                    await favoritesServiceClient.Update(collection);
                    favoriteCollectionCache.Store(collectionId, collection);
                    
                    contents.Add(model);
                    favoritesContentsCache.Store(collectionId, contents);
                }
            }
            else
            {
                throw new Exception("Error adding a favorite.");
            }

            ClearAssignments();
        }

        public async Task RemoveFavorite(Guid id)
        {
            await AssignValues(false);
            
            if (collection != null)
            {
                // An id that is not in the collection changes nothing and sends no update.
                var items = collection.Items.ToList();
                var itemToRemove = items.FirstOrDefault(i => i.Id == id);
                
                if (itemToRemove != null)
                {
                    items.Remove(itemToRemove);
                    collection.Items = items;
                    
                    collection.LastModifiedDate = SyncTime.UtcNow;
                    await favoritesServiceClient.Update(collection);
                    favoriteCollectionCache.Store(collectionId.ToString(), collection);

                    // Contents may be unloaded if AssignValues logged a failure, so they are
                    // loaded again before the matching model is dropped.
                    await AssignContents(false);

                    if (contents != null)
                    {
                        var item =
                            contents.FirstOrDefault(i =>
                                i.Guid == id);

                        contents.Remove(item);
                        favoritesContentsCache.Store(collectionId.ToString(), contents);
                    }
                    else { throw new Exception("Error removing a favorite."); }
                }
            }
            else { throw new Exception("Error removing a favorite."); }

            ClearAssignments();
        }

        public async Task<IEnumerable<FavoriteableItem<Event>>> GetFavoriteableEvents(bool forceRefresh = false)
        {
            await AssignValues(forceRefresh);

            // Only items that carry a ShareId are used for the lookup below; an event with no such
            // item gets a null ShareId.
            IEnumerable<CollectionItem> collection =
                this.collection?.Items?.Where(c => c.ShareId != null) ?? Enumerable.Empty<CollectionItem>();

            List<FavoriteableItem<Event>> list = new List<FavoriteableItem<Event>>();

            // Only the Event entries of the contents are returned, each marked as favorited.
            foreach (var favoriteEvent in contents.OfType<Event>())
            {
                list.Add(
                    new FavoriteableItem<Event>(favoriteEvent)
                    {
                        IsFavorited = true,
                        ShareId = collection.FirstOrDefault(e => e.Id == favoriteEvent.Guid)?.ShareId
                    }
                );
            }

            ClearAssignments();

            return list;
        }

        public async Task<CollectionContents> GetAllFavorites(bool forceRefresh = false)
        {
            // Contents are skipped because AssignContents itself calls this method; only the id
            // and the collection are needed here.
            await AssignValues(false, false);

            if (!forceRefresh)
            {
                // A cache hit returns without a server call, with ActivityFeedItem entries still
                // tagged with the collection guid.
                CollectionContents cachedContents = favoritesContentsCache.Retrieve(collectionId.ToString());

                if (cachedContents != null)
                {
                    AddFavoriteCollectionId(collectionGuid, cachedContents);
                    return cachedContents;
                }
            }

            // A forced refresh or a cache miss goes to the server; the client returns null on
            // failure, and that result is stored as is.
            CollectionContents result = await favoritesServiceClient.GetFullContents(collectionGuid);

            if (result != null)
            {
                AddFavoriteCollectionId(collectionGuid, result);
            }

            favoritesContentsCache.Store(collectionId.ToString(), result);

            ClearAssignments();
            return result;
        }

        public async Task<T> GetFavoritedItem<T>(Guid guid)
            where T : ModelBase
        {
            T result = default;

            await AssignValues(false);

            if (contents != null)
            {
                // The caller must ask for the item's actual type: a missing guid gives null, but
                // an item of another type makes the cast throw.
                result = (T) contents.FirstOrDefault(i =>
                    i?.Guid == guid);
            }

            ClearAssignments();
            return result;
        }

        /// <summary>
        /// Loads the fields in dependency order: id, then collection, then optionally contents.
        /// Exceptions are logged and swallowed, so callers have to check for null fields.
        /// </summary>
        private async Task AssignValues(bool forceRefresh = false, bool includeContents = true)
        {
            try
            {
                await AssignCollectionGuid();
                await AssignCollection();

                if (includeContents)
                {
                    await AssignContents(forceRefresh);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to assign favorite item.");
            }
        }

        private void ClearAssignments()
        {
            if (!retainAssignments)
            {
                collectionId = null;
                collection = null;
                contents = null;
            }
        }

        private async Task AssignContents(bool forceRefresh = false)
        {
            if (contents == null)
            {
                contents = favoritesContentsCache.Retrieve(collectionId);

                if (contents == null)
                {
                    // GetAllFavorites ends with ClearAssignments, so the flag is raised around the
                    // call to keep collectionId and collection from being wiped mid-load.
                    retainAssignments = true;
                    contents = await GetAllFavorites(forceRefresh);
                    retainAssignments = false;
                }
            }
        }

        private async Task AssignCollection()
        {
            if (collection == null)
            {
                collection = favoriteCollectionCache.Retrieve(collectionId);

                try
                {
                    // A cache miss falls back to the server; a server error is only logged, which
                    // leaves collection null.
                    if (collection == null)
                    {
                        collection = await favoritesServiceClient.Get(collectionGuid);
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, $"Failed to retrieve favorites collection '{collectionGuid}' from the server.");
                }
            }
        }

        private static void AddFavoriteCollectionId(Guid collectionId, CollectionContents contents)
        {
            foreach (var item in contents)
            {
                if (item is ActivityFeedItem feedItem)
                {
                    feedItem.FavoritesCollectionId = collectionId;
                }
            }
        }

        /// <summary>
        /// Uses the first collection the server returns, or creates one with a fresh guid when
        /// there are none, then seeds both caches and completes favoriteInitialization. Failures
        /// are logged and rethrown, and AssignCollectionGuid records them on the completion source.
        /// </summary>
        private async Task<Guid> Initialize()
        {
            var collections = await favoritesServiceClient.GetAll();

            Collection favoriteCollection;

            if (collections != null && collections.Any())
            {
                favoriteCollection = collections.FirstOrDefault();
            }
            else
            {
                favoriteCollection = new Collection
                {
                    Guid = Guid.NewGuid()
                };

                try
                {
                    await favoritesServiceClient.Create(favoriteCollection);
                }
                catch (Exception ex)
                {
                    this.Log().Error("Failed to create new Favorites collection: " + ex.Message + ": " + ex.StackTrace);
                    throw;
                }
            }

            CollectionContents favoriteContents;

            try
            {
                favoriteContents = await favoritesServiceClient.GetFullContents(favoriteCollection.Guid);
            }
            catch (Exception ex)
            {
                this.Log().Error("Failed to retrieve full contents of Favorites: " + ex.Message + ": " + ex.StackTrace);
                throw;
            }

            favoriteCollectionCache.Store(favoriteCollection.GuidKey, favoriteCollection);
            favoritesContentsCache.Store(favoriteCollection.GuidKey, favoriteContents);

            favoriteInitialization.SetResult(favoriteCollection.Guid);

            return favoriteCollection.Guid;
        }

        private async Task AssignCollectionGuid()
        {
            // Runs only when no id is loaded; since ClearAssignments resets the id, repeat calls
            // mostly just await the finished completion source.
            if (collectionId == null || collectionId.Length == 0)
            {
                try
                {
                    Guid? guid;

                    if (favoriteInitialization == null || favoriteInitialization.Task.IsFaulted || favoriteInitialization.Task.IsCanceled)
                    {
                        favoriteInitialization = new TaskCompletionSource<Guid?>();

                        try
                        {
                            guid = await Initialize();
                        }
                        catch (Exception ex)
                        {
                            favoriteInitialization.SetException(ex);
                            throw;
                        }
                    }
                    else
                    {
                        guid = await favoriteInitialization.Task;
                    }

                    if (guid != null)
                    {
                        this.collectionId = guid.Value.ToString();
                        this.collectionGuid = guid.Value;
                    }
                }
                catch (Exception)
                {
                    // Every failure becomes one generic exception, which AssignValues then logs
                    // and swallows.
                    throw new Exception("Unable to get Collection Guid");
                }
            }
        }
    }
}
