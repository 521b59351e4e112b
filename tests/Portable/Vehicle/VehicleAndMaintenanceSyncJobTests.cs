using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Policies;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Sync;
using DalleVik.Portable.Synchronizer2.ExtendedDataResolvers;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;
using AppConfig = DalleVik.Portable.AppConfig;

namespace DalleVik.Tests.Portable.Vehicle
{
    /// <summary>What the rider saves about their vehicles reaches the drawer and the server at once; they point AppConfig's shared URLs at their backend, so they run with the backend tests.</summary>
    [Collection("BackendVehiclesJobTests")]
    public class VehicleAndMaintenanceSyncJobTests
    {
        sealed record Phone(UserRepository Users, ConfigurationRepository Configs, Synchronizer Sync, VehicleServiceClient Vehicles, MaintenanceRecordServiceClient Records);

        /// <summary>Starts the backend, signs a new rider in and gives the app's stores and its synchroniser (as it runs at sign-in) for them; pages go back to nothing.</summary>
        static async Task WithSignedInRider(Func<Phone, Task> job)
        {
            MainLoop();
            TinyIoC.TinyIoCContainer.Current.Register(Fake<DalleVik.Portable.Pages.IRootNavigation>());
            var root = await StartBackend();
            var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
            try
            {
                var login = await new DroidOidcClient(new Localization()).LoginAsync(Guid.NewGuid() + "@example.com");
                var store = Store(":memory:");
                var configs = new ConfigurationRepository(store);
                var users = new UserRepository(store, configs);
                await users.Upsert(u => u.AccessToken = login.AccessToken);
                var (vehicles, records) = (new VehicleServiceClient(users, null, null), new MaintenanceRecordServiceClient(users, null, null));
                // The later synchroniser as the full sync runs it, with the stored maintenance records (MaintenanceRecordRepository's) as its only models.
                var hub = new EventHub(new Prism.Events.EventAggregator());
                var later = new DalleVik.Portable.Synchronizer2.Synchronizer(Fake<IReadOnlyDynamicPolicyRegistry>(("GetDynamicAsyncPolicy", Polly.Policy.NoOpAsync())),
                    new ISynchronizableWithExtendedDataResolver[0], Fake<IConfigurationService>(), Fake<IAuthStateService>(("Get", Task.FromResult(new AuthState { RefreshToken = "signed in" }))),
                    null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, hub, null, null,
                    records, new MaintenanceRecordRepository(store, hub, new InMemoryDataCache<MaintenanceServiceRecord>()), null, null, null, null, null, null, null, null, null, null, null, null, null,
                    new ThreadInvocationHelper());
                var sync = new Synchronizer(new WaypointSynchronizer(new WaypointRepository(store), new WaypointServiceClient(users, null, null)),
                    new VehicleSynchronizer(users, vehicles, records), new RideSynchronizer(new RideRecordingRepository(store), new RideServiceClient(users, null, null)),
                    new AuthenticationStateMachine(AuthenticationState.Authenticated), later);
                await job(new Phone(users, configs, sync, vehicles, records));
            }
            finally
            {
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
            }
        }

        /// <summary>A sync of the maintenance records whose read of the server's records fails (no network) is reported failed and keeps no last-synchronised time, so the next sync asks for all the records it missed.</summary>
        [Fact]
        public async Task A_sync_that_could_not_read_the_servers_records_is_failed_and_fetches_them_all_next_time()
        {
            var store = Store(":memory:");
            var hub = new EventHub(new Prism.Events.EventAggregator());
            var configs = new ConfigurationRepository(store);
            await configs.Upsert(c => { });
            var config = new ConfigurationService(configs, new ThreadInvocationHelper());
            while (config.CurrentConfiguration == null)
                await Task.Delay(10);
            var offline = Fake<IMaintenanceRecordServiceClient>(("get_SyncType", DalleVik.Portable.Synchronizer2.SyncType.CVC),
                ("GetModels", Task.FromException<System.Collections.Generic.IEnumerable<MaintenanceServiceRecord>>(new System.Net.Http.HttpRequestException("offline"))));
            var sync = new DalleVik.Portable.Synchronizer2.Synchronizer(Fake<IReadOnlyDynamicPolicyRegistry>(("GetDynamicAsyncPolicy", Polly.Policy.NoOpAsync())),
                new ISynchronizableWithExtendedDataResolver[0], config, Fake<IAuthStateService>(("Get", Task.FromResult(new AuthState { RefreshToken = "signed in" }))),
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, hub, null, null,
                offline, new MaintenanceRecordRepository(store, hub, new InMemoryDataCache<MaintenanceServiceRecord>()), null, null, null, null, null, null, null, null, null, null, null, null, null,
                new ThreadInvocationHelper());
            var statuses = new System.Collections.Generic.List<SyncStatusMessageType>();
            hub.SubscribeWithKeepAlive<IndividualSyncStatusMessage>(m => statuses.Add(m.MessageType));

            await sync.Synchronize<MaintenanceServiceRecord>();
            await Task.Delay(1000); // the configuration takes a change a moment after it is applied

            Assert.Equal(new[] { SyncStatusMessageType.Started, SyncStatusMessageType.Failed }, statuses);
            Assert.Null(await sync.GetLastSynchronized<MaintenanceServiceRecord>());
        }

