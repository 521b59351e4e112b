/*
 * Manages locally stored collections and resolves their items into entities: reads, writes and
 * deletes pass straight to the collection repository, synchronization goes through the
 * synchronizer with SyncType.CVC, and remote contents come from the collection service client. For
 * per-item work, each item's EntityType selects the first entity service with the same type, and
 * items that find no service or whose lookup throws are skipped, so bounds and entity lists cover
 * only what could be resolved. Adding models builds new items from each model's Guid and derived
 * entity type and merges them into the existing list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.Collections
{
    public class CollectionService : ICollectionService, IEnableLogger
    {
        private readonly ICollectionRepository collectionRepository;
        private readonly ISynchronizer synchronizer;
        /// <summary>
        /// Searched per item by EntityType; when several services share a type, the first in
        /// enumeration order wins.
        /// </summary>
        private readonly IEnumerable<IEntityService> entityServices;
        private readonly IEntityTypeProcessorService entityTypeProcessorService;
        private readonly ICollectionServiceClient collectionServiceClient;

        private bool showDebugInfo;

        public CollectionService(ICollectionRepository collectionRepository,
                                 ISynchronizer synchronizer,
                                 IEnumerable<IEntityService> entityServices,
                                 IEntityTypeProcessorService entityTypeProcessorService,
                                 ICollectionServiceClient collectionServiceClient)
        {
            this.collectionRepository = collectionRepository;
            this.synchronizer = synchronizer;
            this.entityServices = entityServices;
            this.entityTypeProcessorService = entityTypeProcessorService;
            this.collectionServiceClient = collectionServiceClient;
        }

        public async Task<IEnumerable<Collection>> GetCollections()
        {
            IEnumerable<Collection> collections = await this.collectionRepository.GetAll();

            // Only collections with at least one snapshot and at least one item are listed; a null
            // repository result becomes an empty list.
            collections = collections?.Where(x => x.Snapshots?.Any() == true && x.Items?.Any() == true);

            return collections ?? new List<Collection>();
        }

        public async Task<Collection> GetCollection(Guid id)
        {
            try
            {
                // The repository is keyed by the Guid's string form; any exception is swallowed
                // and reported as null.
                return await this.collectionRepository.Get(id.ToString());
            }
            catch
            {
                return null;
            }
        }

        public async Task DeleteCollection(Collection collection)
        {
            if (collection == null)
                return;

            // Deletion is keyed by the collection's GuidKey rather than its Guid.
            await this.collectionRepository.Delete(collection.GuidKey);
        }

        public async Task UpsertCollection(Collection collection, bool setLastModifiedDate = true)
        {
            if (collection == null)
                return;

            await this.collectionRepository.Upsert(collection, setLastModifiedDate: setLastModifiedDate);
        }

        public async Task CreateCollection(Collection collection)
        {
            if (collection == null)
                return;

            await this.collectionRepository.Create(collection);
        }

        public async Task SynchronizeCollection(Guid id)
        {
            // Synchronizes one collection by id; the overload below without an id synchronizes all
            // collections of this type.
            await this.synchronizer.Synchronize<Collection>(id, SyncType.CVC);
        }

        public async Task SynchronizeCollections()
        {
            await this.synchronizer.Synchronize<Collection>(SyncType.CVC);
        }

        public async Task<Bounds> GetBounds(Collection collection)
        {
            if (collection == null)
                return null;

            List<Bounds> boundsList = new List<Bounds>();

            foreach (CollectionItem collectionItem in collection.Items ?? Enumerable.Empty<CollectionItem>())
            {
                IEntityService service = this.entityServices.FirstOrDefault(service => service.EntityType == collectionItem.EntityType);
                try
                {
                    if (service != null)
                    {
                        // A null bounds result is skipped, as are failures, which are logged at
                        // debug level in the catch below.
                        Bounds entityBounds = await service.GetBounds(collectionItem.Id);
                        if (entityBounds != null)
                        {
                            boundsList.Add(entityBounds);
                        }
                    }
                }
                catch
                {
                    this.Log().Debug($"Failed to retrieve collection entity bounds for collection item '{collectionItem?.Id}'.");
                }
            }

            // Bounds is built from whatever was gathered, which is an empty list when no item
            // resolved.
            return new Bounds(boundsList);
        }

        public async Task<IEnumerable<ModelBase>> GetCollectionEntities(Collection collection)
        {
            // A missing collection or item list yields an empty list rather than null.
            if (collection == null || collection.Items == null)
                return new List<ModelWithLocation>();

            List<ModelBase> entityList = new List<ModelBase>();

            foreach (CollectionItem collectionItem in collection.Items)
            {
                IEntityService service = this.entityServices.FirstOrDefault(service => service.EntityType == collectionItem.EntityType);

                if (service != null)
                {
                    try
                    {
                        ModelBase entity = await service.GetEntity(collectionItem.Id);
                        if (entity != null)
                        {
                            entityList.Add(entity);
                        }
                    }
                    catch
                    {
                        this.Log().Debug($"Failed to retrieve Collection '{collection.Guid}' entity for collection item '{collectionItem?.Id}'.");
                    }
                }
            }

            return entityList;
        }

        public async Task<CollectionContents> GetCollectionContent(Collection collectionModel)
        {
            if (collectionModel == null)
            {
                return new CollectionContents();
            }

            // A null result from the client, as it returns after a failed request, becomes an
            // empty CollectionContents.
            var result = await this.collectionServiceClient.GetCollectionContent(collectionModel.Guid);

            return result ?? new CollectionContents();
        }

        public Collection AddModelsToCollection(Collection collection, IEnumerable<ModelBase> collectionItemModels)
        {
            if (collection == null)
                return null;

            if (collectionItemModels != null && collectionItemModels.Any())
            {
                List<CollectionItem> newCollectionItems = new List<CollectionItem>();

                foreach (var model in collectionItemModels)
                {
                    // Null models are skipped rather than producing an item.
                    if (model == null)
                        continue;

                    CollectionItem collectionItem = new CollectionItem
                    {
                        EntityType = this.entityTypeProcessorService.GetEntityTypeByModel(model),
                        Id = model.Guid
                    };

                    newCollectionItems.Add(collectionItem);
                }

                if (collection.Items != null)
                {
                    var allCollectionItems = collection.Items.Concat(newCollectionItems);
                    // Existing and new items are grouped by Id and the first of each group kept,
                    // so existing items win over new ones with the same Id; for example existing
                    // A, B plus new B, C gives A, the original B, and C. Items is left as a
                    // deferred LINQ query rather than a materialized list.
                    collection.Items = allCollectionItems.GroupBy(x => new NewEqualityComparableTuple<Guid>(x.Id)).Select(g => g.FirstOrDefault());
                }
                else
                {
                    // With no existing items the new ones are assigned as built, without the Id
                    // grouping step.
                    collection.Items = newCollectionItems;
                }
            }

            return collection;
        }
    }
}
