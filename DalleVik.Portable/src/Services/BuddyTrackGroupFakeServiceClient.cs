/*
 * Keeps group data in memory. Post stores the last group it is given, and Get returns that group
 * as a one-item list whatever radius is asked for. Join and Leave only complete, and no method
 * reads its cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.Services
{
    public class BuddyTrackGroupFakeServiceClient : IBuddyTrackGroupServiceClient, IEnableLogger
    {
        /// <summary>
        /// This is null until the first Post, so before then Get returns a list holding one null.
        /// </summary>
        private BuddyTrackGroupDto lastInfoSupplied;

        public async Task<IEnumerable<BuddyTrackGroupDto>> Get(int radiusSearchMeters, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);

            return new List<BuddyTrackGroupDto> { lastInfoSupplied };
        }


        public async Task Post(BuddyTrackGroupDto buddyTrackGroup, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);

            // Each Post overwrites the previous group, so only one group is ever kept.
            lastInfoSupplied = buddyTrackGroup;
        }


        public async Task Join(Guid groupId, string password = null, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
        }

        public async Task Leave(Guid groupId, CancellationTokenSource tokenSource = null)
        {
            await Task.Delay(0);
        }
    }
}
