/*
 * Tests two parts of the device's point-of-interest search. The first test fills an Akavache
 * in-memory repository with two points and gives it to the Android search service, together with a
 * network stub that never reaches any host. That makes the service answer from storage, so the
 * test can check the visible-area filter, the offline flag and the refusal of an area that is too
 * large. The second test deserializes a search-service place from JSON and checks what its
 * conversion keeps.
 */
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
        /// Network stub: every reachability check answers false and subscriptions to the change
        /// event are dropped, so the search service always sees the device as offline.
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
            // Fuel at 45.01, -93.01 lies inside the searched box of 44.9 to 45.1 latitude and
            // -93.1 to -92.9 longitude.
            await repository.Create(new PointOfInterest { Guid = Guid.NewGuid(), Name = "Fuel", GeoCoordinate = new GeoCoordinate(45.01, -93.01) });
            // At 46.5 latitude this point lies north of the box, so a correct filter leaves
            // exactly one point.
            await repository.Create(new PointOfInterest { Guid = Guid.NewGuid(), Name = "Far away", GeoCoordinate = new GeoCoordinate(46.5, -93.0) });
            var search = new DroidPOISearchService(new NoConnection(), repository);

            // The corners span 0.2 degrees each way; the tuple's second value tells whether the
            // answer came from the network.
            var (pois, online) = await search.StartPOISearch(new GeoCoordinate(44.9, -93.1), new GeoCoordinate(45.1, -92.9));

            Assert.False(online);
            var poi = Assert.Single(pois);
            Assert.Equal("Fuel", poi.Name);
            Assert.True(poi.OfflineSource);
            // A box of 2 by 4 degrees is refused with UserReadyException, while the 0.2 by 0.2 box
            // above was accepted.
            await Assert.ThrowsAsync<UserReadyException>(() => search.StartPOISearch(new GeoCoordinate(44, -95), new GeoCoordinate(46, -91)));
        }

        // A place the search answers with, turned into the app's places result, keeps the place's own data with its category.
        [Fact]
        public void A_place_found_by_the_search_keeps_its_name_address_and_id_with_its_category()
        {
            var dto = Newtonsoft.Json.JsonConvert.DeserializeObject<DalleVik.Portable.Models.DTOs.Search.PlacesSearchDto>(
                "{\"Id\":\"5a1e2b3c-4d5e-4f60-8a7b-9c0d1e2f3a4b\",\"name\":\"Trailside Fuel\",\"phone\":\"555-0101\",\"address\":{\"city\":\"Forest Lake\"},\"poiCategory\":[\"gas\"]}");

            var place = dto.ConvertToPlacesSearch();

            // The category arrives as "gas" in the JSON and must come out as "fuel" after
            // ConvertToPlacesSearch.
            Assert.Equal(("Trailside Fuel", "555-0101", "Forest Lake", "fuel"), (place.Name, place.Phone, place.Address?.City, place.PoiCategorySearch));
            Assert.Equal(Guid.Parse("5a1e2b3c-4d5e-4f60-8a7b-9c0d1e2f3a4b"), place.Guid);
        }
    }
}
