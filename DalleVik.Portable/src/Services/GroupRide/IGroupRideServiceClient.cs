/*
 * Contract for the remote calls behind group rides: finding groups near a position, reading one
 * group or its members, creating, joining and leaving groups, posting and reading ride status, and
 * sending and reading group messages. Every call takes an optional CancellationTokenSource that
 * defaults to null, rather than a CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.DTOs.GroupRide;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideServiceClient
    {
        Task<IEnumerable<GroupMember>> GetGroup(Guid id, CancellationTokenSource token = null);
        Task<Models.GroupRide.Group> GetGroupInformation(Guid id, CancellationTokenSource token = null);
        Task<IEnumerable<Models.GroupRide.Group>> GetGroups(ILatLon position, double metersRadius, int? minutesSinceActive = null, CancellationTokenSource token = null);
        Task<CreateGroupResult> CreateGroup(Models.GroupRide.Group group, CancellationTokenSource token = null);
        Task<JoinGroupResult> JoinGroup(Models.GroupRide.Group group, CancellationTokenSource token = null);
        /// <summary>
        /// Joins by group id plus an invitation code and reports the outcome only as a bool, unlike
        /// JoinGroup, which returns a JoinGroupResult.
        /// </summary>
        Task<bool> JoinGroupByInvitation(Guid id, Guid invitationCode, CancellationTokenSource token = null);
        Task<bool> LeaveGroup(Models.GroupRide.Group group, CancellationTokenSource token = null);
        /// <summary>
        /// Sends the caller's status, leader status, cached timestamped positions and device
        /// identity, and returns a GroupRideStatus. Every parameter before groupFilter is required,
        /// so callers must pass lastKnownLeaderTime even when it is null; only groupFilter and
        /// tokenSource are optional.
        /// </summary>
        Task<GroupRideStatus> PostStatus(bool riderDelta,
            GroupRideStatus status,
            GroupRideLeaderStatus leaderStatus,
            List<TimeStampedPositionDto> cachedPositions,
            string deviceId,
            DeviceType deviceType,
            string vehicleDeviceId,
            DateTime lastModifiedDate,
            DateTime? lastKnownLeaderTime,
            bool isUpdateOnly,
            List<Guid> groupFilter = null,
            CancellationTokenSource tokenSource = null);
        /// <summary>
        /// Only groupId is required; every other argument is optional, and an existing
        /// GroupRideStatus can be passed in through groupRideStatus.
        /// </summary>
        Task<GroupRideStatus> GetGroupRideStatus(Guid groupId,
            string passcode = "",
            int? minutesSinceActive = null,
            string deviceId = null,
            DateTime? messagesAfter = null,
            int? maxMessageHistorySeconds = null,
            int? maxMessageCount = null,
            GroupRideStatus groupRideStatus = null,
            CancellationTokenSource tokenSource = null);
        Task DeleteStatus(string deviceId, CancellationTokenSource tokenSource = null);
        Task SendGroupMessage(NewGroupMessageDto newGroupMessage, CancellationTokenSource token = null);
        Task UpdateDeviceSharing(IEnumerable<GroupSummaryDeviceDto> devices, CancellationTokenSource token = null);
        Task<GroupMessageRoom> GetGroupMessages(Guid id, string deviceId, CancellationTokenSource token = null);
        Task<List<GroupMessageRoom>> GetAllGroupMessages(string deviceId, CancellationTokenSource token = null);
    }
}
