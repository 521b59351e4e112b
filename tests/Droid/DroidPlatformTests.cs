/*
 * Tests of the Android platform layer that build the Android objects they need in this process and
 * drive them through hooks instead of a device. The hooks include Context.ActivityStarter for
 * started intents, Context.SystemServiceFactory for system services, sticky battery broadcasts,
 * test GPS fixes and a hand-written IConnectivity. Each test then asserts on intents,
 * notifications, published hub messages or written files. Several tests set shared static state:
 * the main looper, MainActivity.Activity, TinyIoCContainer.Current and the Context hooks. The ride
 * test binds the recording service on the main loop and reads back the file it writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using DalleVik.Droid;
using DalleVik.Droid.LocalServices;
using DalleVik.Droid.LocalServices.Notifications;
using DalleVik.Droid.Services;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Droid
{
    public class DroidPlatformTests
    {
        [Fact]
        public void PortableControlsAndEffectNamesReachTheDroidRenderersAndEffects()
        {
            // Forms.Init registers the renderers and exported effects; without it Effect.Resolve
            // and the registrar lookup below find nothing. The effect names are the resolution
            // group name, a dot, then the effect id.
            Forms.Init(new Android.App.Application(), null);
            Assert.IsType<DalleVik.Droid.Effects.MaxLinesEffect>(Effect.Resolve("RideCommand.MaxLinesEffect"));
            Assert.IsType<DalleVik.Droid.Effects.EditorStyleEffect>(Effect.Resolve("RideCommand.EditorStyleEffect"));
            Assert.IsType<DalleVik.Droid.Effects.TintColorSliderEffect>(Effect.Resolve("RideCommand.TintColorSliderEffect"));
            Assert.Equal(typeof(DalleVik.Droid.CustomRenderers.ExtendedLabelRenderer), Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(typeof(DalleVik.Portable.ExtendedLabel)));
        }

        [Fact]
        public async Task NotificationPermissionIsAskedForOnlyOnceOnAndroid13()
        {
            // Every call on the proxy goes to Essentials.Invoke below. A fresh proxy has empty
            // preferences, so the service starts with no record of an earlier request.
            var essentials = DispatchProxy.Create<IXamarinEssentialsService, Essentials>();
            var service = new DroidNotificationPlatformService(essentials);
            // The request has to leave a record the second check can read back through the same
            // proxy.
            Assert.False(await service.HasPriorPermissionRequestAsync());
            await service.RequestPermissionAsync();
            Assert.True(await service.HasPriorPermissionRequestAsync());
        }

        [Fact]
        public async Task DeviceIsIdentifiedByItsAndroidIdAndAnAbsentAdvertisingIdIsEmpty()
        {
            var context = new Android.App.Application();
            var service = new DeviceInfoService(new ThreadInvocationHelper());
            // The ID must match what Settings.Secure gives for the Android ID, and it must not be
            // empty.
            Assert.Equal(Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId), service.GetDeviceID());
            Assert.NotEmpty(service.GetDeviceID());
            // With no advertising ID on hand, the service yields an empty string, not null.
            Assert.Equal("", await service.GetAdvertizingID());
        }

        [Fact]
        public void LanguageSettingsOpenOnTheAppsOwnLocalePage()
        {
            // Constructed only for what its construction does; the service below is handed no
            // context.
            new Android.App.Application();
            Intent started = null;
            // Each started intent is caught here instead of launching anything. The hook is reset
            // in finally so later tests do not keep capturing.
            Context.ActivityStarter = (_, intent) => started = intent;
            try { new DroidAppSettingsService().OpenLanguageSettings(); }
            finally { Context.ActivityStarter = null; }
            Assert.Equal("android.settings.APP_LOCALE_SETTINGS", started.Action);
            // The data URI names the app's own package, so the page opens on this app's language
            // setting.
            Assert.Equal("package:com.dallevik.app", started.Data.ToString());
        }

        [Fact]
        public void EmailAndTextMessagesOpenTheMessagingAppsFilledIn()
        {
            new Android.App.Application();
            var started = new List<Intent>();
            Context.ActivityStarter = (_, intent) => started.Add(intent);
            try
            {
                var service = new DalleVik.Droid.Services.MessagingService();
                service.OpenEmail(new DalleVik.Portable.Models.EmailMessage { To = "dealer@example.com", Subject = "Service", Body = "Hello" });
                service.OpenSMS("5551234", "On my way");
            }
            finally { Context.ActivityStarter = null; }
            Assert.Equal(Intent.ActionSend, started[0].Action);
            // The recipients travel as a string array under ExtraEmail, so the extra is cast to
            // string[].
            Assert.Equal(new[] { "dealer@example.com" }, (string[])started[0].Extras.Get(Intent.ExtraEmail));
            Assert.Equal("Service", started[0].GetStringExtra(Intent.ExtraSubject));
            Assert.Equal(Intent.ActionSendto, started[1].Action);
            // The SMS goes to the smsto: scheme with the number as data, and its text goes under
            // the "sms_body" extra.
            Assert.Equal("smsto:5551234", started[1].Data.ToString());
            Assert.Equal("On my way", started[1].GetStringExtra("sms_body"));
        }

        [Fact]
        public void PushMessageShowsANotificationThatOpensTheApp()
        {
            new Android.App.Application();
            // Only the notification service is supplied; any other service name yields null.
            Context.SystemServiceFactory = name => name == Context.NotificationService ? new Android.App.NotificationManager() : null;
            // The push data carries the text under "message" and the id under "notificationId".
            // The notification's intent must carry the id under "NotificationId".
            new DalleVik.Droid.MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string> { ["message"] = "Service due", ["notificationId"] = "42" }));
            var shown = Android.App.NotificationManager.Posted[0];
            Assert.Equal("Service due", shown.Text);
            // Tapping the notification must target MainActivity.
            Assert.Equal(typeof(DalleVik.Droid.MainActivity), shown.ContentIntent.Intent.Component.Type);
            Assert.Equal("42", shown.ContentIntent.Intent.GetStringExtra("NotificationId"));
        }

        [Fact]
        public void ABatteryFallingBelowTheThresholdIsToldFromAndroidsBatteryBroadcast()
        {
            var app = new Android.App.Application();
            Context.SystemServiceFactory = name => name == Context.PowerService ? new Android.OS.PowerManager() : null;
            // MainActivity.Activity is set through reflection because the test assigns it
            // directly. The service is built without an activity.
            typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, new DalleVik.Droid.MainActivity());
            var hub = new EventHub(new Prism.Events.EventAggregator());
            // The service is given no hub, so this container registration is the only way its
            // messages can reach the subscriber below.
            TinyIoC.TinyIoCContainer.Current.Register<IEventHub>(hub);
            // Changes arrive while this thread sleeps and polls, so the queue must allow adding
            // and reading at the same time.
            var changes = new System.Collections.Concurrent.ConcurrentQueue<BatteryStateChangeMessage>();
            hub.Subscribe<BatteryStateChangeMessage>(changes.Enqueue);
            var service = new DroidDeviceInformationService();
            try
            {
                // The reading starts at 80 % (80 of scale 100), charging on AC, and the three
                // getters must agree with that broadcast.
                Battery(app, 80, Android.OS.BatteryStatus.Charging, Android.OS.BatteryPlugged.Ac);
                Assert.Equal((80, BatteryStatus.Charging, PowerSource.Ac), (service.GetRemainingBatteryPercent(), service.GetBatteryStatus(), service.GetPowerSource()));
                service.StartBatteryStateMonitor(20, 20);
                // Gives the monitor time to take 80 % as its starting reading. Otherwise it could
                // start at 15 % and see no change.
                Thread.Sleep(300);
                Battery(app, 15, Android.OS.BatteryStatus.Discharging, 0);
                // Polls at most 100 × 50 ms = 5 s for a message reporting 15 %.
                for (var i = 0; i < 100 && !changes.Any(c => c.BatteryState.BatteryPercent == 15); i++) Thread.Sleep(50);
            }
            finally
            {
                // Stops the monitor and leaves a full, AC-powered sticky broadcast, so later
                // readers do not inherit 15 %. The factory is cleared so later tests get no
                // PowerManager.
                service.StopBatteryStateMonitor();
                Battery(app, 100, Android.OS.BatteryStatus.Full, Android.OS.BatteryPlugged.Ac);
                Context.SystemServiceFactory = null;
            }
            // The monitor reads level, status and plug one after another, so a broadcast that lands between two reads is told in two steps.
            Assert.InRange(changes.Count, 1, 2);
            // Across the one or two messages, the percent, status and power-source flags each
            // appear at least once.
            Assert.True(changes.Any(c => c.BatteryPercentChange) && changes.Any(c => c.BatteryStatusChange) && changes.Any(c => c.PowerSourceChange));
            var change = changes.Last();
            // The last message holds the final state. Plugged 0 maps to PowerSource.Battery.
            Assert.Equal((15, BatteryStatus.Discharging, PowerSource.Battery), (change.BatteryState.BatteryPercent, change.BatteryState.BatteryStatus, change.BatteryState.PowerSource));
        }

        [Fact]
        public void ResumingAndPausingTheActivityTellTheAppItIsInTheForegroundAndBackground()
        {
            var background = new DalleVik.Droid.DroidBackgroundService(null);
            // The activity is created without a reference to the service, so it has to find it
            // through this container registration.
            TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.IBackgroundService>(background);
            var told = new List<bool>();
            background.ForegroundChanged += (_, foreground) => told.Add(foreground);
            var activity = new DalleVik.Droid.MainActivity();
            activity.PerformResume();
            Assert.True(background.Foreground);
            activity.PerformPause();
            Assert.False(background.Foreground);
            // Exactly one event per transition, in order: resumed, then paused.
            Assert.Equal(new[] { true, false }, told);
        }

        [Fact]
        public async Task AWaitForTheForegroundEndsWithTrueWhenTheActivityResumes()
        {
            var background = new DalleVik.Droid.DroidBackgroundService(null);
            TinyIoC.TinyIoCContainer.Current.Register<DalleVik.Portable.IBackgroundService>(background);
            var gate = new DalleVik.Portable.AppInForegroundGate(background);

            // The wait starts before any resume. The 200 ms delay makes sure the gate is really
            // waiting and not already settled when the activity resumes.
            var waiting = gate.EnsureInForeground(System.TimeSpan.FromSeconds(30));
            await Task.Delay(200);
            new DalleVik.Droid.MainActivity().PerformResume();

            // The gate must settle true well inside its 30 s limit once the activity resumes.
            Assert.True(await waiting.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task ARideRecordsGpsFixesThroughTheBoundRideRecordingServiceUntilItStops()
        {
            var app = new Android.App.Application();
            var main = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            // The main looper is shared by every test in the process. A thread is started for it
            // only if none runs it yet, otherwise posted work would never run.
            AndroidHost.Program.Install(main);
            if (Android.OS.Looper.MainLooper.Thread == null)
                new Thread(Android.OS.Looper.Loop) { IsBackground = true }.Start();
            var gps = (Android.Locations.LocationManager)app.GetSystemService(Context.LocationService);
            var reported = new TaskCompletionSource<IList<PositionDetail>>();
            var connected = new TaskCompletionSource<RideRecordingForegroundServiceConnection>();
            // Binding is done on the main loop, where the service callbacks run.
            main.Post(() =>
            {
                var listener = new RideRecordingForegroundServiceClientListener();
                // TrySetResult keeps only the first batch of positions; later fixes would throw
                // with SetResult.
                listener.OnUpdatedPosition += (_, positions) => reported.TrySetResult(positions);
                var connection = new RideRecordingForegroundServiceConnection(listener);
                BoundForegroundServiceBase.StartBoundService(app, typeof(RideRecordingForegroundService), connection, false);
                connected.SetResult(connection);
            });
            var ride = await connected.Task;
            // The worker may only be started once the bound service reports ready.
            await ride.ServiceReady.WaitAsync(System.TimeSpan.FromSeconds(10));
            Assert.True(ride.IsConnected);
            // A fresh file name per run keeps one run's lines out of another's.
            var file = $"ride-{System.Guid.NewGuid()}.log";
            var recording = new RideRecording();
            recording.AddRideEvent(RideRecording.RideEvent.Start);
            ride.StartServiceWorker(recording, file);
            // The fix is injected on the main loop, like a real location callback.
            main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(47.61, -122.33)));
            var positions = await reported.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
            Assert.Equal((47.61, -122.33), (positions[0].Latitude, positions[0].Longitude));

            var stopped = new TaskCompletionSource<bool>();
            // Stops the worker and the service, then posts a second fix and only then the
            // completion. Posted messages run in order, so the second fix has been handled before
            // the file is read.
            main.Post(() =>
            {
                ride.StopServiceWorker();
                BoundForegroundServiceBase.StopBoundForegroundService(app, typeof(RideRecordingForegroundService), ride);
                main.Post(() => gps.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(48.0, -122.0)));
                main.Post(() => stopped.SetResult(true));
            });
            await stopped.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
            var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, file);
            var recorded = System.IO.File.ReadAllLines(path);
            System.IO.File.Delete(path);
            // Only the first fix, written with six decimals, may be in the file; the fix at 48.0
            // came after the stop.
            Assert.StartsWith("47.610000 -122.330000,", Assert.Single(recorded));
        }

        [Fact]
        public void AGpsFixBecomesTheRidersCurrentLocationAndIsPublished()
        {
            // A fix is stamped by SyncTime, whose calibration goes on in the background: an async void, which xunit would wait for on its context.
            SynchronizationContext.SetSynchronizationContext(null);
            var app = new Android.App.Application();
            // The factory is set only while the service picks up its LocationManager in its
            // constructor. It is cleared once the fix has been delivered.
            Context.SystemServiceFactory = name => name == Context.LocationService ? new Android.Locations.LocationManager() : null;
            var hub = new EventHub(new Prism.Events.EventAggregator());
            var published = new List<DalleVik.Portable.Models.Messages.LocationUpdateMessage>();
            hub.Subscribe<DalleVik.Portable.Models.Messages.LocationUpdateMessage>(published.Add);
            var service = new DroidLocationService(hub);
            Assert.False(service.HasValidCurrentLocation());
            ((Android.Locations.LocationManager)app.GetSystemService(Context.LocationService)).SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider, Fix(47.61, -122.33));
            Context.SystemServiceFactory = null;
            Assert.True(service.HasValidCurrentLocation());
            Assert.Equal((47.61, -122.33), (service.GetCurrentLocation().Latitude, service.GetCurrentLocation().Longitude));
            // Exactly one LocationUpdateMessage is published for the single fix.
            Assert.Equal(47.61, Assert.Single(published).Position.Latitude);
        }

        [Fact]
        public void LosingTheInternetStopsNetworkCallsAndIsPublished()
        {
            new Android.App.Application();
            // The network service is built without an activity, so MainActivity.Activity is set
            // here beforehand.
            typeof(MainActivity).GetProperty(nameof(MainActivity.Activity)).SetValue(null, new MainActivity());
            var hub = new EventHub(new Prism.Events.EventAggregator());
            var changes = new List<DalleVik.Portable.NetworkChangedMessage>();
            hub.Subscribe<DalleVik.Portable.NetworkChangedMessage>(changes.Add);
            var phone = new Connectivity();
            var service = new DalleVik.Droid.LocalServices.Network.DroidNetworkConnectivityService(hub, phone);
            // The fake starts with Internet access, so calls are allowed at first.
            Assert.True(service.CanMakeNetworkCall());
            phone.Change(Xamarin.Essentials.NetworkAccess.None);
            Assert.False(service.CanMakeNetworkCall());
            // One message is published, going from Available to Unavailable.
            Assert.Equal((InternetAccess.Available, InternetAccess.Unavailable), (Assert.Single(changes).OldAccess, changes[0].NewAccess));
        }

        /// <summary>
        /// A hand-driven IConnectivity. It starts with Internet access on a fixed cellular profile
        /// and raises ConnectivityChanged only when Change is called.
        /// </summary>
        class Connectivity : IConnectivity
        {
            public event System.EventHandler<Xamarin.Essentials.ConnectivityChangedEventArgs> ConnectivityChanged;
            public Xamarin.Essentials.NetworkAccess NetworkAccess { get; private set; } = Xamarin.Essentials.NetworkAccess.Internet;
            public IEnumerable<Xamarin.Essentials.ConnectionProfile> ConnectionProfiles { get; } = new[] { Xamarin.Essentials.ConnectionProfile.Cellular };

            /// <summary>
            /// The assignment inside the argument updates NetworkAccess before the event args are
            /// built. Handlers that read the property then see the new value.
            /// </summary>
            public void Change(Xamarin.Essentials.NetworkAccess access) =>
                ConnectivityChanged?.Invoke(this, new Xamarin.Essentials.ConnectivityChangedEventArgs(NetworkAccess = access, ConnectionProfiles));
        }

        [Fact]
        public void AMapPointBecomesAGeoJsonFeatureCarryingItsEntityId()
        {
            var point = new DalleVik.Portable.Map.Mapbox.PointFeature("dealer-7") { Coordinate = new GeoCoordinate(47.61, -122.33) };
            var feature = (Com.Mapbox.Geojson.Feature)new DalleVik.Droid.Map.Mapbox.DroidPointFeatureHandler(point).CreateNativeMapFeature();
            var json = System.Text.Json.Nodes.JsonNode.Parse(feature.ToJson());
            Assert.Equal("dealer-7", (string)json["properties"]["id"]);
            // GeoJSON orders coordinates as longitude, then latitude, so -122.33 comes first.
            Assert.Equal((-122.33, 47.61), ((double)json["geometry"]["coordinates"][0], (double)json["geometry"]["coordinates"][1]));
        }

        /// <summary>
        /// Builds a GPS-provider location with 5 m accuracy, stamped with the current Unix time in
        /// milliseconds.
        /// </summary>
        static Android.Locations.Location Fix(double latitude, double longitude) => new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
        {
            Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };

        [Fact]
        public void KeepingThePhoneAwakeSetsAndClearsTheActivityWindowsKeepScreenOnFlag()
        {
            var activity = new DalleVik.Droid.MainActivity();
            // The locker is given no activity; it reaches the window through
            // MainActivity.Activity, set here.
            typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, activity);
            var locker = new DalleVik.Droid.LocalServices.DroidScreenLocker();

            locker.LockScreen(true);
            Assert.True(locker.IsScreenLockedOn && activity.Window.Attributes.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn));
            locker.LockScreen(false);
            // Turning the lock off must clear both the locker's own state and the window's
            // KeepScreenOn flag.
            Assert.False(locker.IsScreenLockedOn || activity.Window.Attributes.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn));
        }

        /// <summary>
        /// Sends a sticky ACTION_BATTERY_CHANGED, so anything that later reads or registers for it
        /// gets this one. With a scale of 100, the level equals the percent: level 15 means 15 %.
        /// </summary>
        static void Battery(Context context, int level, Android.OS.BatteryStatus status, Android.OS.BatteryPlugged plugged) =>
            context.SendStickyBroadcast(new Intent(Intent.ActionBatteryChanged).PutExtra(Android.OS.BatteryManager.ExtraLevel, level).PutExtra(Android.OS.BatteryManager.ExtraScale, 100)
                .PutExtra(Android.OS.BatteryManager.ExtraStatus, (int)status).PutExtra(Android.OS.BatteryManager.ExtraPlugged, (int)plugged));

        /// <summary>Android 13 with preferences kept in memory.</summary>
        public class Essentials : DispatchProxy
        {
            /// <summary>
            /// Each proxy instance has its own preferences, so every test that creates one starts
            /// empty.
            /// </summary>
            readonly Dictionary<string, object> preferences = new Dictionary<string, object>();

            /// <summary>
            /// Dispatches by member name. The version getter answers 13. PreferencesGet returns the
            /// stored value or the default passed as args[1]. PreferencesSet stores the value and
            /// returns it. Any other member throws NotSupportedException, so an unexpected call
            /// fails the test.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "get_MajorPlaformVersion" => 13,
                "PreferencesGet" => preferences.TryGetValue((string)args[0], out var v) ? v : args[1],
                "PreferencesSet" => preferences[(string)args[0]] = args[1],
                _ => throw new System.NotSupportedException(method.Name),
            };
        }
    }
}
