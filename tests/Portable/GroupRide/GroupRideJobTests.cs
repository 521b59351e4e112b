/*
 * Runs the backend in this process on free ports, points the app's trail API and sign-in URLs at
 * it, and drives real group ride clients against it. InitializeAsync starts the backend and waits
 * for its sign-in discovery document; DisposeAsync puts the saved URLs back, because
 * AppConfig.Settings is static and every test sees it. Rider signs an account in through the
 * Android sign-in client and builds a GroupRideServiceClient over an in-memory cache, with Auth
 * holding its tokens. The tests create and join groups, post positions, and send and fetch group
 * messages, checking what the other rider gets back; one test works on
 * GroupRideStatus.UpdateStatus alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Storage;
using Xunit;
using DalleVik.Tests.RemoteOperations;

namespace DalleVik.Tests.Portable.GroupRide;

/// <summary>Two riders' app clients against the backend (stubs/Backend); it points AppConfig's URLs at it, so it runs with the other backend tests.</summary>
[Collection("BackendVehiclesJobTests")]
public class GroupRideJobTests : IAsyncLifetime
{
    /// <summary>
    /// Keeps the auth state in memory: Get returns the held state, Upsert applies the change to
    /// that same object, and Delete reports success without clearing anything.
    /// </summary>
    internal sealed class Auth : IAuthStateService
    {
        public AuthState CurrentAuthenticatedUser { get; } = new AuthState();
        public AuthenticationState CurrentState => CurrentAuthenticatedUser.CurrentState();
        public User CurrentUser { get; set; }
        public Task<AuthState> Get() => Task.FromResult(CurrentAuthenticatedUser);
        public Task Upsert(Action<AuthState> upsertAction) { upsertAction(CurrentAuthenticatedUser); return Task.CompletedTask; }
        public Task<bool> Delete() => Task.FromResult(true);
    }

    (string Trail, string Oidc) saved;

    public async Task InitializeAsync()
    {
        // Two separate free ports are used, one for HTTP passed as --Port and one for the
        // backend's MQTT listener.
        int port = RemoteOpsTestHost.FreePort();
        // Main is static and non-public, so it is found through reflection; invoking it gives the
        // task of the running host, which is awaited only if the host stops before it answers.
        var main = Assembly.Load("Backend").GetType("Backend.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        var run = (Task)main.Invoke(null, new object[] { new[] { $"--Port={port}", $"--Mqtt:Port={RemoteOpsTestHost.FreePort()}" } });
        var root = $"http://127.0.0.1:{port}";
        // The current values are kept for DisposeAsync. The trail API gets the full URL with a
        // trailing slash, while the sign-in domain has no scheme, as host:port/oidc.
        saved = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
        (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", $"127.0.0.1:{port}/oidc");
        using var http = new HttpClient();
        // Polls the discovery document every 100 ms while the host task runs. From the 101st
        // failed try the filter no longer catches, so the HttpRequestException ends the set-up
        // after roughly 10 s; the first success returns at once.
        for (int i = 0; !run.IsCompleted; i++)
        {
            try { (await http.GetAsync(root + "/oidc/.well-known/openid-configuration")).EnsureSuccessStatusCode(); return; }
            catch (HttpRequestException) when (i < 100) { await Task.Delay(100); }
        }
        // Reached only when the host task finished before answering; awaiting it rethrows what
        // stopped it if it faulted.
        await run;
    }

    public Task DisposeAsync()
    {
        (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = saved;
        return Task.CompletedTask;
    }

    /// <summary>A signed-in rider's group ride client, as the app builds it.</summary>
    static async Task<GroupRideServiceClient> Rider(string email)
    {
        // Signs in by email against the sign-in domain set above; if the login fails, its error
        // text becomes the assertion message.
        var login = await new DroidOidcClient(new Backend.BackendVehiclesJobTests.Localization()).LoginAsync(email);
        Assert.False(login.IsError, login.Error);
        var auth = new Auth();
        // Stores the login's refresh and access tokens in the in-memory auth state that is handed
        // to the client below.
        auth.CurrentAuthenticatedUser.LogIn(login.RefreshToken, login.AccessToken, "install");
        var cache = BlobCache.InMemory;
        var configs = new ConfigurationRepository(cache);
        // A configuration Guid is set only when the stored one is empty, so an existing Guid is
        // kept.
        await configs.Upsert(c => c.Guid = c.Guid == Guid.Empty ? Guid.NewGuid() : c.Guid);
        var config = new ConfigurationService(configs, new ThreadInvocationHelper());
        var features = new FeatureService(new UserRepository(cache, new ConfigurationRepository(cache)), new ConfigurableFeatureFlagsRepository(cache, null, null));
        // Waits up to 100 × 20 ms = 2 s for ConfigurationService to load a configuration; if it
        // times out, the client is built anyway.
        for (int i = 0; config.CurrentConfiguration == null && i < 100; i++) await Task.Delay(20);
        return new GroupRideServiceClient(new HttpClient(), auth, features, config, new GroupMessageRoomRepository(cache, null, null), new GroupMessageRepository(cache, null, null));
    }

    /// <summary>
    /// Builds one position stamped now and converts it to the DTO list that PostStatus takes.
    /// </summary>
    static List<TimeStampedPositionDto> At(double lat, double lon) => new List<TimeStampedPosition> { new TimeStampedPosition(lat, lon, DateTime.UtcNow) }.ToPositions();

    /// <summary>A rider creates a private group, a second joins it with its passcode (not without), and each sees the other's last position.</summary>
    [Fact]
    public async Task Riders_in_a_group_ride_see_each_others_position()
    {
        var (leader, follower) = (await Rider("leader@example.com"), await Rider("follower@example.com"));
        var group = new Group { Id = Guid.NewGuid(), Name = "Sunday loop", IsPrivate = true, Passcode = "1234" };
        Assert.Equal(CreateGroupResult.Created, await leader.CreateGroup(group));
        // The wrong passcode is tried first and must be refused before the right one admits the
        // follower.
        Assert.Equal(JoinGroupResult.InvalidPasscode, await follower.JoinGroup(new Group { Id = group.Id, Passcode = "0000" }));
        Assert.Equal(JoinGroupResult.Joined, await follower.JoinGroup(new Group { Id = group.Id, Passcode = "1234" }));

        var (leaderDevice, followerDevice) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        var groups = new List<Guid> { group.Id };
        // Every post names the same single group and the Android phone device type; the returned
        // status carries the riders the backend reports back.
        Task<GroupRideStatus> Post(GroupRideServiceClient rider, string handle, List<TimeStampedPositionDto> at, string device)
            => rider.PostStatus(false, new GroupRideStatus { Handle = handle }, null, at, device, DeviceType.AndroidPhone, null, DateTime.UtcNow, null, false, groups);
        // The leader posts first, so the backend already holds their position when the follower
        // posts.
        await Post(leader, "Lead", At(61.1, 10.4), leaderDevice);

        // Single also shows that the follower is not listed among its own nearby riders, since the
        // leader alone fills the list.
        var other = Assert.Single((await Post(follower, "Follow", At(61.0, 10.3), followerDevice)).NearbyRiders);
        Assert.Equal(("Lead", leaderDevice), (other.Handle, other.DeviceId));
        Assert.Equal((61.1, 10.4), (other.GeoCoordinate.Latitude, other.GeoCoordinate.Longitude));
        // The leader's next post, moved east, gets the follower back.
        Assert.Equal("Follow", Assert.Single((await Post(leader, "Lead", At(61.1, 10.5), leaderDevice)).NearbyRiders).Handle);
    }

    /// <summary>A rider whose updates paused shows gray while out of touch, and their own colour again once fresh positions come (updates carry no colour).</summary>
    [Fact]
    public void A_rider_back_in_touch_gets_their_colour_back()
    {
        var rider = Guid.NewGuid();
        // The rider starts as Red at a current time; the updates built by Update leave Color
        // unset.
        var me = new GroupRideStatus { NearbyRiders = { new GroupStatusUpdate { Id = rider, Color = EntityColor.Red, Time = DateTime.UtcNow }.ToGroupRideStatus() } };
        GroupRideStatus Update(DateTime time) => new GroupRideStatus { NearbyRiders = { new GroupStatusUpdate { Id = rider, Time = time }.ToGroupRideStatus() } };

        // An update 30 minutes old must turn the entry Gray, so that age counts as out of touch.
        me.UpdateStatus(Update(DateTime.UtcNow.AddMinutes(-30)));
        Assert.Equal(EntityColor.Gray, me.NearbyRiders.Single().Color);
        // A fresh update that carries no colour must bring Red back, so the earlier colour has to
        // outlast the gray phase.
        me.UpdateStatus(Update(DateTime.UtcNow));

        Assert.Equal(EntityColor.Red, me.NearbyRiders.Single().Color);
    }

    /// <summary>A message sent to the group reaches another member's room, marked as from the sending device.</summary>
    [Fact]
    public async Task A_group_message_reaches_the_other_members()
    {
        var (sender, reader) = (await Rider("sender@example.com"), await Rider("reader@example.com"));
        // This id is never created as a group; the message is posted and fetched by the id alone.
        var groupId = Guid.NewGuid();
        // The sender's id is kept as a Guid because the reader's copy reports FromSenderId as one;
        // the reader's id is a string for GetGroupMessages.
        var (senderDevice, readerDevice) = (Guid.NewGuid(), Guid.NewGuid().ToString());
        var message = new GroupMessage { GroupId = groupId, MessageId = Guid.NewGuid(), MessageSegments = new List<string> { "Fuel stop at the lake" } };
        var dto = message.ToNewGroupMessageDto();
        dto.DeviceId = senderDevice.ToString();
        await sender.SendGroupMessage(dto);

        var room = await reader.GetGroupMessages(groupId, readerDevice);

        // Single: the room this reader fetches holds exactly this message.
        var got = Assert.Single(room.LastReceivedMessages);
        Assert.Equal((message.MessageId, senderDevice, "Fuel stop at the lake"), (got.MessageId, got.FromSenderId, got.MessageSegments.Single()));
    }

    /// <summary>A member of two groups whose rooms were last read at different times gets, in one fetch of all rooms, the message the earlier-read room has not seen.</summary>
    [Fact]
    public async Task Fetching_all_rooms_brings_the_message_a_lagging_room_missed()
    {
        var (sender, reader) = (await Rider("poster@example.com"), await Rider("member@example.com"));
        var (lagging, leading) = (new Group { Id = Guid.NewGuid(), Name = "Coast" }, new Group { Id = Guid.NewGuid(), Name = "Hills" });
        // The reader creates both groups; the sender joins neither.
        Assert.Equal(CreateGroupResult.Created, await reader.CreateGroup(lagging));
        Assert.Equal(CreateGroupResult.Created, await reader.CreateGroup(leading));
        var readerDevice = Guid.NewGuid().ToString();
        // Reading the lagging room before the message is sent leaves its last read earlier than
        // the message.
        await reader.GetGroupMessages(lagging.Id, readerDevice);
        var message = new GroupMessage { GroupId = lagging.Id, MessageId = Guid.NewGuid(), MessageSegments = new List<string> { "Wait at the bridge" } };
        var dto = message.ToNewGroupMessageDto();
        dto.DeviceId = Guid.NewGuid().ToString();
        await sender.SendGroupMessage(dto);
        // The leading room is read after the send, so the two rooms' last reads fall on either
        // side of the message.
        await reader.GetGroupMessages(leading.Id, readerDevice);

        // One call for all rooms must still give the lagging room the message that its own earlier
        // read missed.
        var rooms = await reader.GetAllGroupMessages(readerDevice);

        Assert.Equal(message.MessageId, Assert.Single(rooms.Single(r => r.GroupId == lagging.Id).LastReceivedMessages).MessageId);
    }
}
