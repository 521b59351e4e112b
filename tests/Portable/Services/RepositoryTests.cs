/*
 * Exercises three repositories over BlobCache.InMemory, so each test starts empty and nothing
 * outlives it. One test walks a single waypoint through create, read, update, soft delete and hard
 * delete. Another checks stored server dates and the receivedAfter filter for shares. The last
 * checks ordering, limits and text matching through RecentSearchService.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.RecentSearches;
using DalleVik.Portable.Storage;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    // The app's repositories keep models in the Akavache cache (the SQLite stand-in) and read them back.
    public class RepositoryTests
    {
        [Fact]
        public async Task A_waypoint_is_stored_read_back_updated_soft_deleted_and_wiped_on_logout()
        {
            var repository = new WaypointRepository(BlobCache.InMemory);
            var waypoint = new Waypoint { Guid = Guid.NewGuid(), Name = "Trailhead" };

            await repository.Create(waypoint);
            var read = await repository.Get(waypoint.GuidKey);
            Assert.Equal("Trailhead", read.Name);
            // Create fills in CreationDate even though the test never set it.
            Assert.NotNull(read.CreationDate);
            Assert.Contains(await repository.GetAll(), w => w.Guid == waypoint.Guid);

            // Update takes an action to apply to the stored model and the key to find it by.
            await repository.Update(w => w.Name = "Camp", waypoint.GuidKey);
            Assert.Equal("Camp", (await repository.Get(waypoint.GuidKey)).Name);

            await repository.Delete(waypoint.GuidKey);
            // After Delete a plain Get returns null, but with includeSoftDeleted the record is
            // still there with DeletionDate set.
            Assert.Null(await repository.Get(waypoint.GuidKey));
            Assert.NotNull((await repository.Get(waypoint.GuidKey, includeSoftDeleted: true)).DeletionDate);

            var other = new Waypoint { Guid = Guid.NewGuid(), Name = "Gas" };
            await repository.Upsert(other);
            // With softDelete false the record is removed outright, so even an includeSoftDeleted
            // read finds nothing.
            await repository.DeleteAll(softDelete: false);
            Assert.Null(await repository.Get(other.GuidKey, includeSoftDeleted: true));
            Assert.DoesNotContain(await repository.GetAll(true), w => w.Guid == other.Guid);
        }

        [Fact]
        public async Task The_sync_side_stores_shares_with_their_server_stamps_and_lists_only_those_changed_after_a_date()
        {
            var repository = new ShareRepository(BlobCache.InMemory, null, null);
            var t1 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            var older = new Share { Guid = Guid.NewGuid(), LastModifiedDate = t1 };
            var newer = new Share { Guid = Guid.NewGuid(), LastModifiedDate = t1.AddMinutes(5), DeletionDate = t1.AddMinutes(5) };

            await repository.StoreModel(older);
            await repository.StoreModel(newer);

            // Converting to UTC before comparing makes the check hold whatever DateTimeKind comes
            // back from the cache.
            Assert.Equal(t1, (await repository.GetModel(older.Guid)).LastModifiedDate?.ToUniversalTime());
            Assert.NotNull(await repository.GetModel(newer.Guid));
            // The bound is strict: older was modified exactly at t1 and is left out. Newer, five
            // minutes later, is listed even though it carries a DeletionDate.
            var changed = (await repository.GetModels(receivedAfter: t1)).Select(s => s.Guid).ToList();
            Assert.Contains(newer.Guid, changed);
            Assert.DoesNotContain(older.Guid, changed);
        }

        [Fact]
        public async Task Recent_searches_are_kept_apart_and_found_newest_first_by_text_or_all_when_blank()
        {
            var service = new RecentSearchService(new RecentSearchRepository(BlobCache.InMemory, null, null));
            await service.AddRecentSearch(new RecentSearch("Trailhead north"));
            await service.AddRecentSearch(new RecentSearch("Gas station"));
            await service.AddRecentSearch(new RecentSearch("Trailhead south"));

            // The trailing space is part of the search text, and both "Trailhead" entries contain
            // it; the newest comes first and the limit of 3 is not reached.
            Assert.Equal(new[] { "Trailhead south", "Trailhead north" }, (await service.FindRecentSearches("Trailhead ", 3)).Select(r => r.Query));
            // Blank text matches every entry, and the limit of 2 keeps the two newest.
            Assert.Equal(new[] { "Trailhead south", "Gas station" }, (await service.FindRecentSearches(" ", 2)).Select(r => r.Query));
            // Lower-case "trailhead" finds nothing, so matching is case-sensitive.
            Assert.Empty(await service.FindRecentSearches("trailhead", 3));
        }
    }
}
