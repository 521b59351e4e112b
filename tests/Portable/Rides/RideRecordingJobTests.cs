using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using Android.OS;
using DalleVik.Droid.LocalServices;
using DalleVik.Droid.LocalServices.Permissions;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xunit;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Portable.Rides
{
    /// <summary>The rides tab's jobs; they share the host's main loop, services and data folder with the other app tests, so they run with them.</summary>
    [Collection("BackendVehiclesJobTests")]
    public class RideRecordingJobTests
    {
        /// <summary>Keeps the calls and answers those named in Answers with their values, every other call with its return type's empty value.</summary>
        public class Answering : Stand
        {
            public Dictionary<string, object> Answers = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var empty = base.Invoke(method, args);
                return Answers.TryGetValue(method.Name, out var answer) ? answer : empty;
            }
        }

        public static T Fake<T>(params (string Name, object Answer)[] answers)
        {
            var fake = DispatchProxy.Create<T, Answering>();
            foreach (var (name, answer) in answers)
                ((Answering)(object)fake).Answers[name] = answer;
            return fake;
        }

        /// <summary>A store of the app's kind (Akavache's SQLite) of its own (":memory:" or a file); opened again on the same file, it is the store after a restart. It stays open, as page models still subscribed may read it.</summary>
        public static IBlobCache Store(string file) => (IBlobCache)Activator.CreateInstance(typeof(BlobCache).Assembly.GetType("Akavache.SqliteBlobCache"), file);

        /// <summary>The host's main loop running, with Xamarin.Forms and the Android services on it, and the dialogs page models resolve.</summary>
        public static Handler MainLoop()
        {
            var main = new Handler(Looper.MainLooper);
            AndroidHost.Program.Install(main);
            if (Looper.MainLooper.Thread == null)
                new Thread(Looper.Loop) { IsBackground = true }.Start();
            Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
            TinyIoC.TinyIoCContainer.Current.Register(UserDialogs.Instance);
            return main;
        }

        static Android.Locations.Location Fix(double latitude, double longitude, long time) => new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
        {
            Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = time,
        };

        static readonly PositionDetailsParser Parser = new PositionDetailsParser(new FlatFileLogRepository(new XamarinEssentialsService()));

        /// <summary>The rides tab and the Android head's recorder over the store given, made as the app makes them, and the tracked-rides list over a store and recorder.</summary>
        static async Task<(RecordingsPageModel Tab, DroidRideRecordingService Recorder, Func<IBlobCache, IRideRecordingService, RideService> List)> RidesTab(IBlobCache store)
        {
            MainLoop();
            var threads = new ThreadInvocationHelper();
            var hub = new EventHub(new Prism.Events.EventAggregator());
            RideService List(IBlobCache rideStore, IRideRecordingService rideRecorder) => new RideService(null, rideRecorder, new RideRecordingRepository(rideStore, Parser), null, hub, threads);
            var configs = new ConfigurationRepository(store);
            await configs.Upsert(c => { });
            var config = new ConfigurationService(configs, threads);
            while (await config.GetPersistedProperty<bool>("IsImprovedGpsFilteringOn") == null)
                await Task.Delay(10);
            // Made on the main loop, as the app makes it: its listener takes the looper of the thread that makes it.
            var sub = await threads.InvokeOnMainThreadAsync(() => Task.FromResult(new SubRideRecordingService(null, Parser)));
            var recorder = new DroidRideRecordingService(config, new RideRecordingRepository(store, Parser), null, new UserRepository(store, configs), null, threads, null,
                sub, Fake<IRideTypeService>(), hub, new DroidPermissionService(UserDialogs.Instance, threads), null,
                UserDialogs.Instance, new GpsFilterProcessor(config), new RideRecordingProcessor(), null);
            return (new RecordingsPageModel(recorder, List(store, recorder), new WaypointRepository(store), null), recorder, List);
        }

        /// <summary>Gives GPS fixes at the latitudes given on -122.33, a second apart from now, and returns once the recorder has heard them.</summary>
        static async Task Give(params double[] latitudes)
        {
            var main = new Handler(Looper.MainLooper);
            var gps = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var heard = new TaskCompletionSource<bool>();
            for (int i = 0; i < latitudes.Length; i++)
            {
                var fix = Fix(latitudes[i], -122.33, now + 1000 * i);
                main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, fix));
            }
            main.Post(() => main.Post(() => heard.SetResult(true))); // the recorder hears of each fix in a message the fix posts
            await heard.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>A ride started, paused, resumed and stopped on the rides tab records its positions through the recorder service and is in the tracked-rides list, also after a restart, where a sync reads it with its positions.
        /// Its duration is raised as the clock goes, each fix adds its distance once though the recorder's updates repeat the last fixes, and the ride is placed at its first fix.</summary>
        [Fact]
        public async Task ARideRecordedOnTheRidesTabIsListedWithItsPositionsAlsoAfterARestart()
        {
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".db");
            var store = Store(file);
            var (tab, recorder, List) = await RidesTab(store);

            await tab.TrackedRideRecordStartCommand.ExecuteAsync();
            var ride = recorder.ActiveRide;
            Assert.True(tab.IsRecording);
            var ticked = new TaskCompletionSource<bool>();
            ride.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(RideRecording.ActiveLengthTime)) ticked.TrySetResult(true); };
            await ticked.Task.WaitAsync(TimeSpan.FromSeconds(3));
            await Give(47.61, 47.62, 47.63);
            await tab.TrackedRideRecordPauseCommand.ExecuteAsync();
            await tab.TrackedRideRecordUnpauseCommand.ExecuteAsync();
            await tab.TrackedRideRecordStopCommand.ExecuteAsync();
            Assert.False(tab.IsRecording);

            var listed = Assert.Single(await List(store, recorder).Get());
            Assert.Equal(ride.Guid, listed.Guid);
            Assert.Equal(new[] { 47.61, 47.62, 47.63 }, listed.PositionDetails.Select(p => Math.Round(p.Latitude, 2)));
            Assert.Equal(2224, listed.TotalLengthMeters, 0);
            Assert.Equal((47.61, -122.33), (listed.GeoCoordinate.Latitude, listed.GeoCoordinate.Longitude));
            Assert.NotNull(listed.StopTime);

            var restarted = Store(file);
            Assert.Equal(ride.Guid, Assert.Single(await List(restarted, Fake<IRideRecordingService>()).Get()).Guid);
            Assert.Equal(3, Assert.Single(await new RideRecordingRepository(restarted, Parser).GetModels()).PositionDetails.Count);
            System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ride.PositionsFile));
            System.IO.File.Delete(file);
        }

        /// <summary>A ride started after another counts and is placed by the fixes given since it started: the recorder's updates still hold the fixes of the ride before, which don't count.</summary>
        [Fact]
        public async Task ARideStartedAfterAnotherCountsOnlyItsOwnFixes()
        {
            var (tab, recorder, _) = await RidesTab(Store(":memory:"));
            await tab.TrackedRideRecordStartCommand.ExecuteAsync();
            var first = recorder.ActiveRide;
            await Give(47.61, 47.62);
            await tab.TrackedRideRecordStopCommand.ExecuteAsync();
            await Task.Delay(2000); // the first ride's fixes are of seconds before the next ride starts

            await tab.TrackedRideRecordStartCommand.ExecuteAsync();
            var ride = recorder.ActiveRide;
            await Give(47.70, 47.71);
            await tab.TrackedRideRecordStopCommand.ExecuteAsync();

            Assert.Equal(1112, ride.TotalLengthMeters, 0);
            Assert.Equal((47.70, -122.33), (ride.GeoCoordinate.Latitude, ride.GeoCoordinate.Longitude));
            foreach (var recorded in new[] { first, ride })
                System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, recorded.PositionsFile));
        }

        /// <summary>The fixes given while a ride is paused are passed over for good: after resume the ride counts on from the last of them.</summary>
        [Fact]
        public async Task TheFixesGivenWhileARideIsPausedDontCountAfterResume()
        {
            var (tab, recorder, _) = await RidesTab(Store(":memory:"));
            await tab.TrackedRideRecordStartCommand.ExecuteAsync();
            var ride = recorder.ActiveRide;
            await Give(47.61);
            await tab.TrackedRideRecordPauseCommand.ExecuteAsync();
            await Task.Delay(1000);
            await Give(47.63);
            await tab.TrackedRideRecordUnpauseCommand.ExecuteAsync();
            await Task.Delay(1000);
            await Give(47.64);
            await tab.TrackedRideRecordStopCommand.ExecuteAsync();

            Assert.Equal(1112, ride.TotalLengthMeters, 0);
            Assert.Equal((47.61, -122.33), (ride.GeoCoordinate.Latitude, ride.GeoCoordinate.Longitude));
            System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ride.PositionsFile));
        }

        /// <summary>A ride recorded south of the equator, sent as the app sends it (GeoJSON) and read back, keeps its positions and its place.</summary>
        [Fact]
        public void ARideRecordedSouthOfTheEquatorIsReadBackWhereItWasRecorded()
        {
            var ride = new RideRecording { Guid = Guid.NewGuid(), Name = "Harbour loop" };
            ride.PositionDetails = new List<PositionDetail> { new PositionDetail { Latitude = -33.87, Longitude = 151.21 }, new PositionDetail { Latitude = -33.86, Longitude = 151.22 } };

            var read = ride.ToGeoJson().ToObject<RideRecordingDto>().ConvertToRideRecording();

            Assert.Equal(new[] { (-33.87, 151.21), (-33.86, 151.22) }, read.PositionDetails.Select(p => (p.Latitude, p.Longitude)));
            Assert.Equal((-33.87, 151.21), (read.GeoCoordinate.Latitude, read.GeoCoordinate.Longitude));
        }

        /// <summary>Add waypoint on the rides tab has the map's waypoint manager centre the map where the rider is and ask to add a waypoint there (answered Cancel, as the host's dialogs answer).</summary>
        [Fact]
        public async Task AddWaypointOnTheRidesTabAsksToAddAWaypointWhereTheRiderIs()
        {
            // The map here is the only one listening: no map of an app started by an earlier test in this process takes the message.
            await DalleVik.Tests.Droid.InProcessApp.Stop();
            MainLoop();
            var store = Store(":memory:");
            var waypoints = new WaypointRepository(store);
            var dialogs = Fake<IUserDialogs>(("ConfirmAsync", Task.FromResult(false)));
            var map = new WaypointAnnotationManager(dialogs,
                Fake<ILocationService>(("IsLocationServiceEnabled", true), ("HasValidCurrentLocation", true), ("GetCurrentLocation", new PositionDetail { Latitude = 47.61, Longitude = -122.33 })),
                waypoints, Fake<IWaypointServiceClient>());
            var tab = new RecordingsPageModel(Fake<IRideRecordingService>(), Fake<IRideService>(("Get", Task.FromResult(Enumerable.Empty<RideRecording>()))), waypoints, null);

            tab.AddWaypointCommand.Execute(null);
            var calls = ((Stand)(object)dialogs).Calls;
            for (int i = 0; i < 100 && !calls.Any(); i++)
                await Task.Delay(50);

            var (name, args) = Assert.Single(calls);
            Assert.Equal((nameof(IUserDialogs.ConfirmAsync), "Add a new waypoint at this location?"), (name, args[0]));
            Assert.Equal((47.61, -122.33), (map.MapOperations.MapCenterCoordinate.Latitude, map.MapOperations.MapCenterCoordinate.Longitude));
        }
    }
}