        /// <summary>The vehicle sync fetches the maintenance schedule's current tasks only; the maintenance schedule page, opened within the cache's five
        /// minutes, gets the complete schedule it asks for, not the sync's.</summary>
        [Fact]
        public async Task The_maintenance_page_gets_the_complete_schedule_after_the_sync_fetched_the_current_tasks_only()
        {
            var client = DispatchProxy.Create<IMaintenanceServiceClient, DalleVik.Tests.Portable.Misc.MiscJobTests.Stand>();
            ((DalleVik.Tests.Portable.Misc.MiscJobTests.Stand)(object)client).Answer = (name, args) => name == nameof(IMaintenanceServiceClient.GetMaintenanceScheduleAsync)
                ? Task.FromResult(new MaintenanceSchedule { Intervals = ((bool)args[1] ? new[] { "Break-in", "Annual" } : new[] { "Annual" }).Select(k => new ServiceInterval { IntervalKey = k }).ToList() })
                : null;
            var maintenance = new DalleVik.Portable.Service.MaintenanceService(client, new InMemoryDataCache<MaintenanceSchedule>());
            var vehicle = new DalleVik.Portable.Models.Vehicle { Name = "Trail sled" };

            await maintenance.GetMaintenanceScheduleAsync(vehicle, false); // as the vehicle sync asks
            var shown = await maintenance.GetMaintenanceScheduleAsync(vehicle, true); // as the maintenance schedule page asks

            Assert.Equal(new[] { "Break-in", "Annual" }, shown.Intervals.Select(i => i.IntervalKey));
        }

