using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideService
    {
        event UnfollowLeader UnfollowLeaderBecauseLeaderDisabledGroupRideEvent;

        /// <summary>
        /// Whether we should be showing the <see cref="ActiveUpdate"/> on the map.
        /// </summary>
        bool IsSharingLocationWithGroup { get; }

        /// <summary>
        /// Whether group ride is enabled or not
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Whether help alert button has been pressed or not
        /// </summary>
        bool HelpAlertActivated { get; }

        /// <summary>
        /// A delegate with the same shape as StartGroupRide's isGroupRideVisible argument, so each
        /// call reads the visibility at that moment.
        /// </summary>
        Func<bool> IsGroupRideVisibleFunction { get; }

        Task StartGroupRide(Func<bool> isGroupRideVisible);
        Task StopGroupRide();

        /// <summary>
        /// Leaving out minutesSinceLastActive passes null, not zero.
        /// </summary>
        Task<IEnumerable<Portable.Models.GroupRide.Group>> GetGroups(Distance searchRadius, int? minutesSinceLastActive = null);
        Task SetActiveGroup(Portable.Models.GroupRide.Group group, bool isSharingLocation);

        /// <summary>
        /// Retrieves the group members from the service.
        /// </summary>
        /// <param name="groupId">The group's id.</param>
        /// <returns>List of group members.</returns>
        Task<IEnumerable<GroupMember>> GetGroupMembers(string groupId);

        /// <summary>
        /// Joins a specified group using the passcode and tells the service about joined group.
        /// </summary>
        /// <param name="group">The group to join.</param>
        /// <param name="passcode">The group passcode.</param>
        /// <returns>An object with result, id, group settings and a message for the user.</returns>
        Task<JoinGroupResult> JoinGroup(Portable.Models.GroupRide.Group group, string passcode);

        /// <summary>
        /// Tells the service to leave given group.
        /// </summary>
        /// <param name="group">Group to leave.</param>
        /// <returns>true if service accepted the response, false otherwise</returns>
        Task<bool> LeaveGroup(Portable.Models.GroupRide.Group group);

        /// <summary>
        /// Tells the service to create the specified group.
        /// </summary>
        /// <param name="group">Group to create.</param>
        /// <param name="token">The cancellation token, defaults to null.</param>
        /// <returns>An object that contains the result and the group settings.</returns>
        Task<CreateGroupResult> CreateGroup(Portable.Models.GroupRide.Group group, CancellationTokenSource token = null);

        /// <summary>
        /// Gets the cached information for a rider in the nearby rider.
        /// </summary>
        /// <param name="riderId">Rider id associated with a particular rider.</param>
        /// <returns>An object with the rider's information.</returns>
        GroupRideStatus GetNearbyRiderInfo(string riderId);

        /// <summary>
        /// Takes a plain visibility value, unlike StartGroupRide, so the caller supplies the state
        /// as it stands at each call.
        /// </summary>
        Task Update(Boolean isGroupRideVisible);

        Task<GroupRideStatus> GetLocalUpdate();

        /// <summary>
        /// Follows the group ride leader.
        /// </summary>
        void FollowLeader(GroupRideStatus status);

        /// <summary>
        /// Unfollows the group ride leader.
        /// </summary>
        /// <param name="leaderDisabledGroupRide"> Should indicate if leader disabled group ride completely </param>
        void UnfollowLeader(Boolean leaderDisabledGroupRide = false);

        /// <summary>
        /// Accepts the group invite.
        /// </summary>
        /// <see cref="CreateGroupInvite(System.Nullable{System.Guid}, System.Nullable{System.Guid})"/>
        Task<JoinedGroupStatusMessage> AcceptGroupInvite();

        /// <summary>
        /// Creates the invite to a group.
        /// </summary>
        /// <param name="inviteCode">The externally generated invite Guid</param>
        /// <param name="groupId">The group id</param>
        /// <seealso cref="AcceptGroupInvite"/>
        /// <remarks>
        /// This method isn't presenting an QR or a code to enter, we're just generating the code for a QR.
        /// The onus for that is in whoever calls this.
        /// </remarks>
        void CreateGroupInvite(Guid? inviteCode, Guid? groupId);

        /// <summary>
        /// Read synchronously, while GetLocalUpdate and GetTracker return the same status type
        /// through tasks.
        /// </summary>
        GroupRideStatus ActiveUpdate { get; }

        GroupRideLeaderStatus Leader { get; }

        Task<GroupRideStatus> GetTracker();

        /// <summary>
        /// Async counterpart of the HelpAlertActivated property.
        /// </summary>
        Task<bool> IsHelpAlertActivated();

        Portable.Models.GroupRide.Group ActiveGroup { get; }

        Task<bool> SendGroupMessage(GroupMessage groupMessage);

        /// <summary>
        /// The same call serves both states of the alert, chosen by isActive, and callers get back
        /// a bool result.
        /// </summary>
        Task<bool> SendHelpAlert(bool isActive);

        /// <summary>
        /// Fetches one room by group id, while GetAllGroupMessages returns every room as a list.
        /// </summary>
        Task<GroupMessageRoom> GetGroupMessages(Guid groupId);

        Task<List<GroupMessageRoom>> GetAllGroupMessages();

        /// <summary>
        /// includeSoftDeleted defaults to false and pairs with the softDelete option of
        /// DeleteRecentGroup.
        /// </summary>
        Task<IEnumerable<RecentGroup>> GetLocalRecentGroups(bool includeSoftDeleted = false);
               
        Task SaveRecentGroup(RecentGroup recentViewedGroup);

        /// <summary>
        /// softDelete defaults to false, so callers must ask for a soft delete explicitly.
        /// </summary>
        Task DeleteRecentGroup(RecentGroup recentViewedGroup, bool softDelete = false);

        Task<RecentGroup> GetRecentGroup(Guid groupId);
               
        Task UpdateDeviceSharing(IEnumerable<GroupSummaryDevice> devices);

        /// <summary>
        /// Mark user as only sharing and the group he is sharing location with
        /// </summary>
        Task SetSharingLocationWithGroup();
        /// <summary>
        /// Returns a sequence of ids, so callers must cope with none or several.
        /// </summary>
        Task<IEnumerable<Guid>> GetActiveSharingGroup();
    }
}
