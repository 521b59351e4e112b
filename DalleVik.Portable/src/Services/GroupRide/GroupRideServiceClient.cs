/*
 * Client for the group ride HTTP API that creates, joins and leaves groups, looks up groups and
 * their members, posts this device's ride status and fetches group messages, mapping the DTOs it
 * receives to app models. Most calls catch exceptions and return a default value (null, an empty
 * list, false or an Error result), usually after logging a warning, while SendGroupMessage and
 * UpdateDeviceSharing let failures reach the caller. Messages that arrive with a status post or a
 * message fetch all pass through MassageAndStoreGroupMessageRoomData, which fills in sender, group
 * and ownership, drops relayed duplicates and upserts both the messages and the room into the
 * local repositories. Those stored rooms then supply the NextMessagesAfter cursor for the next
 * request, so message fetches only ask for newer messages and fall back to a 200-message cap when
 * no cursor exists. Several methods arm a 10-second cancellation on the token source they use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Models.DTOs.GroupRide;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Storage;
using Splat;
namespace DalleVik.Portable.Services.GroupRide
{
    public class GroupRideServiceClient : ServiceClientBase, IGroupRideServiceClient, IEnableLogger
    {
        /// <summary>
        /// Milliseconds, because it is passed to the CancellationTokenSource constructor and to
        /// CancelAfter, so requests that use it are cancelled after 10 seconds.
        /// </summary>
        private const int TrackerTimeout = 10000;

        private const string BaseGroupRideRoute = "/group-ride";
        private const string GroupRoute = "/group-ride/group";
        /// <summary>
        /// A path segment rather than a full route; it is appended after GroupRoute and a group id
        /// to form "/group-ride/group/{id}/member" for joining and leaving.
        /// </summary>
        private const string GroupMember = "member";
        private const string StatusRoute = "/group-ride/status-item";
        private const string GroupMessageRoute = "/group-ride/messages";
        private const string GroupAllMessagesRoute = "/group-ride/messages-for-all-groups";
        private const string GroupDeviceSharingRoute = "/group-ride/group/device-sharing";

        private readonly IFeatureService featureService;
        private readonly IConfigurationService configurationService;
        private readonly IRepository<GroupMessageRoom> groupMessageRoomRepository;
        private readonly IRepository<GroupMessage> groupMessageRepository;
        /// <summary>
        /// Caches the signed-in rider id the first time a message needs it, and is then reused for
        /// every later message handled by this instance; the shown code never clears it, and while
        /// auth gives no rider id it stays null and the lookup is retried on the next message.
        /// </summary>
        private string currentRiderId = null;

        public GroupRideServiceClient(HttpClient httpClient,
                                      IAuthStateService authService,
                                      IFeatureService featureService,
                                      IConfigurationService configurationService,
                                      IRepository<GroupMessageRoom> groupMessageRoomRepository,
                                      IRepository<GroupMessage> groupMessageRepository)
            : base(httpClient, authService)
        {
            this.featureService = featureService;
            this.configurationService = configurationService;
            this.groupMessageRoomRepository = groupMessageRoomRepository;
            this.groupMessageRepository = groupMessageRepository;
        }

        /// <summary>
        /// Returns the active members of a group - last active in the last x minutes
        /// </summary>
        public async Task<IEnumerable<GroupMember>> GetGroup(Guid id, CancellationTokenSource token = null)
        {
            // The inactivity window comes from configuration in seconds and is sent in whole
            // minutes; the int cast truncates, so a value of 90 seconds would be sent as
            // minutesSinceActive=1 and 59 seconds as 0.
            TimeSpan timeSpan = TimeSpan.FromSeconds(Configuration.DefaultGroupRideMaxInactivePeriodSeconds);
            string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}?minutesSinceActive={2}", GroupRoute, id, (int)timeSpan.TotalMinutes);

            // Either a fresh source that cancels itself after TrackerTimeout is used, or the
            // caller's source is armed with CancelAfter, which also cancels anything else the
            // caller runs on that same source after 10 seconds.
            if (token == null)
            {
                token = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                token.CancelAfter(TrackerTimeout);
            }

            // The list is created before the request so that any failure, including a non-success
            // status thrown by EnsureSuccessStatusCode or a cancellation, still returns an empty
            // list instead of null.
            var members = new List<GroupMember>();
            try
            {
                using (HttpResponseMessage response = await this.MakeGetRequest(url, token))
                {
                    response.EnsureSuccessStatusCode();

                    GroupStatusDto groupStatus = await response.DeserializeResponse<GroupStatusDto>();
                    members.AddRange(groupStatus.ToGroupMembers());
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to get group '{0}': {1}", id, e.Message));
            }

            return members;
        }

        public async Task<Group> GetGroupInformation(Guid id, CancellationTokenSource token = null)
        {
            // Unlike GetGroup, no TrackerTimeout is applied here; the token is passed through
            // unchanged.
            string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", GroupRoute, id.ToString());

            // Stays null when the request fails or the status is not a success, so callers must
            // check for null.
            Group group = null;
            try
            {
                using (HttpResponseMessage response = await this.MakeGetRequest(url, token))
                {
                    response.EnsureSuccessStatusCode();

                    var groupDto = await response.DeserializeResponse<GroupDto>();
                    group = groupDto.ToGroup();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to get group '{0}' information: {1}", id, e.Message));
            }

            return group;
        }

        /// <summary>
        /// Gets all groups that are active and within metersRadius from position.
        /// </summary>
        public async Task<IEnumerable<Group>> GetGroups(ILatLon position, double metersRadius, int? minutesSinceActive = default(int?), CancellationTokenSource token = null)
        {
            // Arguments are checked before any network work, so invalid input throws instead of
            // being logged and swallowed like request failures; a radius of exactly 0 is accepted.
            if (!position.IsValid())
            {
                throw new ArgumentOutOfRangeException("position");
            }

            if (metersRadius < 0)
            {
                throw new ArgumentOutOfRangeException("metersRadius");
            }

            var queryString = new QueryStringCollection();
            queryString["latitude"] = position.Latitude.ToString(CultureInfo.InvariantCulture);
            queryString["longitude"] = position.Longitude.ToString(CultureInfo.InvariantCulture);
            queryString["metersRadius"] = metersRadius.ToString(CultureInfo.InvariantCulture);

            // Omitted entirely when null, leaving the active window to the server; the token is
            // passed through without a TrackerTimeout.
            if (minutesSinceActive.HasValue)
            {
                queryString["minutesSinceActive"] = minutesSinceActive.ToString();
            }

            var responseDtos = new List<GroupDto>();
            try
            {
                using (HttpResponseMessage response = await this.MakeGetRequest(GroupRoute, token, queryString))
                {
                    response.EnsureSuccessStatusCode();

                    responseDtos.AddRange(await response.DeserializeResponse<List<GroupDto>>());
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to get groups: " + e.Message);
            }

            // On failure the DTO list is still empty, so an empty list is handed to ToGroups.
            return GroupDto.ToGroups(responseDtos);
        }

        /// <summary>
        /// Creates a new group.
        /// </summary>
        public async Task<CreateGroupResult> CreateGroup(Group group, CancellationTokenSource token = null)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (token == null)
            {
                token = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                token.CancelAfter(TrackerTimeout);
            }

            var groupCreateDto = new GroupCreateDto(group);
            // The group id comes from the caller and is placed in the URL of a PUT, so the client
            // chooses the new group's id.
            string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", GroupRoute, group.Id.ToString());

            // Starts as Error so that any status other than 201 Created or 400 Bad Request, and
            // any exception, yields Error.
            CreateGroupResult result = CreateGroupResult.Error;
            try
            {
                using (HttpResponseMessage response = await this.MakePutRequest(url, groupCreateDto, token))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        result = CreateGroupResult.Created;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // filtered profanity
                        result = CreateGroupResult.FilteredProfanity;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to create group '{0}': {1}", group.Id, e.Message));
            }

            return result;
        }

        /// <summary>
        /// Joins an existing group.
        /// </summary>
        public async Task<JoinGroupResult> JoinGroup(Group group, CancellationTokenSource token = null)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (token == null)
            {
                token = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                token.CancelAfter(TrackerTimeout);
            }

            // The update DTO is built from the group and handed to the private JoinGroup overload,
            // which maps the response status to a JoinGroupResult.
            var updateDto = new GroupUpdateDto(group);

            return await this.JoinGroup(group.Id, updateDto, token);
        }

        /// <summary>
        /// Joins an existing group using an invitation code.
        /// </summary>
        public async Task<bool> JoinGroupByInvitation(Guid id, Guid invitationCode, CancellationTokenSource token = null)
        {
            if (token == null)
            {
                token = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                token.CancelAfter(TrackerTimeout);
            }

            // Joins with the invitation code in place of group details; InvideCode is the DTO's
            // property name as it stands.
            var updateDto = new GroupUpdateDto
            {
                InvideCode = invitationCode.ToString(),
                Status = "Active"
            };

            // Both InvalidPasscode and Error collapse to false here, so callers cannot tell a
            // rejected code from a network failure.
            return (await this.JoinGroup(id, updateDto, token) == JoinGroupResult.Joined);
        }

        /// <summary>
        /// Leave an existing group.
        /// </summary>
        public async Task<bool> LeaveGroup(Group group, CancellationTokenSource token = null)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (token == null)
            {
                token = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                token.CancelAfter(TrackerTimeout);
            }

            var queryString = new QueryStringCollection();
            // The deviceId query parameter is only sent when the group carries one.
            if (!string.IsNullOrEmpty(group.DeviceId))
            {
                queryString.Add("deviceId", group.DeviceId);
            }

            string url = FormatQueryString(string.Format("{0}/{1}/{2}", GroupRoute, group.Id, GroupMember), queryString);

            // Only a 204 No Content response counts as having left the group; every other status
            // and any exception returns false.
            bool result = false;
            try
            {
                using (HttpResponseMessage response = await this.MakeDeleteRequest(url, tokenSource: token))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to leave group '{0}': {1}", group.Id, e.Message));
            }

            return result;
        }

        /// <summary>
        /// Posts the given status to group rider matching the given device id.  Returns a list of
        /// GroupRide statuses from all nearby group members.
        /// </summary>
        public async Task<GroupRideStatus> PostStatus(bool riderDelta,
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
                                                      CancellationTokenSource tokenSource = null)
        {
            // deviceId must contain non-whitespace text, and it is the only argument besides
            // status that is checked; the others may be null.
            if (status == null)
            {
                throw new ArgumentNullException("status");
            }

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                throw new ArgumentNullException("deviceId");
            }
            
            if (tokenSource == null)
            {
                tokenSource = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                tokenSource.CancelAfter(TrackerTimeout);
            }
            
            var statusDto = new StatusUpdateDto(status, leaderStatus, cachedPositions, deviceId, deviceType, null, vehicleDeviceId, lastKnownLeaderTime);

            var queryString = new QueryStringCollection();

            // bool.ToString sends "True" or "False".
            queryString.Add("updateOnly", isUpdateOnly.ToString());

            // With riderDelta the lastModifiedDate is converted to UTC and sent in round-trip "O"
            // form, for example 2024-05-01T10:00:00.0000000Z, so only changes after that moment
            // are requested.
            if (riderDelta)
            {
                queryString.Add("receivedAfter", lastModifiedDate.ToUniversalTime().ToString("O"));
            }

            // Each group id is added under the same "groupFilter" key, giving one repeated
            // parameter per group.
            if (groupFilter != null)
            {
                foreach (Guid groupId in groupFilter)
                {
                    queryString.Add("groupFilter", groupId.ToString());
                }
            }

            // are we using messaging with this request
            await UpdatePostForGroupMessaging(statusDto, groupFilter, queryString);

            // Stays null on any failure, including a non-success status or a cancellation, since
            // the catch below swallows every exception without logging.
            GroupRideStatus updatedStatus = null;
            try
            {
                using (HttpResponseMessage response = await this.MakePostRequest(string.Format("{0}?{1}", StatusRoute, queryString), statusDto, tokenSource))
                {
                    response.EnsureSuccessStatusCode();

                    var responseDtos = await response.DeserializeResponse<GroupStatusUpdateDto>();
                    // The response is mapped onto the status that was sent; once this assignment
                    // succeeds, a later exception while storing messages or building alerts still
                    // returns this partly processed status.
                    updatedStatus = responseDtos.Updates.ToGroupRideStatus(status);

                    // update group message rooms
                    await UpdateStatusWithMessageRoom(responseDtos, updatedStatus);

                    // update updatedStatus.AlertRoom
                    UpdateGroupRideHelpAlertStatus(updatedStatus);
                }
            }
            catch (Exception)
            {
            }

            return updatedStatus;
        }

        /// <summary>
        /// Gets the group ride status of the specified group.
        /// </summary>
        public Task<GroupRideStatus> GetGroupRideStatus(
            Guid groupId,
            string passcode = "",
            int? minutesSinceActive = default(int?),
            string deviceId = null,
            DateTime? messagesAfter = default(DateTime?),
            int? maxMessageHistorySeconds = default(int?),
            int? maxMessageCount = default(int?),
            GroupRideStatus groupRideStatus = null,
            CancellationTokenSource tokenSource = null)
        {
            if (groupRideStatus == null)
            {
                groupRideStatus = new GroupRideStatus();
            }

            if (tokenSource == null)
            {
                tokenSource = new CancellationTokenSource(TrackerTimeout);
            }
            else
            {
                tokenSource.CancelAfter(TrackerTimeout);
            }

            var queryString = new QueryStringCollection();
            if (!string.IsNullOrEmpty(passcode))
            {
                queryString.Add("passcode", passcode);
            }

            if (minutesSinceActive.HasValue)
            {
                queryString.Add("minutesSinceActive", minutesSinceActive.Value.ToString());
            }

            if (!string.IsNullOrEmpty(deviceId))
            {
                queryString.Add("deviceId", deviceId);
            }

            if (messagesAfter.HasValue)
            {
                queryString.Add("receivedAfter", messagesAfter.Value.ToUniversalTime().ToString("O"));
            }

            if (maxMessageHistorySeconds.HasValue)
            {
                queryString.Add("maxMessageHistorySeconds", maxMessageHistorySeconds.Value.ToString());
            }

            if (maxMessageCount.HasValue)
            {
                queryString.Add("maxMessageCount", maxMessageCount.Value.ToString());
            }

            GroupRideStatus updatedStatus = null;
            try
            {
                this.Log().Error("GetGroupRideStatus is not yet supported!");
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to get group ride status for '{0}'.  {1}", groupId, e.Message));
            }

            return Task.FromResult(updatedStatus);
        }

        public async Task UpdatePostForGroupMessaging(StatusUpdateDto statusDto, List<Guid> groupFilter, QueryStringCollection queryString)
        {
            // When group messaging is disabled the status DTO and query string are left as they
            // are, so no message or fault data goes with the post.
            if (featureService.IsGroupMessagingEnabled())
            {
                statusDto.IsUtf8 = true;
                statusDto.MessageMaxBytes = -1;

                // Add Faults to post
                if ((await configurationService.GetPersistedProperty<bool>("IsHelpActivated")).Value)
                {
                    statusDto.Faults = new List<string> { "helpAlert" };
                }
                else
                {
                    statusDto.Faults = new List<string> { };
                }

                bool foundNextMessagesAfter = false;
                // Only the first group in the filter supplies the message cursor; with a filter of
                // [A, B], room A's NextMessagesAfter is sent and room B's is ignored.
                if (groupFilter != null && groupFilter.Any())
                {
                    GroupMessageRoom room = await groupMessageRoomRepository.Get(groupFilter.First().ToString(), false);
                    if (room != null && room.NextMessagesAfter != DateTime.MinValue)
                    {
                        queryString.Add("messagesAfter", room.NextMessagesAfter.ToUniversalTime().ToString("O"));
                        foundNextMessagesAfter = true;
                    }
                }

                // Without a stored cursor, because no filter was given, the room is not stored or
                // its cursor is still DateTime.MinValue, the request is capped at the 200 most
                // recent messages.
                if (!foundNextMessagesAfter)
                {
                    queryString.Add("maxMessageCount", "200");
                }
            }
        }

        public async Task UpdateStatusWithMessageRoom(GroupStatusUpdateDto responseDtos, GroupRideStatus updatedStatus)
        {
            // Cleared first so that UpdatedMessageRooms holds only the rooms from this response.
            updatedStatus.UpdatedMessageRooms.Clear();
            // Rooms without any received message are skipped and neither stored nor reported.
            var groupMessageRoomsToUpdate = responseDtos.ToListGroupMessageRoom().Where(a => a.LastReceivedMessages != null && a.LastReceivedMessages.Any());
            foreach (var updatedRoom in groupMessageRoomsToUpdate)
            {
                // Each room is stored before being reported; a room whose messages were all
                // dropped as duplicates is still added, with an empty message list.
                await MassageAndStoreGroupMessageRoomData(updatedRoom);
                updatedStatus.UpdatedMessageRooms.Add(updatedRoom);
            }
        }

        public async Task MassageAndStoreGroupMessageRoomData(GroupMessageRoom updatedRoom)
        {
            var toRemoveMessages = new List<GroupMessage>();
            foreach (GroupMessage newMessage in updatedRoom.LastReceivedMessages)
            {
                // Links each message to its sender by FromSenderId; when no sender in the room
                // matches, Sender is null and the message cannot be marked as sent by this rider.
                newMessage.Sender = updatedRoom.LastReceivedSenders.FirstOrDefault(a => newMessage.FromSenderId == a.SenderId);
                newMessage.GroupId = updatedRoom.GroupId;

                // compare with jwt to get rider id
                if (currentRiderId == null)
                {
                    AuthState auth = this.AuthService.CurrentAuthenticatedUser;
                    currentRiderId = auth?.Profile?.RiderId;
                }

                // A message already flagged SentByMe keeps the flag; otherwise it is set when the
                // sender's RiderId equals the signed-in rider's id.
                if (!newMessage.SentByMe && currentRiderId != null)
                {
                    if (newMessage.Sender?.RiderId == currentRiderId)
                    {
                        newMessage.SentByMe = true;
                    }
                }

                // check if it exists in our DB already
                var savedMessage = await groupMessageRepository.Get(newMessage.MessageId.ToString(), false);
                newMessage.IsDelivered = (savedMessage != null);
                await RemoveOrUpsertMessage(newMessage, updatedRoom, toRemoveMessages);
            }

            // Duplicates are collected during the loop and removed afterwards because the list
            // cannot be changed while it is being enumerated; removal is by MessageId, so every
            // copy with a removed id goes.
            updatedRoom.LastReceivedMessages.RemoveAll(m => toRemoveMessages.Select(a => a.MessageId).Contains(m.MessageId));

            // store new room data
            await groupMessageRoomRepository.Upsert(updatedRoom, true, false);
        }

        /// <summary>
        /// Decides each message's fate: a relayed duplicate is only queued in toRemoveMessages for
        /// the caller to drop from the room, otherwise it is upserted into the message repository.
        /// </summary>
        public async Task RemoveOrUpsertMessage(GroupMessage newMessage, GroupMessageRoom updatedRoom, List<GroupMessage> toRemoveMessages)
        {
            // this is a duplicate message, another group member relayed this exact message!
            if (await IsDuplicateRelayedMessage(newMessage))
            {
                toRemoveMessages.Add(newMessage);
            }
            else
            {
                // store the new message
                await groupMessageRepository.Upsert(newMessage, true, false);
            }
        }

        public async Task<bool> IsDuplicateRelayedMessage(GroupMessage messageToCheck)
        {
            // With a SentAtSeed of 100000 the lower bound is 70000; there is no upper bound, so
            // stored messages with a later seed from the same sender and identical segments also
            // match.
            long duplicateRangeTicks = 30000;
            long minTicks = messageToCheck.SentAtSeed - duplicateRangeTicks;

            // Loads every stored message and filters it in memory, so the cost grows with the size
            // of the local message store.
            var matchingSentMessages = (await groupMessageRepository.GetAll()).Where(a =>
                                                                           a.FromSenderId == messageToCheck.FromSenderId
                                                                           && a.SentAtSeed >= minTicks
                                                                           && a.MessageSegments.SequenceEqual(messageToCheck.MessageSegments))
                                                                           .ToList();

            // There's no matching records
            if (matchingSentMessages.Count() == 0)
            {
                // this is the first time we are seeing the message!
                return false;
            }

            // this is for the case where the user relayed a group rider's message to another group rider
            if (messageToCheck.RelayedBySenderId.HasValue)
            {
                return true;
            }

            // if any of the incoming messages get relayed, then we should remove all relayed incoming messages and only use the relayed ones
            if (matchingSentMessages.Any(a => a.RelayedBySenderId.HasValue))
            {
                return true;
            }

            return false;
        }

        public void UpdateGroupRideHelpAlertStatus(GroupRideStatus updatedStatus)
        {
            // Each nearby rider becomes one alert entry carrying its help state, so the list holds
            // riders whether or not they are in a help alert.
            var updatedGroupRideAlerts = updatedStatus?.NearbyRiders?.Select(rider => new GroupRideAlert
            {
                Id = rider.Guid,
                RiderId = rider.RiderId,
                RiderName = rider.Handle,
                RiderColor = rider.Color == null ? EntityColor.Blue : (EntityColor)rider.Color,
                IsInHelpAlert = rider.IsInHelpAlert
            }).ToList();

            // Appends to the existing alert list rather than replacing it.
            updatedStatus.UpdatedAlertMessageRooms.AddRange(updatedGroupRideAlerts);
        }

        /// <summary>
        /// Deletes the group ride status for the specified device.
        /// </summary>
        public async Task DeleteStatus(string deviceId, CancellationTokenSource tokenSource = null)
        {
            // The device id is appended straight into the query string; no TrackerTimeout is
            // applied and failures are only logged.
            string url = BaseGroupRideRoute + "/status-item?deviceId=" + deviceId;

            try
            {
                using (HttpResponseMessage response = await this.MakeDeleteRequest(url, tokenSource: tokenSource))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to delete group ride status for device '" + deviceId + "': " + e.Message);
            }
        }
        /// <summary>
        /// Unlike most methods here, failures propagate: EnsureSuccessStatusCode throws
        /// HttpRequestException on a non-success status, and request exceptions are not caught.
        /// </summary>
        public async Task SendGroupMessage(NewGroupMessageDto newGroupMessage, CancellationTokenSource token = null)
        {
            (await this.MakePostRequest(GroupMessageRoute, newGroupMessage, token)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Replaces the device sharing settings with a PUT and, like SendGroupMessage, lets
        /// failures reach the caller.
        /// </summary>
        public async Task UpdateDeviceSharing(IEnumerable<GroupSummaryDeviceDto> devices, CancellationTokenSource token = null)
        {
            (await this.MakePutRequest(GroupDeviceSharingRoute, devices, token)).EnsureSuccessStatusCode();
        }

        // Get Group Messages related to user's device
        public async Task<GroupMessageRoom> GetGroupMessages(Guid groupId, string deviceId, CancellationTokenSource token = null)
        {
            GroupMessageRoom result = null;

            var queryString = new QueryStringCollection();

            bool foundNextMessagesAfter = false;
            // With a null deviceId neither groupId nor deviceId is sent, the stored room is not
            // consulted, and the request falls back to the 200-message cap.
            if (deviceId != null)
            {
                queryString.Add("groupId", groupId.ToString());
                queryString.Add("deviceId", deviceId);

                // get the messages after the most recent message. all messages are in the same room
                GroupMessageRoom room = await groupMessageRoomRepository.Get(groupId.ToString(), false);
                if (room != null && room.NextMessagesAfter != DateTime.MinValue)
                {
                    // The stored room becomes the default result, so a No Content reply or a
                    // failed request returns the locally stored room, while without a stored
                    // cursor those cases return null.
                    result = room;
                    queryString.Add("messagesAfter", room.NextMessagesAfter.ToUniversalTime().ToString("O"));
                    foundNextMessagesAfter = true;
                }
            }

            if (!foundNextMessagesAfter)
            {
                queryString.Add("maxMessageCount", "200");
            }

            try
            {
                using (HttpResponseMessage response = await this.MakeGetRequest(GroupMessageRoute, token, queryString))
                {
                    response.EnsureSuccessStatusCode();

                    // The check compares the reason phrase text rather than the status code, so it
                    // depends on the server sending exactly "No Content".
                    if (response.ReasonPhrase != "No Content")
                    {
                        // load group room messages
                        var roomDto = await response.DeserializeResponse<GroupMessageRoomDto>();
                        // The server's room replaces the stored one as the result; it carries only
                        // the messages newer than the cursor.
                        result = roomDto.ToGroupMessageRoom();

                        // Awaited, so the room is fully processed before it is returned:
                        await MassageAndStoreGroupMessageRoomData(result);
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve group messages.");
            }

            return result;
        }

        public async Task<List<GroupMessageRoom>> GetAllGroupMessages(string deviceId, CancellationTokenSource token = null)
        {
            var queryString = new QueryStringCollection();
            // deviceId is sent even when null; no groupId is sent, so the server answers for all
            // of the device's groups.
            queryString.Add("deviceId", deviceId);

            // calculate nextMessagesAfter from lowest NextMessagesAfter among the rooms that have one
            DateTime nextMessagesAfter = DateTime.MinValue;
            // Rooms are loaded from local storage only to compute the cursor; which rooms are
            // returned depends solely on the response.
            var rooms = await groupMessageRoomRepository.GetAll();
            if (rooms != null && rooms.Count() > 0)
            {
                // One cursor serves every room: the earliest NextMessagesAfter found in any of them,
                // so no room misses messages. Messages a room already holds come again and are
                // stored over their copies by MessageId.
                nextMessagesAfter = rooms.Where(a => a.NextMessagesAfter != DateTime.MinValue).Select(a => a.NextMessagesAfter).DefaultIfEmpty(DateTime.MinValue).Min();
            }

            // If no stored room has a cursor, the DefaultIfEmpty branch leaves MinValue and the
            // request is capped at 200 messages instead.
            if (nextMessagesAfter != DateTime.MinValue)
            {
                queryString.Add("messagesAfter", nextMessagesAfter.ToUniversalTime().ToString("O"));
            }
            else
            {
                queryString.Add("maxMessageCount", "200");
            }

            // Holds only the rooms returned in this response and stays empty on failure or No
            // Content.
            var groupMessageRooms = new List<GroupMessageRoom>();
            try
            {
                using (HttpResponseMessage response = await this.MakeGetRequest(GroupAllMessagesRoute, token, queryString))
                {
                    response.EnsureSuccessStatusCode();

                    // if devices within the groups are sending messages, then messages will be in the response
                    // these are the messages after the most recent message in this device's storage
                    if (response.ReasonPhrase != "No Content")
                    {
                        var responses = await response.DeserializeResponse<List<GroupMessageRoomDto>>();

                        // populate/update the local data room
                        foreach (GroupMessageRoomDto dto in responses)
                        {
                            GroupMessageRoom room = dto.ToGroupMessageRoom();
                            // Each room is processed and stored before the next one, so messages
                            // upserted from an earlier room are visible to the duplicate check for
                            // later rooms.
                            await MassageAndStoreGroupMessageRoomData(room);

                            groupMessageRooms.Add(room);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve all group messages.");
            }

            return groupMessageRooms;
        }

        /// <summary>
        /// Joins an existing group.
        /// </summary>
        private async Task<JoinGroupResult> JoinGroup(Guid groupId, GroupUpdateDto updateDto, CancellationTokenSource token)
        {
            // Error is kept for any status other than 204 or 401 and for any exception.
            JoinGroupResult result = JoinGroupResult.Error;

            string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", GroupRoute, groupId.ToString(), GroupMember);

            try
            {
                using (HttpResponseMessage response = await this.MakePutRequest(url, updateDto, token))
                {
                    // 204 No Content means the join succeeded, and 401 Unauthorized is read as a
                    // wrong passcode or invitation code.
                    if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    {
                        result = JoinGroupResult.Joined;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        result = JoinGroupResult.InvalidPasscode;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, string.Format("Failed to join group '{0}': {1}", groupId, e.Message));
            }

            return result;
        }
    }
}
