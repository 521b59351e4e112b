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

        /// <summary>A ride started, paused, resumed and stopped on the rides tab records its positions through the recorder service and is in the tracked-rides list, also after a restart, where a sync reads it with its positions.
        /// Its duration is raised as the clock goes, each fix adds its distance once though the recorder's updates repeat the last fixes, and the ride is placed at its first fix.</summary>
        [Fact]
        public async Task ARideRecordedOnTheRidesTabIsListedWithItsPositionsAlsoAfterARestart()
        {
            var main = MainLoop();
            var gps = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".db");
            var threads = new ThreadInvocationHelper();
            var hub = new EventHub(new Prism.Events.EventAggregator());
            var parser = new PositionDetailsParser(new FlatFileLogRepository(new XamarinEssentialsService()));
            RideService List(IBlobCache store, IRideRecordingService recorder) => new RideService(null, recorder, new RideRecordingRepository(store, parser), null, hub, threads);

            var store = Store(file);
            var configs = new ConfigurationRepository(store);
            await configs.Upsert(c => { });
            var config = new ConfigurationService(configs, threads);
            while (await config.GetPersistedProperty<bool>("IsImprovedGpsFilteringOn") == null)
                await Task.Delay(10);
            var rides = new RideRecordingRepository(store, parser);
            // Made on the main loop, as the app makes it: its listener takes the looper of the thread that makes it.
            var sub = await threads.InvokeOnMainThreadAsync(() => Task.FromResult(new SubRideRecordingService(null, parser)));
            var recorder = new DroidRideRecordingService(config, rides, null, new UserRepository(store, configs), null, threads, null,
                sub, Fake<IRideTypeService>(), hub, new DroidPermissionService(UserDialogs.Instance, threads), null,
                UserDialogs.Instance, new GpsFilterProcessor(config), new RideRecordingProcessor(), null);
            var tab = new RecordingsPageModel(recorder, List(store, recorder), new WaypointRepository(store), null);

            await tab.TrackedRideRecordStartCommand.ExecuteAsync();
            var ride = recorder.ActiveRide;
            Assert.True(tab.IsRecording);
            var ticked = new TaskCompletionSource<bool>();
            ride.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(RideRecording.ActiveLengthTime)) ticked.TrySetResult(true); };
            await ticked.Task.WaitAsync(TimeSpan.FromSeconds(3));
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var fixed2 = new TaskCompletionSource<bool>();
            main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(47.61, -122.33, now)));
            main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(47.62, -122.33, now + 1000)));
            main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(47.63, -122.33, now + 2000)));
            main.Post(() => main.Post(() => fixed2.SetResult(true))); // the recorder hears of each fix in a message the fix posts
            await fixed2.Task.WaitAsync(TimeSpan.FromSeconds(10));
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
            Assert.Equal(3, Assert.Single(await new RideRecordingRepository(restarted, parser).GetModels()).PositionDetails.Count);
            System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ride.PositionsFile));
            System.IO.File.Delete(file);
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
