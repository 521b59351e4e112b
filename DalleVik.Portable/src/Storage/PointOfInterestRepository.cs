/*
 * Point-of-interest repository that adds one query: up to count items ordered by GeoCoordinate,
 * loaded through the base GetAll.
 */
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public class PointOfInterestRepository : Repository<PointOfInterest>
    {

        public PointOfInterestRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<PointOfInterest> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        public async Task<System.Collections.Generic.IEnumerable<PointOfInterest>> GetNearest(int count = 50)
        {
            var all = await GetAll(false);
            // Sorts every item in memory by however GeoCoordinate compares; Take returns fewer
            // than count when fewer exist.
            return all.OrderBy(d => d.GeoCoordinate).Take(count);
        }
    }
}
