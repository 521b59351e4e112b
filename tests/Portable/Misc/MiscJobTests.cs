/*
 * Tests page models and service clients end to end. Several tests call
 * BackendVehiclesJobTests.StartBackend, sign in with a password grant and point AppConfig's shared
 * base URLs at that backend, restoring the URLs afterwards. Because those URLs are static, the
 * collection attribute stops these tests from running in parallel with the backend tests. Most
 * other collaborators are DispatchProxy fakes built on Stand: each records its calls and answers
 * with an empty value unless the test supplies its own answer. Tests whose page models use dialogs
 * or analytics register them in TinyIoC's shared container first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.Notifications;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Customer;
using DalleVik.Portable.Storage;
using Xunit;
using AppConfig = DalleVik.Portable.AppConfig;

namespace DalleVik.Tests.Portable.Misc
{
    /// <summary>Runs with the backend tests: it points AppConfig's shared URLs at its own backend.</summary>
    [Collection("BackendVehiclesJobTests")]
    public class MiscJobTests
    {
        /// <summary>Answers every call with its return type's empty value and tells which page model was navigated to.</summary>
        public class Stand : DispatchProxy
        {
            /// <summary>
            /// Completed by the first NavigateTo call with that call's generic type argument;
            /// TrySetResult keeps the first page if navigation happens again.
            /// </summary>
            public TaskCompletionSource<Type> NavigatedTo = new TaskCompletionSource<Type>();
            /// <summary>
            /// Every call in order, including the ones the test answers itself; property getters
            /// are recorded as "get_" plus the property name.
            /// </summary>
            public List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
            /// <summary>A test's own answer to a call, where it gives one.</summary>
            public Func<string, object[], object> Answer = (name, args) => null;

            /// <summary>
            /// Steps run in this order: record the call, ask the test's Answer, and return that
            /// answer if it is not null. Because of this, a NavigateTo call the test answers itself
            /// does not complete NavigatedTo. Otherwise the method returns the empty value for the
            /// return type: a completed Task, a completed Task&lt;T&gt; holding null or the value
            /// type's default, a default value type, or null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add((method.Name, args));
                // A null answer means "no answer", so the call falls through to the empty value; a
                // test cannot deliberately return null.
                if (Answer(method.Name, args) is object answer)
                    return answer;
                if (method.Name == "NavigateTo")
                    NavigatedTo.TrySetResult(method.GetGenericArguments()[0]);
                var type = method.ReturnType;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                // Task.FromResult is built through reflection for T. For example, Task<bool>
                // yields a completed task with false, because reflection turns the null argument
                // into the default of a value type.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null });
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }

        /// <summary>
        /// Auth-state stub that holds the tokens from SignIn. Upsert applies the action to that
        /// same AuthState in place, and Delete answers true without clearing anything.
        /// </summary>
        sealed class SignedIn : IAuthStateService
        {
            public AuthState CurrentAuthenticatedUser { get; set; }
            public AuthenticationState CurrentState => CurrentAuthenticatedUser.CurrentState();
            public User CurrentUser { get; set; }
            public Task<AuthState> Get() => Task.FromResult(CurrentAuthenticatedUser);
            public Task Upsert(Action<AuthState> upsertAction) { upsertAction(CurrentAuthenticatedUser); return Task.CompletedTask; }
            public Task<bool> Delete() => Task.FromResult(true);
        }

        /// <summary>
        /// Each call creates a new proxy with its own Stand state, so calls and navigation are
        /// never shared between fakes.
        /// </summary>
        static T Fake<T>() => DispatchProxy.Create<T, Stand>();

        /// <summary>
        /// Sets the answer after creation. The cast goes through object because the proxy is a
        /// Stand-derived instance, not a Stand variable.
        /// </summary>
        static T Fake<T>(Func<string, object[], object> answer)
        {
            var fake = Fake<T>();
            ((Stand)(object)fake).Answer = answer;
            return fake;
        }

        /// <summary>
        /// Posts a password grant that carries only a username to the backend's token endpoint, and
        /// wraps the access and refresh tokens from the JSON reply in a SignedIn stub.
        /// </summary>
        static async Task<SignedIn> SignIn(string root, string rider)
        {
            using var http = new HttpClient();
            var answer = await http.PostAsync(root + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = rider }));
            var tokens = JsonNode.Parse(await answer.Content.ReadAsStringAsync());
            return new SignedIn { CurrentAuthenticatedUser = new AuthState { AccessToken = (string)tokens["access_token"], RefreshToken = (string)tokens["refresh_token"] } };
        }

        /// <summary>
        /// Points TrailApiBaseUrl at the backend's "/trail/" path for the test body only. The
        /// finally block restores it even when the body throws, so later tests see the original
        /// URL.
        /// </summary>
        static async Task<T> WithBackend<T>(Func<string, Task<T>> test)
        {
            var root = await DalleVik.Tests.Backend.BackendVehiclesJobTests.StartBackend();
            var trail = AppConfig.Settings.TrailApiBaseUrl;
            AppConfig.Settings.TrailApiBaseUrl = root + "/trail/";
            try { return await test(root); }
            finally { AppConfig.Settings.TrailApiBaseUrl = trail; }
        }

        [Fact]
        public async Task AReportedIssueReachesTheServerWithItsPlaceAndTheRiderSeesTheThankYouPage()
        {
            // Both registrations go into TinyIoC's shared container before the page model is
            // built.
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            TinyIoC.TinyIoCContainer.Current.Register<IEventHub>(new EventHub(new Prism.Events.EventAggregator()));
            (JsonArray stored, Type next) = await WithBackend(async root =>
            {
                var rider = await SignIn(root, "rider@example.com");
                var navigation = Fake<INavigationService>();
                // Forms is initialised with an Android application, and MainActivity's static
                // Activity is filled through reflection, both before the device information
                // service is created.
                Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
                typeof(DalleVik.Droid.MainActivity).GetProperty(nameof(DalleVik.Droid.MainActivity.Activity)).SetValue(null, new DalleVik.Droid.MainActivity());
                var device = new DalleVik.Droid.Services.DroidDeviceInformationService();
                var model = new ReportIssuePageModel(navigation, Acr.UserDialogs.UserDialogs.Instance, new EventHub(new Prism.Events.EventAggregator()),
                    new FeedbackServiceClient(null, rider), new EmailHelper(null, device, null, rider, Fake<IRideTypeService>()))
                { Description = "Bridge washed out" };
                // The place handed in at navigation must later come back as the stored feedback's
                // Latitude and Longitude.
                await model.OnNavigatingTo(new GeoCoordinate(47.61, -122.33));
                // Execute returns without waiting for the submission, so the test waits on
                // NavigatedTo instead. WaitAsync throws a TimeoutException after 10 seconds.
                model.SubmitCommand.Execute(null);
                var page = await ((Stand)(object)navigation).NavigatedTo.Task.WaitAsync(TimeSpan.FromSeconds(10));
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Authorization = rider.CurrentAuthenticatedUser.GetAuthorizationHeaderValue();
                // Reads the stored feedback back as the same rider. Both results leave
                // WithBackend, so the assertions run after the URL has been restored.
                return (JsonNode.Parse(await http.GetStringAsync(root + "/trail/feedback")).AsArray(), page);
            });
            Assert.Equal(typeof(ReportIssueThankYouPageModel), next);
            var feedback = Assert.Single(stored);
            Assert.Equal(("Bridge washed out", 47.61, -122.33), ((string)feedback["Description"], (double)feedback["Latitude"], (double)feedback["Longitude"]));
        }

        [Fact]
        public async Task ANameChangedOnOnePhoneIsReadOnAnother()
        {
            // Two clients that sign in separately as the same rider act as two phones.
            var name = await WithBackend(async root =>
            {
                async Task<CustomerProfileServiceClient> Phone(ISingletonRepository<User> users) => new CustomerProfileServiceClient(users,
                    new EventHub(new Prism.Events.EventAggregator()), null, await SignIn(root, "rider@example.com"), new DalleVik.Portable.Extensions.ThreadInvocationHelper());
                // The first phone has a real UserRepository over an in-memory cache and saves the
                // first name "Ann".
                await (await Phone(new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory))))
                    .UpdateCustomerProfileFirstName(new CustomerProfile { FirstName = "Ann", LastName = "Lee" });
                // The second phone's repository is a fake that returns only empty values, so it
                // can learn the name only from the server.
                var other = await Phone(Fake<ISingletonRepository<User>>());
                CustomerProfile read = null;
                // Polls up to 100 times, 100 ms apart, so about 10 seconds in all, and stops at
                // the first profile whose FirstName is set. The delay runs after each read.
                for (var i = 0; i < 100 && read?.FirstName == null; i++, await Task.Delay(100))
                    read = await other.GetCustomerProfile(true);
                // Null when no read ever returned a first name, which fails the assertion.
                return read?.FirstName;
            });
            Assert.Equal("Ann", name);
        }

        /// <summary>
        /// In-memory profile client: reads return Stored, and an update replaces Stored with the
        /// profile given, so the test sees what the page model saved.
        /// </summary>
        sealed class RiderProfiles : IRiderProfileServiceClient
        {
            public RiderProfile Stored = new RiderProfile { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", PostalCode = "55401", Country = "USA" };
            public Task<RiderProfile> GetRiderProfile(bool forceUpdate = false) => Task.FromResult(Stored);
            public Task UpdateRiderProfile(RiderProfile profile, System.Threading.CancellationTokenSource tokenSource = null) { Stored = profile; return Task.CompletedTask; }
        }

        /// <summary>A rider in the United States continues from the RIDE COMMAND+ rider information page: the profile keeps its country code.</summary>
        [Fact]
        public async Task ARiderInTheUnitedStatesKeepsTheProfilesCountryCodeOnContinue()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            TinyIoC.TinyIoCContainer.Current.Register(Fake<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>());
            var profiles = new RiderProfiles();
            // The signed-in state carries only the profile's email; every other collaborator
            // except the profile client is a fake.
            var model = new RCPRiderInformationPageModel(Fake<INetworkConnectivityService>(), Fake<INavigationService>(), Fake<IGarageService>(), profiles,
                Acr.UserDialogs.UserDialogs.Instance, new SignedIn { CurrentAuthenticatedUser = new AuthState { Profile = new UserProfileDetail { Email = "ann@example.com" } } });
            await model.OnNavigatingTo(null);

            // After continuing, Stored holds the profile the page model passed to
            // UpdateRiderProfile.
            await model.OnContinueCommandAsync();

            Assert.Equal("USA", profiles.Stored.Country);
        }

        [Fact]
        public async Task TheServersKillSwitchesReachTheFeatureService()
        {
            Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
            var features = Fake<IFeatureService>();
            await WithBackend(async root =>
            {
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Authorization = (await SignIn(root, "admin@example.com")).CurrentAuthenticatedUser.GetAuthorizationHeaderValue();
                // Signed in as admin, the test posts a configuration for scope app_IND that sets
                // remote wake disabled, with "true" as a string.
                var config = new StringContent("{\"scope\":\"app_IND\",\"appconfigIsRemoteWakeDisabled\":\"true\"}", System.Text.Encoding.UTF8, "application/json");
                (await http.PostAsync(root + "/trail/appconfig", config)).EnsureSuccessStatusCode();
                // Only the app config client is real and talks to the backend. Every other
                // dependency is a fake, so the flags can be seen on the fake feature service.
                await new RemoteAppConfigService(Fake<IConfigurationService>(), new AppConfigServiceClient(null, null), Fake<IRidingConditionsService>(),
                    Fake<IEventHub>(), features, Fake<DalleVik.Portable.Services.Device.IDeviceInfoService>(), Fake<ISingletonRepository<RemoteFeatureFlags>>()).GetAppConfigValues();
                return 0;
            });
            // Single throws unless InitializeRemoteFeatureFlags was called exactly once; its first
            // argument holds the flags that were built.
            var flags = (RemoteFeatureFlags)((Stand)(object)features).Calls.Single(c => c.Name == nameof(IFeatureService.InitializeRemoteFeatureFlags)).Args[0];
            Assert.True(flags.IsRemoteWakeDisabled);
            // Remote operations were not in the posted configuration, so their flag must stay
            // false.
            Assert.False(flags.IsRemoteOperationsDisabled);
        }

        [Fact]
        public async Task ASearchedNameWithAnAmpersandFindsOnlyThePlaceOfThatName()
        {
            // A per-run tag keeps the names unique, so waypoints left on the backend by other runs
            // cannot add results.
            var tag = Guid.NewGuid().ToString("N");
            var found = await WithBackend(async root =>
            {
                var rider = await SignIn(root, "rider@example.com");
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Authorization = rider.CurrentAuthenticatedUser.GetAuthorizationHeaderValue();
                // Both waypoints start with "Bait {tag}", but only one carries "& Tackle". The tag
                // is hex, so it needs no JSON escaping.
                foreach (var name in new[] { $"Bait {tag} & Tackle", $"Bait {tag} Shop" })
                    (await http.PostAsync(root + "/trail/v2/waypoints", new StringContent($"{{\"name\":\"{name}\"}}", System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                // The search URL is swapped separately from the trail URL and restored in its own
                // finally block.
                var search = AppConfig.Settings.SearchApiBaseUrl;
                AppConfig.Settings.SearchApiBaseUrl = root + "/search/";
                try { return await new SearchServiceClient(new HttpClient(), rider, null).GetSearchResultsFromServices($"Bait {tag} & Tackle"); }
                finally { AppConfig.Settings.SearchApiBaseUrl = search; }
            });
            // Exactly one result with the full searched name shows that the ampersand did not cut
            // the query short.
            Assert.Equal($"Bait {tag} & Tackle", Assert.Single(found).Name);
        }

        [Fact]
        public async Task NearbyDealersAreTheNearestOfTheAppsProductLineNearestFirst()
        {
            // Builds a dealer with one product line. The coordinates list is filled longitude
            // first, then latitude, and the DTO is converted to a Dealer.
            static Dealer At(string id, string line, double lat, double lon) => new DealerDto
            {
                DealerId = id, DealerName = id, RawProductLines = new List<string> { line }, Address = new DealerDto.AddressDetail(),
                Geometry = new DealerDto.DealerGeometry { Coordinates = new List<double> { lon, lat } },
            }.ConvertToDealer();
            // The repository runs on in-memory caches only.
            var repository = new DealerRepository(null, Fake<IRideTypeService>(), new LocalBlobCache(BlobCache.InMemory),
                new EventHub(new Prism.Events.EventAggregator()), new InMemoryDataCache<Dealer>());
            // Seen from 47.61, -122.33: "snow" is nearest at 47.6 but belongs to the SNO line,
            // "near" at 47.5 is about 0.11 degrees away, and "far" at 45.0 is about 2.6 degrees
            // away.
            foreach (var dealer in new[] { At("far", "IND", 45.0, -122.3), At("near", "IND", 47.5, -122.3), At("snow", "SNO", 47.6, -122.3) })
            {
                // Each dealer gets a fresh Guid before it is stored.
                dealer.Guid = Guid.NewGuid();
                await repository.Create(dealer);
            }
            var service = new DealerService(repository, null, null, null);

            var nearby = await service.GetNearbyDealers(new GeoCoordinate(47.61, -122.33), 2);

            // The expected list holds only IND dealers, which depends on the app's SKU being IND.
            Assert.Equal(AppSku.IND, AppConfig.AppSku);
            // The answer is "near" then "far": "snow" is left out and the other two are ordered by
            // distance.
            Assert.Equal(new[] { "near", "far" }, nearby.Select(d => d.Id));
        }

        /// <summary>The notifications a sync brings while the page loads reach the page's list.</summary>
        [Fact]
        public async Task TheNotificationsTheSyncBringsShowOnTheNotificationsPage()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // Notifications returns this same collection. SyncNotifications adds one notification
            // to it, so the list fills only if the page model syncs.
            var held = new ObservableCollectionEx<NotificationBase>();
            var notifications = Fake<INotificationService>((name, args) =>
            {
                if (name == nameof(INotificationService.SyncNotifications))
                    held.Add(new LowBatteryNotification { Body = "Battery low" });
                return name == "get_Notifications" ? held : null;
            });
            // BeginInvoke runs the given action at once on the calling thread. DynamicInvoke gives
            // null for an Action, so the call then falls through to the empty value.
            var uiThread = Fake<IThreadInvocationHelper>((name, args) => name == nameof(IThreadInvocationHelper.BeginInvoke) ? ((Action)args[0]).DynamicInvoke() : null);
            // The factory builds each notification's view model from the "entity" parameter.
            var model = new NotificationsPageModel(uiThread, Fake<INavigationService>(), notifications, Fake<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>(),
                Fake<IFeatureService>(), (type, parameters) => new DefaultNotificationViewModel(null, notifications, (NotificationBase)parameters["entity"]));

            await model.OnLoading();

            // Waits up to about 5 seconds, because the sync may finish after OnLoading has
            // returned.
            for (var i = 0; i < 50 && model.Notifications.Count == 0; i++)
                await Task.Delay(100);
            Assert.Equal("Battery low", Assert.Single(model.Notifications).Body);
        }

        /// <summary>Keeps what is posted to it, such as the throw of an async void method that failed, to be run by the test.</summary>
        sealed class Posts : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks are only collected here; nothing runs until the test runs them.
            /// </summary>
            public readonly List<Action> Queued = new List<Action>();
            public override void Post(SendOrPostCallback d, object state) => Queued.Add(() => d(state));
        }

        /// <summary>A permission request that fails after the confirmation popup does not end the app, and the switch still shows the device's permission.</summary>
        [Fact]
        public async Task AFailedPermissionRequestAfterThePopupLeavesTheSettingsPageStanding()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // The permission request fails with a faulted task, while the permission check answers
            // true.
            var notifications = Fake<INotificationService>((name, args) => name == nameof(INotificationService.RequestDevicePermissionAsync)
                ? Task.FromException(new InvalidOperationException("No activity to ask from"))
                : name == nameof(INotificationService.HasDevicePermissionAsync) ? Task.FromResult(true) : null);
            var model = new NotificationSettingsPageModel(Fake<IEventHub>(), Fake<Acr.UserDialogs.IUserDialogs>(), Fake<IFeatureService>(), Fake<INavigationService>(),
                Fake<IThreadInvocationHelper>(), notifications, Fake<IRiderProfileServiceClient>(), Fake<IConfigurationService>(), Fake<IGarageService>());
            // While this context is current, an exception thrown from an async void method is
            // posted to it rather than raised on the thread pool, where it would end the process.
            var (posts, before) = (new Posts(), SynchronizationContext.Current);
            SynchronizationContext.SetSynchronizationContext(posts);

            await model.OnNavigatingBackTo(new NavigationParameters { { NavParamKeys.RequestNotificationPermission, true } });

            // The original context is restored first; running the queued work then rethrows any
            // captured exception and fails the test.
            SynchronizationContext.SetSynchronizationContext(before);
            posts.Queued.ForEach(run => run());
            // The switch must still show the permission the device reports.
            Assert.True(model.IsNotificationsEnabled);
        }

        /// <summary>A rider who confirms turning remote location services off has the vehicle's location alerts turned off with them.</summary>
        [Fact]
        public async Task TurningRemoteLocationServicesOffTurnsTheLocationAlertsOff()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            // Filled with the parameters passed to NavigateToPopup, so the test can run the
            // popup's ConfirmCommand itself.
            NavigationParameters popup = null;
            // The vehicle returned for GetVehicleByVIN has BumpAlert on.
            var vehicle = new DalleVik.Portable.Models.Vehicle { ConnectedVehicleData = new ConnectedVehicleData { SecuritySettings = new VehicleSecuritySettings { BumpAlert = true } } };
            var alerts = Fake<IActiveAlertStateService>();
            var navigation = Fake<INavigationService>((name, args) =>
            {
                if (name != nameof(INavigationService.NavigateToPopup))
                    return null;
                popup = (NavigationParameters)args[0];
                return Task.FromResult<INavigationResult>(new NavigationResult());
            });
            var model = new PrivacySettingsPageModel(navigation,
                Fake<Acr.UserDialogs.IUserDialogs>(),
                Fake<IVehiclePrivacySettingsService>((name, args) => name == nameof(IVehiclePrivacySettingsService.Get) ? Task.FromResult(new VehiclePrivacySettings()) : null),
                Fake<IEventHub>(), alerts,
                Fake<IGarageService>((name, args) => name == nameof(IGarageService.GetVehicleByVIN) ? Task.FromResult(vehicle) : null),
                Fake<IVehicleSettingsService>(), Fake<DalleVik.Portable.WorkPoller.IWorkPoller>(), Fake<IXamarinEssentialsService>());
            await model.OnNavigatingTo(new NavigationParameters
            {
                { "PrivacyPageType", StringResources.RemoteLocationServices },
                { "VehiclePrivacySettings", new VehiclePrivacySettings { Vin = "VIN1" } },
            });

            // With the switch off, the toggle command opens the confirmation popup, and its
            // ConfirmCommand is run directly as a rider's confirm.
            model.ServiceIsToggled = false;
            await model.ToggleServiceCommand.ExecuteAsync();
            await ((CommandEx)popup["ConfirmCommand"]).ExecuteAsync();

            var update = ((Stand)(object)alerts).Calls.Single(c => c.Name == nameof(IActiveAlertStateService.UpdateLocationAlertSettings));
            // UpdateLocationAlertSettings must be called exactly once, with the vehicle, false and
            // true in that order.
            Assert.Equal(new object[] { vehicle, false, true }, update.Args);
        }

        /// <summary>A toggle popup confirmed with true, as PopPopupAsync hands it back, saves the switch's position on the privacy page below.</summary>
        [Fact]
        public async Task ATogglePopupConfirmedWithTrueSavesTheSwitch()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            TinyIoC.TinyIoCContainer.Current.Register(Fake<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>());
            // Get returns empty privacy settings, and the Put calls are recorded for the
            // assertion.
            var privacy = Fake<IVehiclePrivacySettingsService>((name, args) => name == nameof(IVehiclePrivacySettingsService.Get) ? Task.FromResult(new VehiclePrivacySettings()) : null);
            var model = new PrivacySettingsPageModel(Fake<INavigationService>(), Fake<Acr.UserDialogs.IUserDialogs>(), privacy, Fake<IEventHub>(),
                Fake<IActiveAlertStateService>(), Fake<IGarageService>(), Fake<IVehicleSettingsService>(), Fake<DalleVik.Portable.WorkPoller.IWorkPoller>(), Fake<IXamarinEssentialsService>());
            await model.OnNavigatingTo(new NavigationParameters
            {
                { "PrivacyPageType", StringResources.RemoteLocationServices },
                { "VehiclePrivacySettings", new VehiclePrivacySettings { Vin = "VIN1" } },
            });

            model.ServiceIsToggled = false;
            // Passes true, the result a confirmed popup hands back.
            await model.OnNavigatingBackTo(true);

            var put = ((Stand)(object)privacy).Calls.Single(c => c.Name == nameof(IVehiclePrivacySettingsService.Put));
            // With the switch off, the single Put must carry LocationServicesDisabled set to true.
            Assert.True(((VehiclePrivacySettings)put.Args[0]).LocationServicesDisabled);
        }

        /// <summary>A rider who removes their last saved item sees the empty list, not the item, when the refresh finds no favorites.</summary>
        [Fact]
        public async Task RemovingTheLastFavoriteEmptiesTheSavedList()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            TinyIoC.TinyIoCContainer.Current.Register(Fake<LocalyticsXamarin.Forms.ILocalyticsXamarinForms>());
            var saved = new Event { Guid = Guid.NewGuid() };
            var removed = false;
            // GetAllFavorites returns the saved event until RemoveFavorite has been called. After
            // that it falls through to Stand, whose task holds a null result.
            var favorites = Fake<DalleVik.Portable.Services.Favorites.IFavoritesService>((name, args) =>
            {
                if (name == nameof(DalleVik.Portable.Services.Favorites.IFavoritesService.RemoveFavorite))
                    removed = true;
                return name == nameof(DalleVik.Portable.Services.Favorites.IFavoritesService.GetAllFavorites) && !removed ? Task.FromResult(new CollectionContents { saved }) : null;
            });
            // The IsUserAuthenticated getter answers true; every other member answers empty.
            var model = new FavoritesPageModel(Fake<IAuthenticationService>((name, args) => name == "get_" + nameof(IAuthenticationService.IsUserAuthenticated) ? true : null),
                Fake<IEventHub>(), Fake<DalleVik.Portable.Services.Events.IReshareService<Event>>(), favorites, Fake<INavigationService>(), Fake<DalleVik.Portable.Controllers.IMainMapController>());
            // The lazy initialization loads the first list, which holds the one saved favorite.
            await ((DalleVik.Portable.Pages.ILazyInitializeAsync)model).InitializeAsync();
            Assert.Single(model.Favorites);

            // Toggling the saved item removes it, and the refresh that follows gets a null result.
            await model.ToggleFavoriteCommand.ExecuteAsync(new FavoriteableItem<Event>(saved));

            Assert.True(model.IsListEmpty);
        }
    }
}
