/*
 * Tests of the garage and the pages around it, all built over one in-memory Akavache cache. Each
 * test first writes its vehicles with Store, which empties the cache's vehicles before writing. It
 * then builds a GarageService with Garage() and calls RefreshGarageMembers before anything reads a
 * selection or a list. The tests drive push handlers, page models and the active alert state
 * service through their public or reflected entry points. They assert on the garage's members and
 * selection, on recorded navigation and hub calls, and on what is shown or stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Factories;
using DalleVik.Portable.Models.Notifications.PushNotificationHandlers;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.Equipments;
using DalleVik.Portable.Storage;
using DalleVik.Portable.WorkPoller;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;

namespace DalleVik.Tests.Portable.Vehicle
{
    // The garage is read through GarageService from the rider's stored vehicles, and pushes reach the garage through their handlers.
    public class GarageTests
    {
        /// <summary>
        /// Runs every action inline on the caller's thread and hands back a completed task, so work
        /// the code under test sends to the main or a background thread has finished by the time
        /// the awaited call returns; the assertions that follow rely on this.
        /// </summary>
        sealed class Threads : IThreadInvocationHelper
        {
            public void BeginInvoke(Action action) => action();
            public Task InvokeOnMainThreadAsync(Action action) { action(); return Task.CompletedTask; }
            public Task InvokeOnMainThreadAsync(Func<Task> action) => action();
            public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func) => func();
            public Task InvokeOnBackgroundThread(Action action, CancellationToken cancellationToken = default) { action(); return Task.CompletedTask; }
            public Task InvokeOnBackgroundThread(Func<Task> action, CancellationToken cancellationToken = default) => action();
            public Task<T> InvokeOnBackgroundThread<T>(Func<T> func, CancellationToken cancellationToken = default) => Task.FromResult(func());
            public Task<T> InvokeOnBackgroundThread<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) => func();
            /// <summary>
            /// Timers are never started, so a callback given to either timer method never runs in
            /// these tests.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void StartTimerOnBackgroundThread(TimeSpan interval, Func<bool> callback) { }
            /// <summary>
            /// The delay is ignored and the action runs at once.
            /// </summary>
            public Task DelayAsync(TimeSpan delay, Func<Task> action) => action();
        }

        /// <summary>
        /// An auth state service that is logged in from construction; Upsert ignores its action, so
        /// the state never changes, and Delete reports success without clearing anything.
        /// </summary>
        sealed class SignedIn : IAuthStateService
        {
            public AuthState CurrentAuthenticatedUser { get; } = new AuthState();
            /// <summary>
            /// CurrentState is computed from this same AuthState on every read, so it reflects this
            /// login.
            /// </summary>
            public SignedIn() => CurrentAuthenticatedUser.LogIn("refresh", "access", "install");
            public AuthenticationState CurrentState => CurrentAuthenticatedUser.CurrentState();
            public User CurrentUser { get; set; }
            public Task<AuthState> Get() => Task.FromResult(CurrentAuthenticatedUser);
            public Task Upsert(Action<AuthState> upsertAction) => Task.CompletedTask;
            public Task<bool> Delete() => Task.FromResult(true);
        }

        /// <summary>
        /// A DispatchProxy base that records the name of each interface method called, in call
        /// order, so a test can assert on exactly which navigation methods ran.
        /// </summary>
        public class Navigation : DispatchProxy
        {
            public readonly List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                // Members returning a plain Task get a completed one, so awaiting them does not
                // block; members with any other return type get null.
                return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
            }
        }

        /// <summary>
        /// Shared by every repository built in this class, so the vehicles Store writes are the
        /// ones a later Garage() reads, and what one test stores remains until the next Store
        /// clears it.
        /// </summary>
        static readonly IBlobCache cache = BlobCache.InMemory;

        /// <summary>
        /// Builds the garage service the way the tests need it: vehicle and equipment repositories
        /// over the shared cache, each with its own in-memory data cache, plus inline threading, a
        /// signed-in user and a roles service; every other dependency is null.
        /// </summary>
        static GarageService Garage()
        {
            // This one hub is handed to both repositories and to the garage service.
            var hub = new EventHub(new Prism.Events.EventAggregator());
            var vehicles = new VehicleRepository(cache, hub, new InMemoryDataCache<DalleVik.Portable.Models.Vehicle>(), null, null);
            var equipment = new EquipmentService(new EquipmentRepository(cache, hub, new InMemoryDataCache<Equipment>()), null);
            // The same SignedIn instance goes to both the roles service and the garage, so both
            // see the same user.
            var auth = new SignedIn();
            return new GarageService(new UserRepository(cache, new ConfigurationRepository(cache)), null, hub, null, null, null, vehicles, null,
                null, null, null, null, null, null, null, null, null, null, equipment, new Threads(), null, new RolesService(null, null, auth, null, new InMemoryDataCache<RoleService.Contracts.VehiclePolicyContract>()), null, auth,
                Enumerable.Empty<DalleVik.Portable.BluetoothLE.IBluetoothLEService>(), null, null);
        }

        /// <summary>
        /// Leaves the cache holding exactly the given vehicles: every stored vehicle is deleted
        /// first, then each given one is created in argument order, so a call with no arguments
        /// leaves no vehicles.
        /// </summary>
        static async Task Store(params DalleVik.Portable.Models.Vehicle[] vehicles)
        {
            var repository = new VehicleRepository(cache, null, null, null, null);
            await repository.DeleteAll(false, true);
            foreach (var vehicle in vehicles)
                await repository.Create(vehicle);
        }

        [Fact]
        public async Task The_garage_lists_the_riders_stored_vehicles_connected_ones_first_and_leaves_out_deleted_ones()
        {
            // DeletionDate is set, so this vehicle counts as deleted and must not be listed.
            var sold = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Sold", DeletionDate = DateTime.UtcNow };
            // Trail is stored before Tourer, but only Tourer has connected data, so the expected
            // order (Tourer, Trail) shows that connected vehicles are sorted ahead and not left in
            // storage order.
            await Store(
                new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Trail", CreationDate = DateTime.UtcNow },
                new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Tourer", ConnectedVehicleData = new ConnectedVehicleData() },
                sold);

            // GetAllGarageMembers is called with no RefreshGarageMembers before it, so it gets its
            // result from the stored vehicles by itself.
            var members = await Garage().GetAllGarageMembers();

            // Equal on sequences compares order as well as content, so this checks both that Sold
            // is missing and that Tourer comes first.
            Assert.Equal(new[] { "Tourer", "Trail" }, members.Select(m => m.Name));
        }

        [Fact]
        public async Task A_low_battery_push_goes_to_its_handler_which_selects_the_notified_vehicle_and_goes_back()
        {
            // The VINs are what a push uses to name its vehicle.
            await Store(
                new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Trail", Vin = "VIN-TRAIL" },
                new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Tourer", Vin = "VIN-TOURER" });
            var garage = Garage();
            // The garage must hold the stored vehicles before the handler looks one up by VIN;
            // without this refresh there is nothing to select.
            await garage.RefreshGarageMembers();
            // DispatchProxy.Create makes an INavigationService whose generated type derives from
            // Navigation, so every navigation call is recorded in Calls.
            var navigation = DispatchProxy.Create<INavigationService, Navigation>();
            // The factory gets a generic fallback handler and, as its only specific handler, the
            // low-battery one over this garage and this navigation.
            var factory = new NotificationHandlerFactory(new GenericPushNotificationHandler(null, navigation),
                new IPushNotificationHandler[] { new LowBatteryPushNotificationHandler(navigation, garage) }, new ILocalNotificationHandler[0]);

            // GetPushNotificationHandlerFor returns a delegate; invoking and awaiting it runs the
            // chosen handler for a push about VIN-TRAIL.
            await factory.GetPushNotificationHandlerFor(new LowBatteryNotification { VIN = "VIN-TRAIL" })();

            // Trail was matched by its VIN, so it is now the garage's selected member.
            Assert.Equal("Trail", garage.SelectedGarageMember.Name);
            // Exactly one navigation call, GoBack, and no other navigation.
            Assert.Equal(new[] { nameof(INavigationService.GoBack) }, ((Navigation)(object)navigation).Calls);
        }

        [Fact]
        public async Task A_vehicle_chosen_in_the_drawer_is_the_garages_selected_member()
        {
            // Two vehicles, so the drawer can hold one that is not already selected.
            var vehicles = new[] { new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Trail" }, new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Tourer" } };
            await Store(vehicles);
            var users = new UserRepository(cache, new ConfigurationRepository(cache));
            // The drawer reads the rider's vehicles from the user record, so each vehicle is also
            // upserted there besides the vehicle store.
            foreach (var vehicle in vehicles)
                await users.UpsertVehicle(vehicle);
            var garage = Garage();
            await garage.RefreshGarageMembers();
            // Registers the dialogs instance in TinyIoC's current container; every page model
            // built in this class is built after this step.
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            var drawer = new VehiclesListPageModel(users, garage, new EventHub(new Prism.Events.EventAggregator()));
            // OnNavigatedTo is non-public on PageModelBase, so reflection invokes it with a
            // forward navigation and a null parameter, and the returned Task is awaited so the
            // drawer's list is loaded first.
            await (Task)typeof(PageModelBase).GetMethod("OnNavigatedTo", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(drawer, new object[] { new PageModelNavigationEventArgs(null, PageModelNavigationMode.Forward) });

            // Choosing a vehicle other than the current selection makes the next assignment a real
            // change; if nothing is selected, the first vehicle is taken.
            var chosen = drawer.Vehicles.First(v => v != drawer.SelectedVehicle);
            // Setting the drawer's selection is the only step that may move the garage's
            // selection.
            drawer.SelectedVehicle = chosen;

            // The null-conditional makes a garage with no selection fail the comparison instead of
            // throwing.
            Assert.Equal(chosen.Guid, garage.SelectedGarageMember?.Guid);
        }

        /// <summary>The open garage list (GarageListPage binds SkuVehicles) shows a vehicle that reaches the garage while it is open.</summary>
        [Fact]
        public async Task A_vehicle_reaching_the_garage_while_its_list_is_open_shows_in_the_list()
        {
            var trail = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Trail" };
            // Only Trail is stored before the list opens.
            await Store(trail);
            var garage = Garage();
            await garage.RefreshGarageMembers();
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // The active alert service passed in answers ActiveAlerts with an empty collection, so
            // the list opens with no alerts.
            var list = new GarageListPageModel(null, garage, null, null,
                Fake<IActiveAlertStateService>(("get_ActiveAlerts", new DalleVik.Portable.ObservableCollectionEx<ConnectedVehicleActiveAlert>())),
                null, new Threads(), new EventHub(new Prism.Events.EventAggregator()), null);
            // OnLoading fills SkuVehicles from the garage.
            await list.OnLoading();
            // A copy of the names, so later changes to the live collection do not alter it.
            var shown = list.SkuVehicles.Select(v => v.Name).ToList();
            // The copy is refreshed only when the page model raises PropertyChanged for
            // SkuVehicles, so Tourer reaches the assertion only if the list announces the new
            // collection after the garage refresh.
            list.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(list.SkuVehicles)) shown = list.SkuVehicles.Select(v => v.Name).ToList(); };

            // Store clears the cache first, so Trail is written again together with Tourer.
            await Store(trail, new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Tourer" });
            // The refresh runs while the list is still open.
            await garage.RefreshGarageMembers();

            // Sorting the names means only the contents are checked, not the order the list shows
            // them in.
            Assert.Equal(new[] { "Tourer", "Trail" }, shown.OrderBy(n => n));
        }

        /// <summary>
        /// A Bluetooth LE service whose only behaviour is the IsScanning flag: starting a scan sets
        /// it, stopping clears it, and every other member does nothing.
        /// </summary>
        sealed class Scanner : DalleVik.Portable.BluetoothLE.IBluetoothLEService
        {
            public bool IsScanning { get; private set; }
            public System.Collections.ObjectModel.ObservableCollection<DalleVik.Portable.BluetoothLE.IBluetoothLEEnabled> DiscoveredDevices { get; set; } = new();
            public void Initialize() { }
            /// <summary>
            /// The assignment inside FromResult sets the flag and also yields true as the result.
            /// </summary>
            public Task<bool> StartScanningForDevices() => Task.FromResult(IsScanning = true);
            public void StopScanningForDevices() => IsScanning = false;
            public Task ScanForDevice(string bleDeviceIdentifier, Action<Plugin.BluetoothLE.IDevice> onDeviceFound = null) => Task.CompletedTask;
            public Task DisconnectDevice(DalleVik.Portable.BluetoothLE.IBluetoothLEEnabled device) => Task.CompletedTask;
        }

        /// <summary>The add-vehicle Bluetooth page was opened with Bluetooth off; the rider turns it on and the page starts looking for devices.</summary>
        [Fact]
        public async Task Bluetooth_turned_on_while_the_add_vehicle_page_is_open_starts_the_device_scan()
        {
            // Xamarin.Forms is initialised with a new Android application before the page model is
            // built.
            Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // The hub is created by Fake and is later read as a MiscJobTests.Stand, whose recorded
            // calls give up the handler the page subscribes.
            var (hub, scanner) = (Fake<IEventHub>(), new Scanner());
            // The scanner is the page's only Bluetooth LE service, so any scan the page starts
            // shows up in its IsScanning flag.
            var page = new ThreeButtonBluetoothPageModel(Fake<IAddNewVehicleWizard>(), Fake<IVehicleDisplayService>(), new Threads(), Fake<IGarageService>(),
                Fake<DalleVik.Portable.Bluetooth.IBluetoothService>(), Acr.UserDialogs.UserDialogs.Instance, hub, Fake<IConfigurationService>(), Fake<IVinService>(),
                Fake<INavigationService>(), Fake<DalleVik.Portable.IB1DisplayTypeService>(), new[] { scanner }, new SignedIn());
            // OnLoading then OnNavigatingTo, the order in which a page opens; the Bluetooth
            // subscription must exist after these two calls.
            await page.OnLoading();
            await page.OnNavigatingTo(null);

            // Single fails the test unless the page subscribed on the UI thread exactly once; the
            // subscription's first argument is its handler, cast on the next line to the message
            // handler type.
            var bluetooth = ((Misc.MiscJobTests.Stand)(object)hub).Calls.Single(c => c.Name == nameof(IEventHub.SubscribeOnUiThread)).Args[0];
            ((Action<DortabexBluetoothMessage>)bluetooth)(new DortabexBluetoothMessage { IsBluetoothOn = true });

            // Only the handler call with Bluetooth on can have set the flag, since nothing else
            // here starts a scan.
            Assert.True(scanner.IsScanning);
        }

        /// <summary>Deleting a geofence takes it off the garage's vehicles that list it, also where it is not the vehicle's active one.</summary>
        [Fact]
        public async Task A_deleted_geofence_leaves_a_vehicle_that_lists_it_without_having_it_active()
        {
            var fence = new Geofence { Guid = Guid.NewGuid(), Name = "Home field" };
            var vehicle = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "Trail" };
            // The fence is listed in the vehicle's youth geofence data but is never made the
            // vehicle's active geofence.
            vehicle.VehicleIntegrationProperties.YouthGeofenceData.Add(new YouthGeofenceData { GeofenceId = fence.Guid });
            await Store(vehicle);
            var garage = Garage();
            await garage.RefreshGarageMembers();
            // A separate repository with its own hub, but over the same shared cache.
            var fences = new GeofenceRepository(cache, new EventHub(new Prism.Events.EventAggregator()), new InMemoryDataCache<Geofence>());
            // The fence has to be stored for the service to delete it.
            await fences.Create(fence);

            // The geofence service gets the refreshed garage, so it can reach the vehicle that
            // lists the fence; its other dependencies are null.
            await new GeofenceService(fences, null, null, garage, null).DeleteGeofence(fence.GuidKey);

            // A new repository reads from the cache, so the assertion checks what was written
            // back, not the in-memory vehicle object.
            var stored = await new VehicleRepository(cache, null, null, null, null).Get(vehicle.GuidKey);
            Assert.Empty(stored.VehicleIntegrationProperties.YouthGeofenceData);
        }

        /// <summary>The garage's vehicle settings page (VehicleSettingsPage, opened from the garage) binds its page model's value to a slider row's
        /// SliderValue: a thumb that stops between two steps hands on the whole number the row's label shows.</summary>
        [Fact]
        public async Task A_vehicle_settings_slider_hands_its_page_model_the_whole_value_its_label_shows()
        {
            // The handler used to post steps to the main loop.
            var main = MainLoop();
            // The row is made on the main loop with a range up to 30.
            var row = await OnMain(main, () => new DalleVik.Portable.Controls.SliderRow("Restart lock delay", "min") { MaxValue = 30 });

            // The thumb moves on the main loop, where the row's bindings hand the value on.
            await OnMain(main, () => All(row).OfType<Xamarin.Forms.Slider>().Single().Value = 7.8);

            // The label texts and SliderValue are read on the main loop, after the slider step has
            // finished.
            var (labels, sliderValue) = await OnMain(main, () => (All(row).OfType<Xamarin.Forms.Label>().Select(l => l.Text).ToArray(), row.SliderValue));
            // The thumb at 7.8 is shown rounded to a whole number: the label reads "8 min".
            Assert.Contains("8 min", labels);
            // SliderValue carries the same whole number, 8, not the raw 7.8.
            Assert.Equal(8, sliderValue);
        }

        /// <summary>Runs a step on the main loop; one that does not come back within 20 s fails the test.</summary>
        static async Task<T> OnMain<T>(Android.OS.Handler main, Func<T> run)
        {
            // Carries the step's result or its exception from the main loop back to the awaiting
            // test.
            var done = new TaskCompletionSource<T>();
            // An exception thrown on the main loop is passed to the waiting test rather than left
            // to the loop.
            main.Post(() => { try { done.SetResult(run()); } catch (Exception e) { done.SetException(e); } });
            // On timeout only the wait is given up; a step already posted may still run
            // afterwards.
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>At start, the selected vehicle's active alerts are shown although another connected vehicle follows it in the garage.</summary>
        [Fact]
        public void At_start_the_selected_vehicles_alerts_are_shown_whatever_vehicle_follows_it_in_the_garage()
        {
            var alert = new ConnectedVehicleActiveAlert { Vin = "VIN-TRAIL", NotificationType = "GeofenceBreach" };
            // Trail is the selected vehicle, with one active alert and security settings; Tourer
            // is connected but has no alerts and comes after Trail in the garage.
            var trail = new DalleVik.Portable.Models.Vehicle { Vin = "VIN-TRAIL", ConnectedVehicleData = new ConnectedVehicleData { ActiveAlerts = { alert }, SecuritySettings = new VehicleSecuritySettings() } };
            var tourer = new DalleVik.Portable.Models.Vehicle { Vin = "VIN-TOURER", ConnectedVehicleData = new ConnectedVehicleData() };
            // The pairs name the getters the garage answers: Trail as the selected member, and the
            // two vehicles as the garage's list.
            var garage = Fake<IGarageService>(("get_SelectedGarageMember", trail), ("get_SkuGarageMembers", new List<IGarageable> { trail, tourer }));

            // The test is synchronous, so the alerts have to be in place once the constructor
            // returns; the inline Threads makes that possible, and location alerts are switched
            // on.
            var alerts = new ActiveAlertStateService(garage, Fake<IConnectedVehicleService>(), Fake<IConnectedVehicleActiveAlertService>(), Fake<IConnectedVehicleSecuritySettingsService>(),
                Fake<IConnectedVehicleDeviceManagementService>(), Fake<IConnectedVehicleRemoteOperationsServiceClient>(), Fake<IMainMapController>(), Fake<IFeatureService>(("IsLocationAlertsEnabled", true)),
                Fake<IRolesService>(), new SignedIn(), Fake<INetworkConnectivityService>(), Fake<IEventHub>(), Fake<IWorkPoller>(), Fake<INavigationService>(),
                Fake<IUserDialogs>(), new Threads(), Fake<IXamarinEssentialsService>());

            // Exactly Trail's alert, and nothing taken from Tourer.
            Assert.Equal(new[] { alert }, alerts.ActiveAlerts);
        }

        /// <summary>The alert state service as the app makes it, over the garage, features and navigation given.</summary>
        static ActiveAlertStateService Alerts(IGarageService garage, IFeatureService features, INavigationService navigation) =>
            new ActiveAlertStateService(garage, Fake<IConnectedVehicleService>(), Fake<IConnectedVehicleActiveAlertService>(), Fake<IConnectedVehicleSecuritySettingsService>(),
                Fake<IConnectedVehicleDeviceManagementService>(), Fake<IConnectedVehicleRemoteOperationsServiceClient>(), Fake<IMainMapController>(), features,
                Fake<IRolesService>(), new SignedIn(), Fake<INetworkConnectivityService>(), Fake<IEventHub>(), Fake<IWorkPoller>(), navigation,
                Fake<IUserDialogs>(), new Threads(), Fake<IXamarinEssentialsService>());

        /// <summary>A pending ignition security change opens the pending popup; the same pending status polled again while that popup is open opens no other popup over it.</summary>
        [Fact]
        public async Task A_pending_ignition_security_status_polled_again_while_its_popup_is_open_opens_no_other_popup()
        {
            // The instance id every opened popup reports.
            var popup = Guid.NewGuid();
            var navigation = DispatchProxy.Create<INavigationService, Misc.MiscJobTests.Stand>();
            var calls = (Misc.MiscJobTests.Stand)(object)navigation;
            // NavigateToPopup answers with that id, and IsShowingPopup is true only for that id,
            // so after the first popup the service can see it is still open; every other call gets
            // null.
            calls.Answer = (name, args) => name == nameof(INavigationService.NavigateToPopup) ? Task.FromResult<INavigationResult>(new NavigationResult { PageInstanceId = popup })
                : name == nameof(INavigationService.IsShowingPopup) ? (Guid)args[0] == popup : null;
            // Ignition security is switched on, so a pending status leads to a popup.
            var alerts = Alerts(Fake<IGarageService>(), Fake<IFeatureService>(("IsIgnitionSecurityEnabled", true)), navigation);
            var trail = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Vin = "VIN-TRAIL" };
            // A pending change to On whose summary still reads unlocked.
            var pending = new VehicleIgnitionSecurityStatus("VIN-TRAIL", IgnitionSecurityStatus.PendingOn, new IgnitionSecuritySummary { Status = "unlocked" }, null);

            await alerts.ShowIgnitionSecurity(trail, pending);
            // Same vehicle and same pending status while the first popup is still showing.
            await alerts.ShowIgnitionSecurity(trail, pending);

            // Exactly one NavigateToPopup among all recorded navigation calls.
            Assert.Single(calls.Calls, c => c.Name == nameof(INavigationService.NavigateToPopup));
        }

        /// <summary>The home page shows the selected vehicle's ignition security dialog for its first settled status; the same status raised again by a security settings refresh opens no other dialog.</summary>
        [Fact]
        public void A_settled_ignition_security_status_raised_again_after_launch_opens_no_other_dialog()
        {
            // Its calls are recorded, so the assertion can count ShowIgnitionSecurity.
            var alerts = Fake<IActiveAlertStateService>();
            var data = new ConnectedVehicleData();
            var trail = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Vin = "VIN-TRAIL", ConnectedVehicleData = data };
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // The page model is not kept in a variable; its reactions to the vehicle's connected
            // data are what the test watches.
            new HomePageModel(alerts, new Threads(), Fake<IGarageService>(("get_SelectedGarageMember", trail)), Fake<IRolesService>(), Fake<IEventHub>(), Fake<INavigationService>(), Fake<IFeatureService>(),
                Fake<IAuthenticationService>(), new IHomePageCard[0], Fake<IConnectedVehicleIgnitionSecurityService>(), Fake<IUserDialogs>(), new SignedIn(), Fake<IFCSService>(),
                Fake<IConnectedVehicleRemoteWakeService>(), Fake<DalleVik.Portable.Services.RideCommandPlus.IRcpSubscriptionService>());

            // The first settled status, On.
            data.IgnitionSecurityStatus = new VehicleIgnitionSecurityStatus("VIN-TRAIL", IgnitionSecurityStatus.On, null, null);
            // Setting security settings afterwards raises the same On status again.
            data.SecuritySettings = new VehicleSecuritySettings();

            // One dialog across both changes: the repeated status must not call
            // ShowIgnitionSecurity a second time.
            Assert.Single(((Misc.MiscJobTests.Stand)(object)alerts).Calls, c => c.Name == nameof(IActiveAlertStateService.ShowIgnitionSecurity));
        }

        /// <summary>The rider closes the selected vehicle's first alert banner; the geofence alert that follows shows with the vehicle's name and its owner's alias before its text.</summary>
        [Fact]
        public async Task A_geofence_alert_shown_after_the_rider_closes_the_first_banner_names_the_vehicle_and_its_owner()
        {
            // The battery alert comes first, so it is the first banner shown.
            var battery = new ConnectedVehicleActiveAlert { Vin = "VIN-TRAIL", NotificationType = "EvLowBattery", CustomBannerText = "Battery low" };
            // The geofence alert carries the owner alias that has to appear in its banner.
            var fence = new ConnectedVehicleActiveAlert { Vin = "VIN-TRAIL", NotificationType = "GeofenceBreach", CustomBannerText = "Left its geofence", OwnerAlias = "Sam" };
            var trail = new DalleVik.Portable.Models.Vehicle { Name = "Trail", Vin = "VIN-TRAIL", ConnectedVehicleData = new ConnectedVehicleData { ActiveAlerts = { battery, fence }, SecuritySettings = new VehicleSecuritySettings() } };
            var garage = Fake<IGarageService>(("get_SelectedGarageMember", trail), ("get_SkuGarageMembers", new List<IGarageable> { trail }));
            var alerts = Alerts(garage, Fake<IFeatureService>(("IsLocationAlertsEnabled", true)), Fake<INavigationService>());
            // Before the dismissal the banner shows the first alert's own text, without the
            // vehicle name or alias.
            Assert.Equal("Battery low", alerts.ActiveAlertNotificationText);

            // Dismisses the battery banner, which moves the banner on to the next alert.
            alerts.DismissActiveAlertCommand.Execute(null);

            // The next banner arrives asynchronously, so this polls up to 100 times at 50 ms
            // (about 5 s) until the geofence alert is the one shown.
            for (int i = 0; i < 100 && alerts.ActiveAlertNotificationType != NotificationTypeEnum.GeofenceBreach; i++)
                await Task.Delay(50);
            // The vehicle name, the alias in parentheses, " - ", then the alert's text.
            Assert.Equal("Trail (Sam) - Left its geofence", alerts.ActiveAlertNotificationText);
        }

        /// <summary>A summary that brings a vehicle's ignition security before any other connected data of it is stored gives the vehicle that status.</summary>
        [Fact]
        public async Task A_summary_with_ignition_security_for_a_vehicle_without_connected_data_gives_it_the_status()
        {
            // No ConnectedVehicleData, so the service must create it in order to store the status.
            var trail = new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Vin = "VIN-TRAIL" };
            // Matched to Trail by VIN; "locked" is the ignition security state the summary
            // reports.
            var summary = new DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary.ConnectedVehicleSummary { Vin = "VIN-TRAIL", IgnitionSecuritySummary = new IgnitionSecuritySummary { Status = "locked" } };

            // The request asks for ignition security for Trail and is applied together with the
            // matching summary.
            await new ConnectedVehicleIgnitionSecurityService(Fake<IConnectedVehicleSecuritySettingsClient>(), Fake<IConnectedVehicleRemoteOperationsServiceClient>(), new Threads())
                .ApplyConnectedVehicleSummaryData(new[] { new DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary.ConnectedVehicleSummaryRequest(trail, getIgnitionSecurity: true) }, new[] { summary });

            // "locked" must become the On status; the null-conditionals make missing connected
            // data fail the assertion instead of throwing.
            Assert.Equal(IgnitionSecurityStatus.On, trail.ConnectedVehicleData?.IgnitionSecurityStatus?.Status);
        }

        /// <summary>A view and every element under it.</summary>
        internal static IEnumerable<Xamarin.Forms.Element> All(Xamarin.Forms.Element e) =>
            new[] { e }.Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(All));
    }
}
