/*
 * Declares two network clients for buddy tracking. One handles the user's own rider entry: read
 * it, update it and remove it. The other lists nearby groups, creates one, and joins or leaves
 * one, with an optional password on join. Each call takes an optional CancellationTokenSource, and
 * the searches take a radius in meters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IBuddyTrackRiderServiceClient
    {
        Task<BuddyTrackRiderDto> Get(int radiusSearchMeters, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// radiusSearchMeters defaults to 0 here, while Get requires it.
        /// </summary>
        Task<BuddyTrackRiderDto> Put(BuddyTrackRiderDto rider, int radiusSearchMeters = 0, CancellationTokenSource tokenSource = null);

        Task Delete(CancellationTokenSource tokenSource = null);
    }

    public interface IBuddyTrackGroupServiceClient
    {
        Task<IEnumerable<BuddyTrackGroupDto>> Get(int radiusSearchMeters, CancellationTokenSource tokenSource = null);

        Task Post(BuddyTrackGroupDto buddyTrackGroup, CancellationTokenSource tokenSource = null);

        Task Join(Guid groupId, string password = null, CancellationTokenSource tokenSource = null);

        Task Leave(Guid groupId, CancellationTokenSource tokenSource = null);
    }
}
