/*
 * Serves dealer records from a local geo-indexed store, keeping the full list in memory after the
 * first load and narrowing it by distance, app SKU or product line. Public queries take the
 * inherited safeMutex and call GetAll to fill or reuse AllDealers. They then sort by distance,
 * either to a given point or to the user through DistanceToUserConverter and the location service.
 * ReturnSkuDealers and ReturnProductLineDealers are the two relevance filters, and a product line
 * code, when given, replaces the SKU filter. ConvertToModelIndex writes the Guid, Id and
 * coordinates that GetById and GetIndecies later query in the DealerIndex table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class DealerRepository : GeoIndexedLocalRepository<Dealer, DealerIndex>, IDealerRepository
    {
        /// <summary>
        /// Supplies the user's position to DistanceToUserConverter when no explicit location is
        /// passed.
        /// </summary>
        private readonly ILocationService locationService;
        /// <summary>
        /// Gives the current ride type that stands in for the ORV app SKU in ReturnSkuDealers.
        /// </summary>
        private readonly IRideTypeService rideTypeService;

        public DealerRepository(ILocationService locationService, IRideTypeService rideTypeService, ILocalBlobCache localBlobCache,
            IEventHub eventHub, IInMemoryDataCache<Dealer> inMemoryDataCache)
            : base(localBlobCache.Local, eventHub, inMemoryDataCache)
        {
            this.locationService = locationService;
            this.rideTypeService = rideTypeService;
        }

        /// <summary>
        /// Holds the result of the first load and is shared by every query here; only GetAll
        /// assigns it.
        /// </summary>
        public IEnumerable<Dealer> AllDealers { get; private set; }

        public override async Task<IEnumerable<Dealer>> GetAll(bool includeSoftDeleted = false)
        {
            // Reloads only while the cache is null or empty per IsNullOrEmpty, so
            // includeSoftDeleted only affects the call that fills AllDealers.
            if (AllDealers.IsNullOrEmpty())
            {
                AllDealers = await base.GetAll(includeSoftDeleted);
            }

            // A missing or empty list is logged as an error but still returned, so callers must
            // cope with null.
            if (AllDealers == null || AllDealers.Count() == 0)
            {
                var exception = new Exception("GetAll: DealerRepo is empty or corrupt");
                this.Log().Error(exception, exception.Message);
            }

            return AllDealers;
        }

        /// <summary>
        /// Both lists come back nearest first. The preferred list keeps every matching id
        /// regardless of SKU, product line or count, while the nearby list is filtered and capped.
        /// For example, with nearbyDealerCount 10 and 40 relevant dealers, it holds the ten
        /// closest.
        /// </summary>
        public async Task<(IEnumerable<Dealer> preferredDealers, IEnumerable<Dealer> nearbyDealers)> GetPreferredAndNearbyDealers(
            IEnumerable<string> preferredDealerIds, ILatLon location = null, int nearbyDealerCount = 10,
            VehicleClassCode? productLineCode = null)
        {
            IEnumerable<Dealer> allDealers = new List<Dealer>();

            var isLocked = false;
            try
            {
                isLocked = await safeMutex.WaitAsync();

                allDealers = await GetAll();
            }
            catch (Exception e)
            {
                this.Log().Warn("GetPreferredAndNearbyDealers exception: " + e.Message);
                // Any load failure gives two empty lists instead of throwing.
                return (new List<Dealer>(), new List<Dealer>());
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }

            if (allDealers == null)
            {
                return (new List<Dealer>(), new List<Dealer>());
            }

            // The mutex covers only the load; this sort and the filters below are deferred LINQ
            // queries that run when the caller enumerates the tuple, after Release.
            if (location != null)
            {
                allDealers = allDealers.OrderBy(d => d.GeoCoordinate.DistanceTo(location).Meters);
            }
            else
            {
                // Without a location, distance is measured to the user's position through the
                // converter, whose object result is cast to double.
                var distanceConverter = new DistanceToUserConverter(locationService);
                allDealers = allDealers.OrderBy(d =>
                    (double) distanceConverter.Convert(d.GeoCoordinate, typeof(double), null, CultureInfo.InvariantCulture));
            }

            // Taken from the sorted sequence before relevance filtering, so preferred dealers stay
            // in distance order and are not narrowed by SKU or count.
            var preferredDealers = allDealers.Where(d => preferredDealerIds.Contains(d.Id));

            // A product line code replaces the SKU filter rather than adding to it.
            if (!productLineCode.HasValue)
            {
                allDealers = ReturnSkuDealers(allDealers);
            }
            else
            {
                allDealers = ReturnProductLineDealers(allDealers, productLineCode);
            }

            allDealers = allDealers.Take(nearbyDealerCount);

            return (preferredDealers, allDealers);
        }

        /// <summary>
        /// Looks up the Guid for a dealer Id in DealerIndex and loads that record, using the first
        /// row if several match. An unknown id makes indexes[0] throw; that failure, like any
        /// other, is logged at debug level and returns null.
        /// </summary>
        public virtual async Task<Dealer> GetById(string dealerId)
        {
            var success = false;
            var dealer = new Dealer();

            var isLocked = false;
            try
            {
                isLocked = await safeMutex.WaitAsync();

                var query = "Select * from DealerIndex Where Id = ?;";
                var indexes = RawConnection.Query<DealerIndex>(query, dealerId);
                dealer = await Get(indexes[0].Guid);
                success = true;
            }
            catch (Exception e)
            {
                this.Log().Debug($"Failed to load dealerId {dealerId} with error {e.Message}");
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }

            return success ? dealer : null;
        }

        /// <summary>
        /// Resolves ids one at a time, each under its own GetById lock, keeping the order of
        /// dealerIds and dropping ids that come back null.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetByIds(IEnumerable<string> dealerIds)
        {
            var results = new List<Dealer>();
            foreach (var dealerId in dealerIds)
            {
                var dealer = await GetById(dealerId);

                if (dealer != null)
                {
                    results.Add(dealer);
                }
            }

            return results;
        }

        /// <summary>
        /// Filters by SKU or product line under the mutex, then sorts by straight distance to
        /// location and keeps the first count.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetNearestToLocation(ILatLon location, int count = 10, VehicleClassCode? productLineCode = null)
        {
            var allDealers = await GetAllRelevant(productLineCode: productLineCode);

            return allDealers.OrderBy(d => d.GeoCoordinate.DistanceTo(location).Meters).Take(count);
        }

        /// <summary>
        /// Same as GetNearestToLocation, but distance is measured to the user through
        /// DistanceToUserConverter.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetNearestToMe(int count = 10, VehicleClassCode? productLineCode = null)
        {
            var allDealers = await GetAllRelevant(productLineCode: productLineCode);

            var distanceConverter = new DistanceToUserConverter(locationService);
            return allDealers.OrderBy(d =>
                    (double)distanceConverter.Convert(d.GeoCoordinate, typeof(double), null, CultureInfo.InvariantCulture)).Take(count);
        }

        /// <summary>
        /// Builds the DealerIndex row that GetById matches on Id and GetIndecies matches on
        /// coordinates; Guid links back to the stored model.
        /// </summary>
        public override DealerIndex ConvertToModelIndex(Dealer model)
        {
            return new DealerIndex
            {
                Guid = model.GuidKey,
                Id = model.Id,
                Latitude = model.GeoCoordinate.Latitude,
                Longitude = model.GeoCoordinate.Longitude
            };
        }

        /// <summary>
        /// Narrows the base class's in-view results to the current SKU; failures are logged and
        /// give an empty list.
        /// </summary>
        public override async Task<IEnumerable<Dealer>> GetInView(Bounds visibleBounds)
        {
            try
            {
                var modelsInView = await base.GetInView(visibleBounds);
                return ReturnSkuDealers(modelsInView);
            }
            catch (Exception e)
            {
                this.Log().Warn("GetInView exception: " + e.Message);
                return new List<Dealer>();
            }
        }

        /// <summary>
        /// Comparisons are strict, so a dealer exactly on an edge is left out. With Top 10 and
        /// Bottom 5, latitudes 5 and 10 are both excluded. Parameters bind in the order Top,
        /// Bottom, Right, Left.
        /// </summary>
        public override IList<DealerIndex> GetIndecies(Bounds bounds)
        {
            var queryStr = "Select * from DealerIndex Where Latitude < " +
                "? And Latitude > ?" +
                " And Longitude < ? And Longitude > ?;";

            var results = RawConnection.Query<DealerIndex>(queryStr, bounds.Top, bounds.Bottom, bounds.Right, bounds.Left);

            return results;
        }

        public override Task<Dealer> GetModelFromIndex(DealerIndex index)
        {
            return Get(index.Guid);
        }

        public IEnumerable<Dealer> ReturnSkuDealers(IEnumerable<Dealer> allDealers)
        {
            var sku = AppConfig.AppSku;

            // Example: with AppConfig.AppSku ORV and a current ride type of NONE, the next check
            // restores ORV. The filter therefore runs with NONE only when AppConfig.AppSku itself
            // is NONE.
            if (sku == AppSku.ORV)
            {
                sku = rideTypeService.CurrentRideType;
            }

            if(sku == AppSku.NONE)
            {
                sku = AppConfig.AppSku;
            }

            return allDealers.Where(d => d.IsRelevantToSku(sku));
        }

        #region Utility
        /// <summary>
        /// Runs the load and relevance filter while holding the mutex, filtering all directly when
        /// it is passed instead of calling GetAll. Null lists and exceptions both produce an empty
        /// list.
        /// </summary>
        private async Task<IEnumerable<Dealer>> GetAllRelevant(IEnumerable<Dealer> all = null, VehicleClassCode? productLineCode = null)
        {
            var isLocked = false;
            try
            {
                isLocked = await safeMutex.WaitAsync();

                if (all == null)
                {
                    all = await GetAll();
                }

                if (all == null)
                {
                    this.Log().Warn("Unable to get Dealer list from blobcache");
                    return new List<Dealer>();
                }

                if (!productLineCode.HasValue)
                {
                    return ReturnSkuDealers(all);
                }

                return ReturnProductLineDealers(all, productLineCode);
            }
            catch (Exception e)
            {
                this.Log().Warn("GetAllRelevant exception: " + e.Message);
                return new List<Dealer>();
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }
        }

        /// <summary>
        /// Passes the nullable code straight to IsRelevantToProductLine; callers in this class
        /// reach it only when the code has a value.
        /// </summary>
        private IEnumerable<Dealer> ReturnProductLineDealers(IEnumerable<Dealer> dealers, VehicleClassCode? productLineCode)
        {
            return dealers.Where(d => d.IsRelevantToProductLine(productLineCode));
        }
        #endregion
    }
}
