/*
 * Talks to the remote collections endpoint over HTTP and also serves as a synchronization source
 * for Collection models. Each request method catches its own exceptions, logs a warning unless the
 * failure is a network exception, and then returns an empty list, null or nothing, so callers see
 * failure only as a missing result. Before creating or updating, items with Event or CommunityItem
 * entity types are stripped from the collection and reported as an error. The synchronization
 * members map onto the request methods, and storing a model can also pull the server copy back
 * into the local repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.Collections
{
    public class CollectionServiceClient : ServiceClientBase, 
        ICollectionServiceClient, 
        ISynchronizableSource<Collection>,
        IEnableLogger
    {
        /// <summary>
        /// Default route segment; HandleInvalidCollectionItems filters items only while
        /// controllerName still equals this value.
        /// </summary>
        private const string CollectionControllerName = "collections";
        private const string ContentsName = "contents";
        private readonly ICollectionRepository collectionRepository;

        private bool showDebugInfo;

        /// <summary>
        /// Protected and mutable so a subclass can target another route; doing so also turns off
        /// the invalid-item filtering.
        /// </summary>
        protected string controllerName = CollectionControllerName;

        public CollectionServiceClient(ICollectionRepository collectionRepository,
                                       HttpClient httpClient,
                                       IAuthStateService authService)
            : base(httpClient, authService)
        {
            this.collectionRepository = collectionRepository;
        }

        /// <summary>
        /// Reports the same sync type that CollectionService passes to the synchronizer for
        /// collections.
        /// </summary>
        public SyncType SyncType => SyncType.CVC;

        public async Task<IEnumerable<Collection>> GetAll(DateTime? receivedAfter = null, bool includeDeleted = true, bool skipRidePositionData = false, CancellationTokenSource tokenSource = null)
        {
            var collections = new List<Collection>();
            // receivedAfter and includeDeleted become the query string, so by default deleted
            // collections are requested too.
            var query = CreateQueryString(receivedAfter, includeDeleted);

            try
            {
                using (var httpResponse = await MakeGetRequest(controllerName, tokenSource, query))
                {
                    // A non-success status throws here and is handled by the catch below, leaving
                    // the result empty.
                    httpResponse.EnsureSuccessStatusCode();
                    if (HasContent(httpResponse))
                    {
                        var collectionDtos = await httpResponse.DeserializeResponse<List<CollectionDto>>();
                        if (!Is.NullOrEmpty(collectionDtos))
                        {
                            collections = collectionDtos.Select(dto => dto.ToCollection()).ToList();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, $"Failed to retrieve collections from service: {ex.Message}");
                }
            }

            // The result is never null: any failure or empty payload gives an empty list.
            return Is.NullOrEmpty(collections) ? new List<Collection>() : collections;
        }

        public async Task<Collection> Get(Guid guid, CancellationTokenSource tokenSource = null)
        {
            try
            {
                using (var httpResponse = await MakeGetRequest($"{controllerName}/{guid}", tokenSource))
                {
                    httpResponse.EnsureSuccessStatusCode();
                    if (HasContent(httpResponse))
                    {
                        var collectionDto = await httpResponse.DeserializeResponse<CollectionDto>();
                        if (collectionDto != null)
                        {
                            return collectionDto.ToCollection();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, $"Failed to retrieve collection '{guid}' from service: {ex.Message}");
                }
            }

            // Null covers a failed request, a non-success status, an empty body and a body that
            // deserializes to null.
            return null;
        }

        public async Task<CollectionContents> GetCollectionContent(Guid id, CancellationTokenSource tokenSource = null)
        {
            try
            {
                // Requests the contents sub-resource of the collection, with no query string.
                using (var httpResponse = 
                    await MakeGetRequest($"{controllerName}/{id.ToString()}/{ContentsName}", 
                                         tokenSource,
                                         null,
                                         true))
                {
                    httpResponse.EnsureSuccessStatusCode();
                    if (HasContent(httpResponse))
                    {
                        var dto = await httpResponse.DeserializeResponse<CollectionContentsDto>();
                        if (dto != null)
                        {
                            return dto.ToCollectionContents();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, $"Failed to retrieve collection '{id}' content from service: {ex.Message}");
                }
            }

            return null;
        }

        public async Task Create(Collection collection, CancellationTokenSource tokenSource = null)
        {
            if (collection == null)
                return;

            // Runs before the DTO is built, so it changes the caller's collection as well as the
            // request body.
            this.HandleInvalidCollectionItems(collection);

            try
            {
                var collectionDto = new CollectionDto(collection);
                using (var resp = await MakePostRequest(controllerName, 
                                                        collectionDto, 
                                                        tokenSource))
                {
                    // Errors are only logged; the caller cannot tell whether the post succeeded.
                    resp.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    this.Log().Warn(ex, $"Failed to post collection '{collection.Guid}' to service: {ex.Message}");
                }
            }
        }

        public async Task Update(Collection collection, CancellationTokenSource tokenSource = null)
        {
            if (collection == null)
                return;

            this.HandleInvalidCollectionItems(collection);

            try
            {
                // The update is a PUT to the collection's own route, built from the same DTO shape
                // as create.
                var collectionDto = new CollectionDto(collection);
                using (var resp = 
                    await MakePutRequest($"{controllerName}/{collection.Guid}", 
                                         collectionDto, 
                                         tokenSource))
                {
                    resp.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Warn($"Failed to update event collection '{collection.Guid}'.  {e.Message}");
                }
            }
        }

        public async Task Delete(Collection collection, CancellationTokenSource tokenSource = null)
        {
            if (collection == null)
                return;

            try
            {
                // Deletes by the collection's Guid; like the other calls, a failure is only
                // logged.
                using (var resp = 
                    await MakeDeleteRequest($"{controllerName}/{collection.Guid}", 
                                            tokenSource))
                {
                    resp.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Warn($"Failed to delete event collection '{collection.Guid}'.  {e.Message}");
                }
            }
        }

        public async Task DeleteModel(Collection model)
        {
            await this.Delete(model);
        }

        /// <summary>
        /// summaryDataOnly is accepted for the synchronizer interface but not used; the call is a
        /// plain Get.
        /// </summary>
        public async Task<Collection> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await this.Get(id);
        }

        public async Task<IEnumerable<Collection>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // Only receivedAfter is passed on, so deleted collections are included in
            // synchronization results.
            return await this.GetAll(receivedAfter);
        }

        public virtual async Task StoreModel(Collection model)
        {
            try
            {
                // Update swallows its own errors, so the steps below run even if the PUT failed.
                await this.Update(model);

                // When the local model has no snapshots, the server copy is fetched, passed with
                // the model to MobileOnlyPropertyApplier, and then upserted into the local
                // repository.
                if (model.Snapshots == null)
                {
                    var collection = await this.Get(model.Guid);
                    if (collection != null)
                    {
                        MobileOnlyPropertyApplier.ApplyMobileOnlyProperties(model, collection);
                        await this.collectionRepository.Upsert(collection);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Failed to store collection '{model.Guid}' model to repository: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes items whose EntityType is Event or CommunityItem and logs them as one error; for
        /// example a collection with three items, one of them an Event, ends with two items and a
        /// log listing one invalid item.
        /// </summary>
        protected void HandleInvalidCollectionItems(Collection collection)
        {
            if (this.controllerName != CollectionControllerName)
            {
                return;
            }

            if (collection?.Items == null)
            {
                return;
            }

            // A copied list is edited while the filtered invalidItems list is iterated, so removal
            // never modifies the sequence being enumerated.
            var itemsToRemove = collection.Items.ToList();
            var invalidItems = itemsToRemove.Where(a =>
                                               a.EntityType == EntityType.Event ||
                                               a.EntityType == EntityType.CommunityItem).ToList();
            if (invalidItems.Any())
            {
                var builder = new System.Text.StringBuilder();
                builder.AppendLine("ERROR: One or more invalid Items found in Collection due to an invalid EntityType value - Item of type Event is not allowed.");
                builder.AppendLine($" Collection.Id='{collection.Guid}' .EntityType='{collection.EntityType}'.  Invalid Items ({invalidItems.Count}):");
                foreach (var item in invalidItems)
                {
                    // Record all items to be removed from the collection.
                    builder.AppendLine($"  CollectionItem.Id='{item.Id}' .EntityType='{item.EntityType}' .OwnerRiderId='{item.OwnerRiderId}' .ShareId='{item.ShareId}'");

                    itemsToRemove.Remove(item);
                }

                // The exception is only logged, not thrown, so Create and Update still send the
                // cleaned collection.
                this.Log().Error(new ArgumentOutOfRangeException("Item.EntityType", builder.ToString()));
                collection.Items = itemsToRemove;
            }
        }
    }
}
