/*
 * Returns the groups the user has joined. It first runs a GroupSummary synchronization with sync
 * type CVC and then reads everything from the local group summary repository.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.GroupRide
{
    /// <summary>
    /// Access the local repo,with latest data (triggers a sync)
    /// </summary>
    public class GroupSummaryService : IGroupSummaryService
    {
        private readonly ISynchronizer synchronizer;
        private readonly IGroupSummaryRepository groupSummaryRepository;

        public GroupSummaryService(ISynchronizer synchronizer, IGroupSummaryRepository groupSummaryRepository)
        {
            this.synchronizer = synchronizer;
            this.groupSummaryRepository = groupSummaryRepository;
        }

        /// <summary>
        /// The sync is awaited first so the repository read sees its results. A null from GetAll
        /// becomes an empty sequence, and otherwise the rows are copied into a list.
        /// </summary>
        public async Task<IEnumerable<GroupSummary>> GetJoinedGroups()
        {
            await this.synchronizer.Synchronize<GroupSummary>(SyncType.CVC);
            return (await this.groupSummaryRepository.GetAll())?.ToList() ?? Enumerable.Empty<GroupSummary>();
        }
    }
}
