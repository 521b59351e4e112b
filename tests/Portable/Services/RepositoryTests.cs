using System;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Models;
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
            Assert.NotNull(read.CreationDate);
            Assert.Contains(await repository.GetAll(), w => w.Guid == waypoint.Guid);

            await repository.Update(w => w.Name = "Camp", waypoint.GuidKey);
            Assert.Equal("Camp", (await repository.Get(waypoint.GuidKey)).Name);

            await repository.Delete(waypoint.GuidKey);
            Assert.Null(await repository.Get(waypoint.GuidKey));
            Assert.NotNull((await repository.Get(waypoint.GuidKey, includeSoftDeleted: true)).DeletionDate);

            var other = new Waypoint { Guid = Guid.NewGuid(), Name = "Gas" };
            await repository.Upsert(other);
            await repository.DeleteAll(softDelete: false);
            Assert.Null(await repository.Get(other.GuidKey, includeSoftDeleted: true));
            Assert.DoesNotContain(await repository.GetAll(true), w => w.Guid == other.Guid);
        }
    }
}
