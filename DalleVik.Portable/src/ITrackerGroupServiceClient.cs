/*
 * Declares tracker group server calls: searching groups within a radius using a location service
 * and the user's active tracker status, fetching one by id, posting, joining, leaving, and storing
 * and accepting a group invite.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public interface ITrackerGroupServiceClient
    {
        Task<IEnumerable<TrackerGroup>> Get(Distance radiusSearch, ILocationService locationService, GroupRideStatus usersActiveTracker, CancellationTokenSource tokenSource = null);
        Task<TrackerGroup> GetTrackerGroup(string id, ILocationService locationService, GroupRideStatus usersActiveTracker, CancellationTokenSource tokenSource = null);
        Task Post(TrackerGroup tracker, CancellationTokenSource tokenSource = null);
        /// <summary>
        /// Join returns the HTTP status code, and both the invite code and passcode are optional.
        /// </summary>
        Task<HttpStatusCode> Join(Guid trackerGroupId, Guid? trackerGroupInviteCode = default(Guid?), string passcode = "", CancellationTokenSource tokenSource = null);
        Task Leave(Guid trackerGroupId, CancellationTokenSource tokenSource = null);
        Task SetTrackerGroupInvite(Guid? inviteCode, Guid? groupId);
        Task<JoinedGroupStatusMessage> AcceptGroupInvite();
    }
}