        /// <summary>Runs a tap on the main loop, where the app runs taps and the page models' message handlers.</summary>
        static Task OnMain(Func<Task> tap)
        {
            var done = new TaskCompletionSource();
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(async () =>
            {
                try { await tap(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        /// <summary>Navigates to the page model with the parameter its callers pass.</summary>
        static Task Open(PageModelBase model, object parameter) => (Task)typeof(PageModelBase).GetMethod("OnNavigatedTo", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(model, new object[] { new PageModelNavigationEventArgs(parameter, PageModelNavigationMode.Forward) });

        [Fact]
        public Task AVehicleAddedAndRenamedShowsItsNewNameInTheDrawerAndOnTheServer() => WithSignedInRider(async phone =>
        {
            var drawer = new VehiclesListPageModel(phone.Users, Fake<IGarageService>(), Fake<IEventHub>());
            var add = new VehicleEditPageModel(phone.Users, null, phone.Sync);
            (add.Vehicle.Name, add.Vehicle.Vin) = ("Trail sled", "1ABCD23EF4G567890");
            await add.SaveVehicleCommand.ExecuteAsync();
            Assert.Equal("Trail sled", Assert.Single(await phone.Vehicles.Get()).Name);

            var edit = new VehicleEditPageModel(phone.Users, null, phone.Sync);
            await Open(edit, (await phone.Users.Get()).Vehicles.Single());
            edit.Vehicle.Name = "Race sled";
            await edit.SaveVehicleCommand.ExecuteAsync();

            for (int i = 0; i < 100 && drawer.Vehicles.SingleOrDefault()?.Name != "Race sled"; i++)
                await Task.Delay(50);
            Assert.Equal((add.Vehicle.Guid, "Race sled"), drawer.Vehicles.Select(v => (v.Guid, v.Name)).Single());
            var listed = Assert.Single(await phone.Vehicles.Get());
            Assert.Equal((add.Vehicle.Guid, "Race sled", "1ABCD23EF4G567890"), (listed.Guid, listed.Name, listed.Vin));
        });

        /// <summary>A maintenance reminder deleted on the phone at its local time is deleted on the server at that time and reads back so.</summary>
        [Fact]
        public Task AReminderDeletedOnThePhoneReadsBackWithItsDeletionDate() => WithSignedInRider(async phone =>
        {
            var auth = new AuthState { AccessToken = (await phone.Users.Get()).AccessToken, RefreshToken = "signed in" };
            using var http = new System.Net.Http.HttpClient();
            http.DefaultRequestHeaders.Authorization = auth.GetAuthorizationHeaderValue();
            var id = Guid.NewGuid().ToString();
            (await http.PostAsync(AppConfig.Settings.TrailApiBaseUrl + "maintenance-reminder",
                new System.Net.Http.StringContent($"{{\"id\":\"{id}\",\"description\":\"Change the oil\"}}", System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            var reminders = new MaintenanceReminderServiceClient(new System.Net.Http.HttpClient(), Fake<IAuthStateService>(("get_CurrentAuthenticatedUser", auth)));

            var deleted = new DalleVik.Portable.Models.MaintenanceReminder { Id = id, DeletionDate = DateTime.Now };
            await reminders.DeleteMaintenanceReminder(deleted);

            var read = Assert.Single(await reminders.GetMaintenanceReminders(), r => r.Id == id);
            Assert.Equal(deleted.DeletionDate.Value.ToUniversalTime(), read.DeletionDate?.ToUniversalTime());
        });

        /// <summary>Of two records added on the maintenance tab one is edited and one deleted: the server keeps the edited one, and after full syncs (the later
        /// synchroniser's stored records too) it keeps its vehicle, description and odometer, and the deleted one stays deleted.</summary>
        [Fact]
        public Task OfTwoMaintenanceRecordsTheDeletedOneStaysDeletedAndTheEditedOneIsKept() => WithSignedInRider(async phone =>
        {
            var vehicle = new DalleVik.Portable.Models.Vehicle { Name = "Trail sled" };
            await phone.Users.UpsertVehicle(vehicle);
            var tab = new VehicleReadPageModel(phone.Users, Fake<IGarageService>(), Fake<IEventHub>(), null, phone.Sync);
            await Open(tab, null);
            foreach (var description in new[] { "Oil change", "New belt" })
            {
                var add = new MaintenanceRecordEditPageModel(phone.Users, phone.Sync) { Description = description, Odometer = "1500" };
                await OnMain(async () => { await Open(add, new object[] { tab.Vehicle }); await add.DoneCommand.ExecuteAsync(); });
            }
            Assert.Equal(2, (await phone.Records.GetByVehicleId(vehicle.Guid)).Count());
            for (int i = 0; i < 100 && tab.Vehicle.MaintenanceRecords.Count != 2; i++)
                await Task.Delay(50);

            var edit = new MaintenanceRecordEditPageModel(phone.Users, phone.Sync);
            await OnMain(() => Open(edit, new object[] { tab.Vehicle, tab.Vehicle.MaintenanceRecords.Single(r => r.Description == "New belt") }));
            edit.Description = "New belt and clutch";
            await OnMain(() => edit.DoneCommand.ExecuteAsync());
            await OnMain(() => tab.DeleteMaintenanceRecordCommand.ExecuteAsync(tab.Vehicle.MaintenanceRecords.Single(r => r.Description == "Oil change")));
            Assert.Equal("New belt and clutch", Assert.Single(await phone.Records.GetByVehicleId(vehicle.Guid), r => !r.IsSoftDeleted).Description);

            for (int i = 0; i < 3; i++)
                await phone.Sync.SynchronizeAll();
            var local = Assert.Single(Assert.Single((await phone.Users.Get()).Vehicles).MaintenanceRecords);
            var kept = Assert.Single(await phone.Records.GetByVehicleId(vehicle.Guid));
            Assert.Equal(("New belt and clutch", local.Odometer.Meters, vehicle.Guid), (kept.Description, kept.Odometer.Meters, kept.VehicleId));
            Assert.Equal("New belt and clutch", local.Description);
        });
    }
}
