/*
 * Manages the user's shares: it creates them, reusing a stored share whose items match, and
 * updates, deletes and reads them through the local share repository plus the synchronizer. It
 * also fetches content that other users shared. Creation flows from the request to a repository
 * lookup, then to the share client, the repository and the native share sheet. If the server
 * reports missing content, the shared items are synchronized and creation is tried once more.
 * Shared content is fetched per item by entity type and kept in an in-memory cache keyed by item
 * id, so repeated lookups skip the network.
 */
namespace DalleVik.Portable.Services.Share
{
    using Models;
    using DalleVik.Portable.Synchronizer2;
    using Extensions;
    using Models.V2;
    using Storage;
    using Storage.V2;
    using Splat;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ExternalShareService : IExternalShareService, IEnableLogger
    {
        public static readonly string Channel = "App";
        public static readonly string Sharingv1 = "Sharingv1";

        /// <summary>
        /// Built once, when the type is first used, from the app version and client id in
        /// AppConfig.
        /// </summary>
        public static readonly List<string> StandardTags = new List<string>
        {
            $"AppVersion_{AppConfig.Version}",
            $"ExternalLogClientId_{AppConfig.ExternalLogClientId}"
        };

        private readonly IShareServiceClient shareServiceClient;
        private readonly ShareRepository shareRepository;
        private readonly INativeShareService nativeShareService;
        private readonly ISynchronizer synchronizer;
        /// <summary>
        /// Keyed by the shared item's Guid as a string. Both model-fetching methods read and fill
        /// it, so an item seen by either is reused by the other.
        /// </summary>
        private readonly IInMemoryDataCache<IShareableModel> localCache;
        private readonly ICommunityServiceClient communityServiceClient;

        public ExternalShareService(IShareServiceClient shareServiceClient, ShareRepository shareRepository, INativeShareService nativeShareService, ISynchronizer synchronizer, IInMemoryDataCache<IShareableModel> localDataCache, ICommunityServiceClient communityServiceClient)
        {
            this.shareServiceClient = shareServiceClient;
            this.shareRepository = shareRepository;
            this.nativeShareService = nativeShareService;
            this.synchronizer = synchronizer;
            this.localCache = localDataCache;
            this.communityServiceClient = communityServiceClient;
        }

        /// <summary>
        /// A null url is ignored without a sheet being opened; an empty url is still passed on.
        /// </summary>
        public void Share(string title, string url)
        {
            if (url == null)
            {
                return;
            }

            nativeShareService.Share(url, title);
        }

        /// <summary>
        /// Returns null for a null or empty item list. It also swallows any exception from
        /// creation, including the network errors that the request overload rethrows, so callers
        /// only ever see null on failure.
        /// </summary>
        public async Task<Models.Share> Create(string title, params ShareItem[] shareItems)
        {
            if (shareItems == null || !shareItems.Any())
            {
                return null;
            }

            var shareRequest = new ShareRequest()
            {
                Title = title,
                SharedItems = shareItems
            };
            try
            {
                return await Create(shareRequest);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the params overload, exceptions from creation reach the caller here.
        /// </summary>
        public async Task<Models.Share> Create(IShareableModel model)
        {
            var shareRequest = model.ToShareRequest();
            return await Create(shareRequest);
        }

        /// <summary>
        /// Items are compared in order with ShareItemEqualityComparer. A request for [A, B] matches
        /// a stored share of [A, B] but not [B, A], so reordered items create a new share. A match
        /// reopens the native sheet without any server call.
        /// </summary>
        public async Task<Models.Share> Create(ShareRequest request)
        {
            var shares = await shareRepository.GetAll();
            var existingShare = shares.FirstOrDefault(s => request.SharedItems.SequenceEqual(s.Items, new ShareItemEqualityComparer()));

            if (existingShare != null)
            {
                nativeShareService.Share(existingShare);
                return existingShare;
            }

            // Passing true allows exactly one sync-and-retry round if the server lacks the
            // content.
            return await CreateShareAndSyncRetryIfFailed(request, true);
        }

        /// <summary>
        /// Only the IsActive flag is copied from the argument onto the stored copy, and the stored
        /// copy, not the argument, is what gets synchronized. Any other changed fields on the
        /// argument are dropped.
        /// </summary>
        public async Task Update(Models.Share share)
        {
            if (share == null)
            {
                return;
            }

            var localShare = await shareRepository.Get(share.GuidKey);
            if (localShare != null)
            {
                localShare.IsActive = share.IsActive;
            }

            await synchronizer.Synchronize(localShare);
        }

        public async Task Delete(Models.Share share)
        {
            if (share == null)
            {
                return;
            }

            // The local record is removed by its string key, then synchronization runs for the
            // same share by Guid.
            await shareRepository.Delete(share.GuidKey, true);
            await synchronizer.Synchronize<Models.Share>(share.Guid);
        }

        /// <summary>
        /// With forceUpdate, that single share is synchronized before the local read. Otherwise the
        /// result is whatever the repository holds, which can be null.
        /// </summary>
        public async Task<Models.Share> Get(Guid shareId, bool forceUpdate = false)
        {
            if (forceUpdate)
            {
                await synchronizer.Synchronize<Models.Share>(shareId);
            }

            return await shareRepository.Get(shareId.ToString());
        }

        /// <summary>
        /// Same local-read rule as Get, but forceUpdate synchronizes every share first.
        /// </summary>
        public async Task<IEnumerable<Models.Share>> GetAll(bool forceUpdate = false)
        {
            if (forceUpdate)
            {
                await synchronizer.Synchronize<Models.Share>();
            }

            return await shareRepository.GetAll();
        }

        /// <summary>
        /// Goes straight to the share client, with no local storage or caching.
        /// </summary>
        public async Task<Models.Share> GetExternalShare(Guid id)
        {
            return await shareServiceClient.Get(id);
        }

        /// <summary>
        /// A null list yields null, not an empty list. Null entries are skipped, and items whose
        /// lookup returns null are left out, so the result can be shorter than the input. Only
        /// non-null models are cached, so a failed lookup is retried next time.
        /// </summary>
        public async Task<IEnumerable<IShareableModel>> GetExternalShareModels(Guid shareId, IEnumerable<ShareItem> shareItems)
        {
            if (shareItems == null)
            {
                return null;
            }

            var shareableModels = new List<IShareableModel>();

            foreach (var shareItem in shareItems)
            {
                if (shareItem == null)
                {
                    continue;
                }

                var model = GetFromCache(shareItem.Id);
                if (model == null)
                {
                    model = await GetExternalShareItem(shareId, shareItem.Id, shareItem.Type);
                    AddToCache(shareItem.Id, model);
                }

                if (model != null)
                {
                    shareableModels.Add(model);
                }
            }

            return shareableModels;
        }


        /// <summary>
        /// Works like GetExternalShareModels but passes collectionId so items are fetched within
        /// that collection. The cache key is the item id alone, so the same item reached through
        /// different shares or collections shares one cache entry.
        /// </summary>
        public async Task<IEnumerable<IShareableModel>> GetExternalShareCollectionModels(Guid shareId, Guid collectionId, IEnumerable<CollectionItem> sharedCollectionItems)
        {
            if (sharedCollectionItems == null)
            {
                return null;
            }

            var shareableModels = new List<IShareableModel>();

            foreach (var item in sharedCollectionItems)
            {
                if (item == null)
                {
                    continue;
                }

                var model = GetFromCache(item.Id);
                if (model == null)
                {
                    model = await GetExternalShareItem(shareId, item.Id, item.EntityType, collectionId);
                    AddToCache(item.Id, model);
                }

                if (model != null)
                {
                    shareableModels.Add(model);
                }
            }

            return shareableModels;
        }

        public async Task<IEnumerable<IShareableModel>> GetExternalShareEventContent(Guid shareId, Guid eventId)
        {
            return await shareServiceClient.GetExternalShareEventContent(shareId, eventId);
        }

        /// <summary>
        /// A null list returns an empty array without calling the server.
        /// </summary>
        public async Task<IEnumerable<ShareItemCopy>> SaveExternalShareModels(Guid shareId, IEnumerable<ShareItem> shareItems)
        {
            if (shareItems == null)
            {
                return new ShareItemCopy[0];
            }

            return await shareServiceClient.CopyShareItemsToMyAccount(shareId, shareItems);
        }

        /// <summary>
        /// Collection and Event lookups ignore collectionId, and community items come from the
        /// community client, ignoring shareId. An entity type without a case returns null. When no
        /// collectionId is given it is Guid.Empty.
        /// </summary>
        private async Task<IShareableModel> GetExternalShareItem(Guid shareId, Guid itemId, EntityType itemType, Guid collectionId = default)
        {
            IShareableModel model = null;
            switch (itemType)
            {
                case EntityType.Collection:
                    model = await shareServiceClient.GetExternalShareCollection(shareId, itemId);
                    break;
                case EntityType.Geofence:
                    model = await shareServiceClient.GetExternalShareGeofence(shareId, itemId, collectionId);
                    break;
                case EntityType.PlannedRide:
                    model = await shareServiceClient.GetExternalSharePlannedRide(shareId, itemId, collectionId);
                    break;
                case EntityType.TrackedRide:
                    model = await shareServiceClient.GetExternalShareRide(shareId, itemId, collectionId);
                    break;
                case EntityType.Waypoint:
                    model = await shareServiceClient.GetExternalShareWaypoint(shareId, itemId, collectionId);
                    break;
                case EntityType.Event:
                    model = await shareServiceClient.GetExternalShareEvent(shareId, itemId);
                    break;
				case EntityType.CommunityItem:
                    model = await communityServiceClient.Get(itemId);
					break;
            }

            return model;
        }

        /// <summary>
        /// Trace: the first call runs with retry true. If the server says the content does not
        /// exist, Sync pushes the shared items and a second attempt runs with retry false. Any
        /// exception in that second attempt is rethrown and escapes this catch block. With retry
        /// true and an error that is neither missing content nor a network error, the method
        /// returns null.
        /// </summary>
        private async Task<Models.Share> CreateShareAndSyncRetryIfFailed(ShareRequest shareRequest, bool retry)
        {
            if (shareRequest == null)
            {
                return null;
            }

            Models.Share share = null;
            try
            {
                share = await shareServiceClient.Create(shareRequest);

                // Stored locally before the sheet opens, so a later Create with the same items
                // finds and reuses it.
                await shareRepository.Upsert(share, false);
                nativeShareService.Share(share);

                return share;
            }
            catch (Exception exception)
            {
                if (exception.ContentDoesNotExistOnServer())
                {
                    if (retry)
                    {
                        await Sync(shareRequest);
                        share = await CreateShareAndSyncRetryIfFailed(shareRequest, false);
                    }
                }
                // The first attempt rethrows only network errors; the retry attempt rethrows
                // everything.
                if (!retry || exception.IsNetworkException())
                {
                    throw exception;
                }

                return share;
            }
        }

        /// <summary>
        /// Only the six listed entity types are synchronized. CommunityItem and any other type are
        /// skipped, so a retry cannot help those items.
        /// </summary>
        private async Task Sync(ShareRequest request)
        {
            foreach (ShareItem item in request.SharedItems)
            {
                switch (item.Type)
                {
                    case EntityType.Event:
                        await synchronizer.Synchronize<Event>(item.Id).ConfigureAwait(false);
                        break;

                    case EntityType.Collection:
                        await synchronizer.Synchronize<Collection>(item.Id).ConfigureAwait(false);
                        break;

                    case EntityType.Geofence:
                        await synchronizer.Synchronize<Geofence>(item.Id).ConfigureAwait(false);
                        break;

                    case EntityType.PlannedRide:
                        await synchronizer.Synchronize<Models.PlannedRide>(item.Id).ConfigureAwait(false);
                        break;

                    case EntityType.TrackedRide:
                        await synchronizer.Synchronize<RideRecording>(item.Id).ConfigureAwait(false);
                        break;

                    case EntityType.Waypoint:
                        await synchronizer.Synchronize<Waypoint>(item.Id).ConfigureAwait(false);
                        break;
                }
            }
        }
        /// <summary>
        /// Null models are not stored. A cache failure is logged as a warning and ignored, so it
        /// never fails the fetch.
        /// </summary>
        private void AddToCache(Guid id, IShareableModel model)
        {
            if (model == null)
            {
                return;
            }

            try
            {
                localCache.Store(id.ToString(), model);
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to store shared item in cache.");
            }
        }

        /// <summary>
        /// A retrieval error is logged and treated as a miss, which leads the caller to fetch from
        /// the server.
        /// </summary>
        private IShareableModel GetFromCache(Guid id)
        {
            try
            {
                return localCache.Retrieve(id.ToString());
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve shared item from cache.");
            }

            return null;
        }
    }
}
