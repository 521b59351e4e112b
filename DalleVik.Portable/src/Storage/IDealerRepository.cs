/*
 * Dealer repository with lookups by id, by nearness to a given location or to me, and a split into
 * preferred and nearby dealers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IDealerRepository : IRepository<Dealer>, IWipeable
    {
        IEnumerable<Dealer> AllDealers { get; }

        /// <summary>
        /// Returns a named tuple. location and productLineCode are optional, and nearbyDealerCount
        /// defaults to ten, the same default count used by the nearest-dealer lookups.
        /// </summary>
        Task<(IEnumerable<Dealer> preferredDealers, IEnumerable<Dealer> nearbyDealers)> GetPreferredAndNearbyDealers(
            IEnumerable<string> preferredDealerIds, 
            ILatLon location = null, 
            int nearbyDealerCount = 10,
            VehicleClassCode? productLineCode = null);
        IEnumerable<Dealer> ReturnSkuDealers(IEnumerable<Dealer> allDealers);
        Task<Dealer> GetById(string dealerId);
        Task<IEnumerable<Dealer>> GetByIds(IEnumerable<string> dealerIds);

        Task<IEnumerable<Dealer>> GetNearestToLocation(ILatLon location, int count = 10, VehicleClassCode? productLineCode = null);

        Task<IEnumerable<Dealer>> GetNearestToMe(int count = 10, VehicleClassCode? productLineCode = null);
    }
}
