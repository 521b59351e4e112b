/*
 * Five end-to-end tests of ride planning and recording. Two run inside WithSignedInRider, which
 * starts the stubbed backend in-process, points the app's shared trail, routing and sign-in
 * settings at it, and signs in before running the test body. Those two check that a planned ride
 * and a recorded ride reach the server. The others check, without a server, how the planned-ride
 * drawer handles a tap on a stop, how a deleted bend between stops is handled, and how a
 * planned-ride cell is rebound. PlanningParts builds the in-memory configuration, planned-ride
 * store and ride-type service the planning service needs.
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
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;
using static DalleVik.Tests.RemoteOperations.RemoteOpsTestHost;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;

namespace DalleVik.Tests.Portable.Planning;

/// <summary>The planning jobs against the backend stand-in; they point AppConfig's shared URLs at it, so they run with the other backend tests.</summary>
[Collection("BackendVehiclesJobTests")]
public class PlanningJobTests
{
    /// <summary>Starts stubs/Backend on a free port, points the trail and routing APIs and sign-in at it and signs a rider in.</summary>
    static async Task WithSignedInRider(Func<GroupRide.GroupRideJobTests.Auth, Task> job)
    {
        // FreePort picks the backend's HTTP port; a second call below picks its MQTT port.
        int port = FreePort();
        // The backend's Main is static and non-public, so it is found by reflection and run in
        // this process.
        var main = Assembly.Load("Backend").GetType("Backend.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        // The returned Task keeps running while the backend serves; it completes only if the
        // backend stops.
        var run = (Task)main.Invoke(null, new object[] { new[] { $"--Port={port}", $"--Mqtt:Port={FreePort()}" } });
        var root = $"http://127.0.0.1:{port}";
        using (var http = new HttpClient())
            for (int i = 0; ; i++)
            {
                // Waits for the OIDC discovery document, retrying every 100 ms. The filter stops
                // retrying after 100 tries or once the backend's task has completed, and the
                // exception then escapes.
                try { (await http.GetAsync(root + "/oidc/.well-known/openid-configuration")).EnsureSuccessStatusCode(); break; }
                catch (HttpRequestException) when (i < 100 && !run.IsCompleted) { await Task.Delay(100); }
            }
        var s = DalleVik.Portable.AppConfig.Settings;
        // The three shared settings are saved here and restored in finally, so other tests see the
        // old values whether or not the job fails.
        var saved = (s.TrailApiBaseUrl, s.RoutingApiBaseUrl, s.Auth0DomainName);
        (s.TrailApiBaseUrl, s.RoutingApiBaseUrl, s.Auth0DomainName) = (root + "/trail/", root + "/routing/", root.Replace("http://", "") + "/oidc");
        try
        {
            var login = await new DroidOidcClient(new Backend.BackendVehiclesJobTests.Localization()).LoginAsync("planner@example.com");
            var auth = new GroupRide.GroupRideJobTests.Auth();
            // The tokens from the stub's sign-in are put into the auth object the clients read.
            auth.CurrentAuthenticatedUser.LogIn(login.RefreshToken, login.AccessToken, "install");
            await job(auth);
        }
        finally
        {
            (s.TrailApiBaseUrl, s.RoutingApiBaseUrl, s.Auth0DomainName) = saved;
        }
    }

    /// <summary>Stands in for the held Synchronizer2.Synchronizer: a model given to it is stored at its remote source.</summary>
    sealed class RemoteStore<TModel>(ISynchronizableSource<TModel> remote) : ISynchronizer where TModel : ISynchronizable
    {
        /// <summary>
        /// The model is cast through object to TModel, so a model of another type throws
        /// InvalidCastException. The report returned is empty.
        /// </summary>
        public async Task<SyncReport> Synchronize<T>(T model, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) where T : ModelBase, ISynchronizable
        {
            await remote.StoreModel((TModel)(object)model);
            return new SyncReport();
        }
        /// <summary>
        /// The remaining overloads throw NotSupportedException, so a call to any of them fails the
        /// test.
        /// </summary>
        public Task<SyncReport> Synchronize(SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) => throw new NotSupportedException();
        public Task<SyncReport> Synchronize<T>(Guid id, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) where T : ModelBase, ISynchronizable => throw new NotSupportedException();
        public Task<SyncReport> Synchronize<T>(IEnumerable<Guid> ids, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) where T : ModelBase, ISynchronizable => throw new NotSupportedException();
        public Task<SyncReport> Synchronize<T>(IEnumerable<T> models, SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) where T : ModelBase, ISynchronizable => throw new NotSupportedException();
        public Task<SyncReport> Synchronize<T>(SyncType syncType = SyncType.CVC, bool syncSummaryDataOnly = false) where T : ModelBase, ISynchronizable => throw new NotSupportedException();
        public Task<DateTime?> GetLastSynchronized<T>() where T : ModelBase, ISynchronizable => throw new NotSupportedException();
    }

    /// <summary>The configuration, the V2 planned-ride store and the ride types that RidePlanningService is built on, as the app makes them.</summary>
    static async Task<(ConfigurationService Config, DalleVik.Portable.Storage.V2.PlannedRideRepository Rides, RideTypeService RideTypes)> PlanningParts(EventHub hub, ThreadInvocationHelper threads)
    {
        // The user repository gets its own configuration repository; the one made next is the one
        // ConfigurationService reads.
        var users = new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory));
        var configs = new ConfigurationRepository(BlobCache.InMemory);
        // An upsert that changes nothing, made before ConfigurationService is built on this
        // repository.
        await configs.Upsert(c => { });
        var config = new ConfigurationService(configs, threads);
        var rides = new DalleVik.Portable.Storage.V2.PlannedRideRepository(BlobCache.InMemory,
            new DalleVik.Portable.Storage.V2.PlannedRideFileRepository(new XamarinEssentialsService()), hub, new InMemoryDataCache<PlannedRide>());
        // The ride types come from a FeatureService over the user repository and an in-memory
        // feature-flag repository, sharing the same hub and threads.
        return (config, rides, new RideTypeService(users, config, new FeatureService(users, new ConfigurableFeatureFlagsRepository(BlobCache.InMemory, hub, new InMemoryDataCache<ConfigurableFeatureFlags>())), null, threads, hub));
    }

    /// <summary>A ride planned with two stops and the routed segments between them is saved and reaches the rider's planned rides on the server.</summary>
    [Fact]
    public Task A_ride_planned_with_two_stops_is_routed_saved_and_uploaded() => WithSignedInRider(async auth =>
    {
        var hub = new EventHub(new Prism.Events.EventAggregator());
        var threads = new ThreadInvocationHelper();
        var (config, rides, rideTypes) = await PlanningParts(hub, threads);
        // The client is both the remote source RemoteStore writes to and the reader used to check
        // the server afterwards.
        var client = new DalleVik.Portable.Services.V2.PlannedRideServiceClient(rides, null, auth);
        var sync = new RemoteStore<PlannedRide>(client);
        // The planned-ride service and the planning service both sync through RemoteStore, so a
        // save stores the ride on the backend through the client.
        var planning = new RidePlanningService(hub, new DalleVik.Portable.Services.V2.PlannedRideService(rides, sync), null, null, null, null,
            new RoutingServiceClient(null, auth), config, rideTypes, sync, null, auth, threads);

        // The persisted setting is loaded asynchronously; this polls every 10 ms, with no limit,
        // until it has a value.
        while (await config.GetPersistedProperty<bool>("SnappingToTrailsEnabled") == null)
            await Task.Delay(10);
        await planning.StartRidePlanningMode();
        GeoCoordinate start = new GeoCoordinate(60.10, 10.10), end = new GeoCoordinate(60.20, 10.30);
        planning.AddStopToPlannedRide(PlannedRideFeatureCollection.CreateStopFeature(start, name: "Trailhead"), null);
        // The route between the two stops comes from the stub's routing API through
        // RoutingServiceClient.
        var routed = await planning.GetRouteFromGroundGuidance(new[] { Tuple.Create<ILatLon, ILatLon>(start, end) });
        // The routes found become the segments that join the first stop to Camp.
        planning.AddStopToPlannedRide(PlannedRideFeatureCollection.CreateStopFeature(end, name: "Camp"), routed.SelectMany(r => r.Routes));
        await planning.Save();

        // The rider must have exactly one planned ride on the server, the one just planned.
        var uploaded = Assert.Single(await client.GetWithPositions());
        Assert.Equal(planning.InProgressPlannedRide.Guid, uploaded.Guid);
        Assert.False(string.IsNullOrWhiteSpace(uploaded.Name));
        Assert.Equal(new[] { "Trailhead", "Camp" }, uploaded.FeatureCollection.Waypoints.Select(w => ((PlannedRideFeatureWaypointProperties)w.Properties).Name));
        // Two of the features are the stops, so more than three means at least two others.
        Assert.True(uploaded.FeatureCollection.Count > 3, "the routed segments between the stops are kept");
        // The local V2 store also holds exactly one ride with the same Guid.
        Assert.Equal(uploaded.Guid, Assert.Single(await rides.GetAll()).Guid);
    });

    /// <summary>On a planned ride's drawer, tapping a named stop that follows an unnamed waypoint opens that stop's drawer.</summary>
    [Fact]
    public async Task Tapping_a_named_stop_after_an_unnamed_waypoint_opens_its_drawer()
    {
        TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
        var hub = new EventHub(new Prism.Events.EventAggregator());
        // Every dependency is a fake that returns its return type's empty value.
        var drawer = new DalleVik.Portable.PageModels.PlannedRideDrawerViewModel(Fake<DalleVik.Portable.Services.V2.IPlannedRideService>(),
            Fake<DalleVik.Portable.Services.Share.IExternalShareService>(), Fake<ISynchronizer>(), Fake<IAuthenticationService>(), Acr.UserDialogs.UserDialogs.Instance,
            Fake<IConfigurationService>(), Fake<IVehicleDisplayService>(), hub, Fake<DalleVik.Portable.PageModels.ITopDrawerNavigationService>(), Fake<IFeatureService>(),
            Fake<INavigationService>(), Fake<IRidePlanningService>(), Fake<IRideTypeService>(), new ThreadInvocationHelper());
        // The first stop has no name; the second is named Camp.
        drawer.PlannedRide = new PlannedRide { FeatureCollection = new PlannedRideFeatureCollection {
            PlannedRideFeatureCollection.CreateStopFeature(new GeoCoordinate(60.10, 10.10)), PlannedRideFeatureCollection.CreateStopFeature(new GeoCoordinate(60.20, 10.30), name: "Camp") } };
        DalleVik.Portable.Models.Messages.ShowMapDrawerMessage shown = null;
        // Captures the drawer message the tap publishes on the hub; if none is published, shown
        // stays null and the casts below fail.
        hub.SubscribeWithKeepAlive<DalleVik.Portable.Models.Messages.ShowMapDrawerMessage>(m => shown = m);

        // Assert.Single requires that the drawer lists just one stop to tap.
        await drawer.ChildItemTappedCommand.ExecuteAsync(Assert.Single(drawer.PlannedRideStops));

        // The message's parameter is unwrapped from the navigation arguments down to the stop it
        // names.
        var stop = ((DalleVik.Portable.Models.Parameters.PlannedRideStopViewModelArguments)((ShowNavigationDrawerArguments)shown.DrawerNavigationParameter).Parameter).RouteStop;
        Assert.Equal("Camp", ((PlannedRideFeatureWaypointProperties)stop.CurrentWaypoint.Properties).Name);
    }

    /// <summary>Deleting a bend between two stops while snapping to tracked rides is on and no ride is recorded joins the stops with a straight line again.</summary>
    [Fact]
    public async Task A_bend_deleted_with_snapping_to_rides_on_and_no_rides_recorded_leaves_the_stops_joined()
    {
        MainLoop();
        var hub = new EventHub(new Prism.Events.EventAggregator());
        var threads = new ThreadInvocationHelper();
        var (config, rides, rideTypes) = await PlanningParts(hub, threads);
        // No synchronizer or routing client is given, so nothing here reaches a server.
        var planning = new RidePlanningService(hub, new DalleVik.Portable.Services.V2.PlannedRideService(rides, null), null, null, null, null, null, config, rideTypes, null, null,
            new GroupRide.GroupRideJobTests.Auth(), threads);

        // Same wait for the persisted setting as in the upload test.
        while (await config.GetPersistedProperty<bool>("SnappingToTrailsEnabled") == null)
            await Task.Delay(10);
        await planning.StartRidePlanningMode();
        await planning.SetSnapToTrails(false);
        // Snapping is switched from trails to tracked rides, and this store holds no recorded
        // rides to snap to.
        await planning.SetSnapToTrackedRides(true);
        GeoCoordinate start = new GeoCoordinate(60.10, 10.10), via = new GeoCoordinate(60.15, 10.20), end = new GeoCoordinate(60.20, 10.30);
        var bend = PlannedRideFeatureCollection.CreateViapointFeature(via);
        planning.AddStopToPlannedRide(PlannedRideFeatureCollection.CreateStopFeature(start, name: "Trailhead"), null);
        // Each stop after the first is added with a straight two-point segment from the point
        // before it.
        planning.AddStopToPlannedRide(bend, new[] { PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate> { start, via }) });
        planning.AddStopToPlannedRide(PlannedRideFeatureCollection.CreateStopFeature(end, name: "Camp"), new[] { PlannedRideFeatureCollection.CreateRouteSegmentFeature(new List<GeoCoordinate> { via, end }) });

        await planning.DeleteControlPoint(bend);

        // The bend must be gone, with route segments still joining what remains.
        Assert.DoesNotContain(bend, planning.InProgressPlannedRide.FeatureCollection);
        Assert.NotEmpty(planning.InProgressPlannedRide.FeatureCollection.RouteSegments);
    }

    /// <summary>A planned-ride row given another row's item (here a first-version planned ride) shows that item's name, not the ride it showed before.</summary>
    [Fact]
    public void A_planned_ride_row_given_another_item_shows_its_name()
    {
        MainLoop();
        var container = TinyIoC.TinyIoCContainer.Current;
        // Registers in the shared container the file system, graphics service, hub and
        // device-information service the cell is given.
        container.Register<Acr.XamForms.Mobile.IO.IFileSystem, Acr.XamForms.Mobile.IO.FileSystemImpl>();
        container.Register<DalleVik.Portable.Graphics.GraphicsService>(new DalleVik.Droid.DroidGraphicsService(new XamarinEssentialsService(), new Android.App.Application(), new ThreadInvocationHelper()));
        container.Register<IEventHub>(new EventHub(new Prism.Events.EventAggregator()));
        // MainActivity.Activity is set through reflection to a new activity.
        typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, new DalleVik.Droid.MainActivity());
        container.Register<DeviceInformationServiceBase, DalleVik.Droid.Services.DroidDeviceInformationService>();
        var cell = new DalleVik.Portable.PlannedRideCell(null);
        // First bound to a V2 planned ride (the alias at the top), then rebound to a first-version
        // ride from DalleVik.Portable.Models.
        cell.BindingContext = new DalleVik.Portable.PageModels.SelectableListItem<ModelBase>(new PlannedRide { Name = "Ridge loop" });
        cell.BindingContext = new DalleVik.Portable.PageModels.SelectableListItem<ModelBase>(new DalleVik.Portable.Models.PlannedRide { Name = "Lake run" });

        // Some label in the cell must show the second item's name.
        Assert.Contains(cell.Container.Children.OfType<Xamarin.Forms.Label>(), l => l.Text == "Lake run");
    }

    /// <summary>A stopped recording is processed (its elevation range found from the recorded positions), stored and uploaded to the rider's rides; photos added later are attached there.</summary>
    [Fact]
    public Task A_recorded_ride_is_processed_stored_uploaded_and_given_photos() => WithSignedInRider(async auth =>
    {
        var users = new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory));
        // The access token from the stub's sign-in is stored on the user record.
        await users.Upsert(u => u.AccessToken = auth.CurrentAuthenticatedUser.AccessToken);
        var client = new RideServiceClient(users, null, null);
        var rides = new RideRecordingRepository(BlobCache.InMemory, new PositionDetailsParser(new FlatFileLogRepository(new XamarinEssentialsService())));
        var ride = new RideRecording { Guid = Guid.NewGuid(), Name = "Morning ride", TotalLengthMeters = 1200, PositionsFile = Guid.NewGuid() + ".log" };
        ride.AddRideEvent(RideRecording.RideEvent.Start);
        // Four positions, 0.001° of latitude apart from 60, at elevations 0.5, 412, 388 and 455.
        // The check below expects the range 388 to 455, not one starting at 0.5.
        ride.PositionDetails = new[] { 0.5, 412, 388, 455 }.Select((e, i) => new PositionDetail { Latitude = 60 + i * 0.001, Longitude = 10, Elevation = e }).ToList();
        // The platform recorder's file: one position a line.
        System.IO.File.WriteAllLines(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ride.PositionsFile), ride.PositionDetails.Select(p => p.ToString()));
        // Processed while only the Start event is recorded; Stop is added afterwards.
        new RideRecordingProcessor().ProcessInProgressRideRecording(ride);
        ride.AddRideEvent(RideRecording.RideEvent.Stop);
        await rides.Upsert(ride);

        // The synchronizer uploads the stored ride through the signed-in client.
        await new DalleVik.Portable.Sync.RideSynchronizer(rides, client).Synchronize();

        var upload = Assert.Single(await client.Get(), r => r.RideRecording.Guid == ride.Guid);
        // The server's latitudes are rounded to six places before being compared with the exact
        // ones sent, such as 60.001.
        Assert.Equal(ride.PositionDetails.Select(p => p.Latitude), upload.PositionDetails.Select(p => Math.Round(p.Latitude, 6)));
        var uploaded = upload.RideRecording;
        Assert.Equal((388.0, 455.0), (uploaded.MinElevation, uploaded.MaxElevation));
        Assert.Equal(("Morning ride", 1200.0), (uploaded.Name, uploaded.TotalLengthMeters));
        // The ride was stopped before upload, so the server must hold a stop time.
        Assert.NotNull(uploaded.StopTime);

        var photo = Guid.NewGuid();
        // Attaching the photo returns the updated ride, which must list that one image.
        var withPhoto = await client.AddImagesToRideByGuid(ride, new List<Guid> { photo });
        Assert.Equal(photo, Assert.Single(withPhoto.Images).Guid);
        // Reading the ride back from the server must show the same single image.
        Assert.Equal(photo, Assert.Single(Assert.Single(await client.Get(), r => r.RideRecording.Guid == ride.Guid).RideRecording.Images).Guid);
        System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ride.PositionsFile));
    });
}
