using System;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Droid.LocalServices;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using XLabs.Platform.Services;
using Xunit;

namespace DalleVik.Tests.Portable.Map
{
    // The map's "points of interest" button: without a connection the search answers with the points kept on the device.
    public class PoiSearchTests
    {
        /// <summary>
        /// Every host is reported unreachable, so the search falls back to stored points. The event
        /// is never raised, so its accessors do nothing.
        /// </summary>
        class NoConnection : INetwork
        {
            public event Action<NetworkStatus> ReachabilityChanged { add { } remove { } }
            public Task<bool> IsReachable(string host, TimeSpan timeout) => Task.FromResult(false);
        }

        [Fact]
        public async Task Offline_the_search_returns_the_stored_points_inside_the_visible_area_and_refuses_too_large_an_area()
        {
            var repository = new PointOfInterestRepository(BlobCache.InMemory, null, null);
            await repository.Create(new PointOfInterest { Guid = Guid.NewGuid(), Name = "Fuel", GeoCoordinate = new GeoCoordinate(45.01, -93.01) });
            await repository.Create(new PointOfInterest { Guid = Guid.NewGuid(), Name = "Far away", GeoCoordinate = new GeoCoordinate(46.5, -93.0) });
            var search = new DroidPOISearchService(new NoConnection(), repository);

            // The box 44.9..45.1 by -93.1..-92.9 holds "Fuel" at (45.01, -93.01) but not "Far
            // away" at latitude 46.5.
            var (pois, online) = await search.StartPOISearch(new GeoCoordinate(44.9, -93.1), new GeoCoordinate(45.1, -92.9));

            Assert.False(online);
            var poi = Assert.Single(pois);
            Assert.Equal("Fuel", poi.Name);
            Assert.True(poi.OfflineSource);
            // A 2° × 4° box is refused with UserReadyException, while the 0.2° × 0.2° box above is
            // searched.
            await Assert.ThrowsAsync<UserReadyException>(() => search.StartPOISearch(new GeoCoordinate(44, -95), new GeoCoordinate(46, -91)));
        }
    }
}
