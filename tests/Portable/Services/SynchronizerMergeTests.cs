/*
 * Drives SynchronizerBase through a test subclass whose local and remote copies are plain lists
 * and whose push methods only log their calls. After Synchronize the test reads the buckets the
 * base class fills: creates, updates, deletes, models to persist and merge results. It also checks
 * the order of the pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Sync;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    // The old-generation synchroniser (Sync.SynchronizerBase) merges the phone's and the server's copies of a model type.
    public class SynchronizerMergeTests
    {
        class Item : ModelBase
        {
        }

        class ItemSynchronizer : SynchronizerBase<Item>
        {
            /// <summary>
            /// Local and Remote feed GetLocalModels and GetRemoteModels; Pushes records which
            /// update hook ran, and in what order.
            /// </summary>
            public List<Item> Local = new List<Item>(), Remote = new List<Item>();
            public List<string> Pushes = new List<string>();
            protected override Task<IEnumerable<Item>> GetLocalModels() => Task.FromResult<IEnumerable<Item>>(Local);
            protected override Task<IEnumerable<Item>> GetRemoteModels() => Task.FromResult<IEnumerable<Item>>(Remote);
            protected override Task UpdateRemoteModels() { Pushes.Add("remote"); return Task.CompletedTask; }
            protected override Task UpdateLocalModels() { Pushes.Add("local"); return Task.CompletedTask; }
        }

        static readonly DateTime T1 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// T1 &lt; T2 &lt; T3, an hour apart, so each pair has a clear newer side.
        /// </summary>
        static readonly DateTime T2 = T1.AddHours(1), T3 = T1.AddHours(2);

        static Item Make(Guid id, DateTime modified, DateTime? deleted = null) =>
            new Item { Guid = id, LastModifiedDate = modified, DeletionDate = deleted };

        [Fact]
        public async Task Newer_side_wins_one_sided_items_are_copied_and_a_local_delete_reaches_the_server()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), d = Guid.NewGuid(), e = Guid.NewGuid();
            var sync = new ItemSynchronizer();
            // Trace: a is newer locally (T2 vs T1), b is newer remotely, c is local only, e is
            // remote only, and d was deleted locally at T3, after its remote T1 edit.
            sync.Local.AddRange(new[] { Make(a, T2), Make(b, T1), Make(c, T1), Make(d, T3, deleted: T3) });
            sync.Remote.AddRange(new[] { Make(a, T1), Make(b, T2), Make(e, T1), Make(d, T1) });

            await sync.Synchronize();

            Assert.Equal(new[] { a }, sync.RemotesToUpdate.Select(m => m.Guid));
            Assert.Equal(new[] { c }, sync.RemotesToCreate.Select(m => m.Guid));
            // Distinct collapses any repeated entries, and ordering on g == e puts b (false) ahead
            // of e (true), whatever order they were added in.
            Assert.Equal(new[] { b, e }, sync.LocalsToPersist.Select(m => m.Guid).Distinct().OrderBy(g => g == e));
            // The models to persist locally are the server's own instances.
            Assert.All(sync.LocalsToPersist, m => Assert.Contains(m, sync.Remote));
            Assert.Equal(new[] { d }, sync.RemotesToDelete.Select(m => m.Guid));
            Assert.Empty(sync.LocalsToDelete);
            // d is left out of the merge results because it is being deleted.
            Assert.Equal(new[] { a, b, c, e }.OrderBy(g => g), sync.MergeResults.Select(m => m.Guid).OrderBy(g => g));
            // The server update runs before the local one.
            Assert.Equal(new[] { "remote", "local" }, sync.Pushes);
        }

        [Fact]
        public async Task When_one_side_is_empty_the_other_side_is_copied_over_whole()
        {
            var toServer = new ItemSynchronizer();
            toServer.Local.AddRange(new[] { Make(Guid.NewGuid(), T1), Make(Guid.NewGuid(), T2) });
            await toServer.Synchronize();
            // With no remote items every local item is created on the server, and only the remote
            // hook runs.
            Assert.Equal(toServer.Local, toServer.RemotesToCreate);
            Assert.Empty(toServer.LocalsToPersist);
            Assert.Equal(new[] { "remote" }, toServer.Pushes);

            var toPhone = new ItemSynchronizer();
            toPhone.Remote.AddRange(new[] { Make(Guid.NewGuid(), T1) });
            await toPhone.Synchronize();
            Assert.Equal(toPhone.Remote, toPhone.LocalsToPersist);
            Assert.Empty(toPhone.RemotesToCreate);
            Assert.Equal(new[] { "local" }, toPhone.Pushes);
        }
    }
}
