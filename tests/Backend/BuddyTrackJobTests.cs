using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;
using AppConfig = DalleVik.Portable.AppConfig;
using Host = DalleVik.Tests.Droid.HostRowTapTests.Host;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Backend;

/// <summary>BuddyTrack: each rider's position put through the app's rider client comes back to the others as a nearby rider.
/// The backends started in one process share their store, so each test keeps its riders far from the other's.</summary>
[Collection(nameof(BackendVehiclesJobTests))]
public class BuddyTrackJobTests
{
    /// <summary>Starts a backend (with the settings given) and gives the job a way to sign riders in (each with stores of their own), pointing the app's settings at it meanwhile.</summary>
    static async Task WithBackend(Func<Func<string, Task<UserRepository>>, Task> job, params string[] args)
    {
        var root = await StartBackend(args);
        var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
        (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
        try
        {
            await job(async name =>
            {
                var login = await new DroidOidcClient(new Localization()).LoginAsync(Guid.NewGuid() + "@example.com");
                var store = Store(":memory:");
                var users = new UserRepository(store, new ConfigurationRepository(store));
                await users.Upsert(u => (u.AccessToken, u.Username) = (login.AccessToken, name));
                return users;
            });
        }
        finally
        {
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
        }
    }

    static Task<BuddyTrackRiderDto> Put(UserRepository rider, double latitude, int radius = 0) => new BuddyTrackRiderServiceClient(rider, null, null).Put(new BuddyTrackRiderDto
        { Location = new GeoCoordinate(latitude, -93.0), LocationTimestamp = DateTime.UtcNow, Speed = 0, Heading = 90 }, radius);

    /// <summary>With group tracking on, the rider's position goes up and the other rider who put theirs comes back and is put on the map,
    /// also one whose position went up without a time (LocationTimestamp null), who comes back without one.</summary>
    [Theory]
    [InlineData(60.003, true)]
    [InlineData(61.003, false)]
    public Task WithGroupTrackingOnTheOtherRiderIsPutOnTheMap(double other, bool timed) => WithBackend(async signIn =>
    {
        MainLoop();
        var ann = await signIn("Ann");
        await (timed ? Put(ann, other)
            : new BuddyTrackRiderServiceClient(ann, null, null).Put(new BuddyTrackRiderDto { Location = new GeoCoordinate(other, -93.0) }));
        var map = Fake<IMapOperations>();
        var pins = new BuddyTrackAnnotationManager { MapOperations = map };
        var bob = await signIn("Bob");
        var tracking = new BuddyTrackServiceBase(bob, Fake<ILocationService>(), new BuddyTrackRiderServiceClient(bob, null, null), Fake<IBuddyTrackGroupServiceClient>())
            { MapOperations = map };
        await tracking.StartGroupRideTracking();
        try
        {
            tracking.Publish(new LocationUpdateMessage(LocationSensor.PhoneGPS, DateTime.UtcNow, Distance.InMeters(5))
                { Position = new Position(other - 0.003, -93.0), Speed = Speed.InKilometersPerHour(0), Heading = Angle.InDegrees(0) });
            bool Shown() => ((Stand)(object)map).Calls.ToArray().Where(c => c.Name == "AddAnnotations")
                .SelectMany(c => (IEnumerable<Annotation>)c.Args[0]).Any(a => Math.Round(a.GeoCoordinate.Latitude, 4) == other);
            for (int i = 0; i < 100 && !Shown(); i++)
                await Task.Delay(50);
            Assert.True(Shown());
        }
        finally
        {
            tracking.StopGroupRideTracking();
            GC.KeepAlive(pins);
        }
    });

    /// <summary>Two riders' apps (the host as the README starts it) with Group Tracking on: each map shows the other rider's pin with the other's initial,
    /// which keeps its number over the other's updates; Group Tracking off on one stops its updates.</summary>
    [Fact]
    public Task TwoRidersKeepEachOthersPinOverUpdatesAndGroupTrackingOffStopsThem()
    {
        var users = new[] { Guid.NewGuid() + "@example.com", Guid.NewGuid() + "@example.com" };
        return WithBackend(async signIn =>
        {
            using var first = new Host(AppConfig.Settings.TrailApiBaseUrl, users[0]);
            using var second = new Host(AppConfig.Settings.TrailApiBaseUrl, users[1]);
            await Task.WhenAll(first.SignIn(), second.SignIn());
            foreach (var (host, latitude) in new[] { (first, "50"), (second, "50.003") })
                await host.Type($"location {latitude} -93.0", "ShowBuddyTrackCommand", "toggle 1", "DoneCommand");
            async Task<string> Pin(Host host, string at, string rider)
            {
                string pin = "";
                await host.Until("no pin at " + at, l => (pin = Regex.Match(l, $@"^\[show\] \d+\. annotation (\d+) {char.ToUpperInvariant(rider[0])} at {Regex.Escape(at)} -93$").Groups[1].Value) != "", "show");
                return pin;
            }
            var watcher = await signIn("Watcher");
            async Task<DateTime?> SecondsTime() => (await Put(watcher, 10.0)).NearbyRiders.SingleOrDefault(r => r.Location.Latitude == 50.003)?.LocationTimestamp;

            var (onFirst, onSecond) = (await Pin(first, "50.003", users[1]), await Pin(second, "50", users[0]));
            var times = new HashSet<DateTime?> { await SecondsTime() };
            for (int i = 0; i < 100 && times.Count < 3; i++, await Task.Delay(200))
                times.Add(await SecondsTime());
            Assert.Equal((3, onFirst, onSecond), (times.Count, await Pin(first, "50.003", users[1]), await Pin(second, "50", users[0])));

            await second.Type("ShowBuddyTrackCommand", "toggle 1", "DoneCommand");
            var stopped = await SecondsTime();
            await Task.Delay(6000);
            Assert.Equal(stopped, await SecondsTime());
        }, users.Select(u => $"--Roles:{u}:0=ROLE_PreviewFeatureUser").ToArray());
    }

    /// <summary>A radius above 0 leaves out the riders farther than that many metres; 0 sets no limit; the rider is not among their own nearby riders.</summary>
    [Fact]
    public Task NearbyRidersAreThoseWithinTheRadiusAndAllForNone() => WithBackend(async signIn =>
    {
        var me = await signIn("Me");
        await Put(await signIn("Near"), 45.003);
        await Put(await signIn("Far"), 45.5);
        Assert.Equal(new[] { 45.003 }, (await Put(me, 45.0, 1000)).NearbyRiders.Select(r => r.Location.Latitude));
        var all = (await Put(me, 45.0)).NearbyRiders.Select(r => r.Location.Latitude).ToList();
        Assert.True(all.Contains(45.003) && all.Contains(45.5) && !all.Contains(45.0), string.Join(", ", all));
    });
}
