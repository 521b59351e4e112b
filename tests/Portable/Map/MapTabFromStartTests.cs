/*
 * Starts the whole app in this process against the backend and drives its map tab the way a rider
 * would. The first two tests point AppConfig's trail API and sign-in URLs at the backend, and in
 * finally they restore those URLs and delete the stored user, because both are process-wide. Pages
 * are found by walking the Xamarin.Forms page tree, and private managers and fields are reached
 * through reflection. UI actions run on the Android main looper through OnMain, with Until polling
 * for their results. The tests cover locate-me plus a confirmed long tap that adds a waypoint, a
 * destination trail system's pin, and a crosshair set while the configuration is still loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Locations;
using Android.OS;
using DalleVik.Droid;
using DalleVik.Tests.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Storage;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Portable.Map
{
    /// <summary>
    /// Being in the same collection as the other backend tests keeps them from running in parallel
    /// with this one while AppConfig.Settings is changed.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class MapTabFromStartTests
    {
        /// <summary>The rider answers the waypoint's confirm with OK; every other dialog goes to the dialogs' stand-in.</summary>
        public class ConfirmsWaypoints : DispatchProxy
        {
            /// <summary>
            /// The dialog service being wrapped; calls not answered here are passed on to it.
            /// </summary>
            internal IUserDialogs Screen;
            /// <summary>
            /// Only a ConfirmAsync whose first argument is a message starting with the add-waypoint
            /// text is answered true, without showing anything.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == nameof(IUserDialogs.ConfirmAsync) && args[0] is string message && message.StartsWith("Add a new waypoint") ? Task.FromResult(true) : method.Invoke(Screen, args);
        }

        /// <summary>Signed in from the start, the rider gives a position and taps locate-me on the map tab (the camera follows the
        /// positions after), then long-taps the map and confirms: the waypoint is stored, posted to the backend, shown on the map and its drawer opens.</summary>
        [Fact]
        public async Task OnTheMapTabLocateMeFollowsThePositionAndALongTapAddsAWaypointWithItsDrawer()
        {
            var root = await StartBackend();
            var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
            var container = TinyIoCContainer.Current;
            try
            {
                // The app starts as in a new process (its store stays: a rider signed in there still is).
                Environment.SetEnvironmentVariable("DALLEVIK_DATA", System.IO.Directory.CreateTempSubdirectory().FullName);
                // A non-null result from Start fails the test here.
                Assert.Null(await InProcessApp.Start());
                // Looks for the walkthrough among the modal pages; the result is null while the
                // app has no main page.
                WelcomeWalkthroughPage Walkthrough() => Application.Current?.MainPage?.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().FirstOrDefault();
                // The map page is the root of one of the tabbed page's navigation pages, inside
                // the flyout page's detail.
                MapPage Shown() => ((Application.Current?.MainPage as FlyoutPage)?.Detail as TabbedPage)?.Children.OfType<NavigationPage>().Select(n => n.RootPage).OfType<MapPage>().FirstOrDefault();
                // Signed in counts only when all three hold at once: the user is authenticated,
                // the map page is present and the walkthrough is gone.
                bool SignedIn() => container.Resolve<AuthenticationStateMachine>().IsAuthenticated && Shown() != null && Walkthrough() == null;
                // Either a walkthrough appears or a user stored by an earlier start is restored;
                // Until does not fail when its 10 s run out.
                await Until(() => Walkthrough() != null || SignedIn(), 10);
                if (Walkthrough() is WelcomeWalkthroughPage walkthrough)
                {
                    Environment.SetEnvironmentVariable("ANDROIDHOST_USER", Guid.NewGuid() + "@example.com");
                    await OnMain(() => ((WelcomeWalkthroughPageModel)walkthrough.BindingContext).SignUpSignInCommand.Execute(null));
                }
                // Allows up to 30 s for sign-in to finish; the page and model below are taken from
                // this state.
                await Until(SignedIn, 30);
                var page = Shown();
                var model = (MapPageModel)page.BindingContext;
                // The waypoint manager's private dialog service is swapped for the proxy, which
                // keeps the original to forward to.
                var waypoints = typeof(MapPageModel).GetField("waypointAnnotationManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(model);
                var dialogs = typeof(WaypointAnnotationManager).GetField("dialogService", BindingFlags.Instance | BindingFlags.NonPublic);
                var confirms = DispatchProxy.Create<IUserDialogs, ConfirmsWaypoints>();
                ((ConfirmsWaypoints)(object)confirms).Screen = (IUserDialogs)dialogs.GetValue(waypoints);
                dialogs.SetValue(waypoints, confirms);

                // The map tab is shown first; where the platform stand-in sends it no Appearing, do its part.
                await Until(() => page.Content != null, 3);
                if (page.Content == null)
                    await OnMain(page.SendAppearing);
                // Waits up to 10 s for the model's map operations before any camera check.
                await Until(() => model.MapOperations != null, 10);
                var map = model.MapOperations;
                Assert.NotNull(map);

                // A position, then locate-me: the camera goes to the rider and follows the next position.
                var gps = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                await OnMain(() => gps.SetTestProviderLocation(LocationManager.GpsProvider, Fix(45.0, -93.0)));
                await OnMain(() => model.LocateUserCommand.Execute(null));
                // Compared after rounding to 6 decimals, so tiny conversion differences in the map
                // centre do not count.
                Assert.Equal((45.0, -93.0), (Math.Round(map.MapCenterCoordinate.Latitude, 6), Math.Round(map.MapCenterCoordinate.Longitude, 6)));
                // A short pause comes before the second fix; the assertion after it expects the
                // camera to have moved already.
                await Task.Delay(200);
                await OnMain(() => gps.SetTestProviderLocation(LocationManager.GpsProvider, Fix(45.002, -93.004)));
                Assert.Equal((45.002, -93.004), (Math.Round(map.MapCenterCoordinate.Latitude, 6), Math.Round(map.MapCenterCoordinate.Longitude, 6)));

                // A long tap on the map (the host's `map longtap` line), confirmed: the waypoint is stored, posted, shown and its drawer opens.
                var host = typeof(AndroidHost.Program);
                // Invokes the host's private Map handler with the words of a typed command. Invoke
                // returns object, so OnMain's Func overload is used and a task it returns is
                // awaited.
                await OnMain(() => host.GetMethod("Map", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "map", "longtap", "45.003", "-93.002" }, page }));
                // Waits up to 10 s for the drawer to show a waypoint.
                await Until(() => (model.CurrentDrawerViewModel as WaypointDrawerViewModel)?.Waypoint != null, 10);
                // Reads the waypoint back from storage by the drawer's GuidKey, which shows that
                // it was stored.
                var waypoint = await container.Resolve<WaypointRepository>().Get(((WaypointDrawerViewModel)model.CurrentDrawerViewModel).Waypoint.GuidKey);
                // Rounded to 4 decimals, coarser than the map centre checks.
                Assert.Equal((45.003, -93.002), (Math.Round(waypoint.GeoCoordinate.Latitude, 4), Math.Round(waypoint.GeoCoordinate.Longitude, 4)));
                var lines = new List<string>();
                // ShowMap writes the map's state as text lines into the list; the centre must
                // still be the last GPS fix, with the camera still following the position.
                await OnMain(() => host.GetMethod("ShowMap", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { page, lines }));
                Assert.Contains(lines, l => l.StartsWith("map: centre 45.002 -93.004") && l.Contains("follow Position,"));
                Assert.Contains(lines, l => l.Contains(". Wine "));
                using var http = new HttpClient();
                // The rider's stored access token authorizes the direct call to the backend's
                // waypoint list.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (await container.Resolve<UserRepository>().Get()).AccessToken);
                string posted = "";
                // Polls up to 50 times, 100 ms apart, until the listing contains the waypoint's
                // key; the delay runs in the loop's increment.
                for (int i = 0; i < 50 && !posted.Contains(waypoint.GuidKey); i++, await Task.Delay(100))
                    posted = await http.GetStringAsync(root + "/trail/v1/waypoints");
                Assert.Contains(waypoint.GuidKey, posted);
            }
            finally
            {
                // Leaves the next start in this process signed out, as a first start is.
                await new UserRepository(Akavache.BlobCache.LocalMachine, new ConfigurationRepository(Akavache.BlobCache.LocalMachine)).Delete();
                // The environment variable and URLs are put back too, so later tests in this
                // process start from their earlier values.
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", null);
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
            }
        }

        /// <summary>A destination trail system the backend holds gets the destination pin on the map tab.</summary>
        [Fact]
        public async Task ADestinationTrailSystemOnTheMapTabGetsTheDestinationPin()
        {
            var root = await StartBackend();
            var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
            try
            {
                using var http = new HttpClient();
                // Gets an access token by password grant with only a username; the token is read
                // from the JSON reply's access_token field.
                var login = await http.PostAsync(root + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "rider@example.com" }));
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", System.Text.Json.Nodes.JsonNode.Parse(await login.Content.ReadAsStringAsync())["access_token"].ToString());
                // The trail system is posted as a GeoJSON Point, whose coordinates put longitude
                // first, so [-93.02, 45.006] means latitude 45.006 and longitude -93.02.
                var guid = Guid.NewGuid();
                (await http.PostAsync(root + "/trail/v1/trailsystems", new StringContent("{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\",\"coordinates\":[-93.02,45.006]},\"properties\":{\"uuid\":\"" + guid
                    + "\",\"name\":\"Rensaren Destination\",\"trailSystemType\":" + (int)TrailSystem.TrailSystemType.DestinationRensaren + ",\"vehicleClasses\":[\"ORM\"],\"callToAction\":[],\"images\":[],\"contacts\":[]}}",
                    System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();

                // The app starts on an empty store and the rider signs in; the map tab is shown first.
                Environment.SetEnvironmentVariable("DALLEVIK_DATA", System.IO.Directory.CreateTempSubdirectory().FullName);
                Assert.Null(await InProcessApp.Start());
                WelcomeWalkthroughPage Walkthrough() => Application.Current?.MainPage?.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().FirstOrDefault();
                MapPage Shown() => ((Application.Current?.MainPage as FlyoutPage)?.Detail as TabbedPage)?.Children.OfType<NavigationPage>().Select(n => n.RootPage).OfType<MapPage>().FirstOrDefault();
                // Waits for the walkthrough alone, because with an empty store there is no user to
                // restore.
                await Until(() => Walkthrough() != null, 10);
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", Guid.NewGuid() + "@example.com");
                await OnMain(() => ((WelcomeWalkthroughPageModel)Walkthrough().BindingContext).SignUpSignInCommand.Execute(null));
                await Until(() => Shown() != null && Walkthrough() == null, 30);
                var page = Shown();
                await Until(() => page.Content != null, 3);
                if (page.Content == null)
                    await OnMain(page.SendAppearing);

                // The trail systems' pins are put on the map once the map is there and the backend's trail systems are stored.
                var manager = (TrailSystemAnnotationManager)typeof(MapPageModel).GetField("trailSystemAnnotationManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page.BindingContext);
                // AnnotationsInitialized is polled until it exists and then awaited for up to 30
                // s; WaitAsync throws if that time runs out.
                await Until(() => manager.AnnotationsInitialized != null, 10);
                await manager.AnnotationsInitialized.WaitAsync(TimeSpan.FromSeconds(30));
                var pins = (List<TrailSystemAnnotation>)typeof(TrailSystemAnnotationManager).GetProperty("Annotations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
                // Exactly one pin must have the posted uuid as its ModelGuid, and it must use the
                // first destination image.
                Assert.Equal(TrailSystemAnnotationManager.DestinationRensarenImages[0], Assert.Single(pins, p => p.ModelGuid == guid).PinImageName);
            }
            finally
            {
                await new UserRepository(Akavache.BlobCache.LocalMachine, new ConfigurationRepository(Akavache.BlobCache.LocalMachine)).Delete();
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", null);
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
            }
        }

        /// <summary>A configuration store that answers only once let go, as a slow store does.</summary>
        class SlowConfiguration : ConfigurationRepository
        {
            /// <summary>
            /// The test completes it to release every pending Get.
            /// </summary>
            internal readonly TaskCompletionSource Let = new TaskCompletionSource();
            public SlowConfiguration() : base(Akavache.BlobCache.LocalMachine) { }
            /// <summary>
            /// Each Get waits for Let before reading the stored configuration.
            /// </summary>
            public override async Task<Configuration> Get(bool includeDeletedChildren = false)
            {
                await Let.Task;
                return await base.Get(includeDeletedChildren);
            }
        }

        /// <summary>The page model shows the crosshair while a map page, appearing for the first time, still loads the configuration:
        /// nothing fails, and once the page is built it follows the page model's crosshair.</summary>
        [Fact]
        public async Task ACrosshairShownWhileTheMapPageStillLoadsItsConfigurationDoesNotFailIt()
        {
            Environment.SetEnvironmentVariable("DALLEVIK_DATA", System.IO.Directory.CreateTempSubdirectory().FullName);
            Assert.Null(await InProcessApp.Start());
            var slow = new SlowConfiguration();
            MapPageModel model = null;
            MapPage page = null;
            await OnMain(() =>
            {
                // The container builds the page model with the slow store in place of its
                // configRepository parameter, then builds the page with that model.
                model = (MapPageModel)TinyIoCContainer.Current.Resolve(typeof(MapPageModel), new NamedParameterOverloads { ["configRepository"] = slow });
                page = (MapPage)TinyIoCContainer.Current.Resolve(typeof(MapPage), new NamedParameterOverloads { ["pageModel"] = model });
                page.BindingContext = model;
                // The push is not awaited, and the crosshair is turned on right after it, while
                // the configuration is still held back.
                _ = Application.Current.MainPage.Navigation.PushModalAsync(page);
                model.ShowCrosshair = true;
            });
            // Releasing the store lets the page finish building.
            slow.Let.SetResult();
            await Until(() => page.Content != null, 10);
            // Turning the crosshair off and on again makes the built page react to it.
            await OnMain(() => { model.ShowCrosshair = false; model.ShowCrosshair = true; });
            var crosshair = typeof(MapPage).GetField("crossHairsImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            // The crosshair image must be a child of the page's map layout.
            Assert.Same(typeof(MapPage).GetField("mapPageLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page), ((Element)crosshair).Parent);
        }

        /// <summary>
        /// A GPS fix with 5 m accuracy, stamped now in Unix milliseconds.
        /// </summary>
        static Location Fix(double latitude, double longitude) => new Location(LocationManager.GpsProvider)
        {
            Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };

        /// <summary>
        /// Checks the condition every 100 ms, at most seconds × 10 times, so 3 gives about 3 s. It
        /// returns without failing on timeout, which leaves the caller's next step to fail.
        /// </summary>
        static async Task Until(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                await Task.Delay(100);
        }

        /// <summary>Runs on the app's main loop and waits for it; a returned task is awaited too.</summary>
        static Task OnMain(Func<object> action)
        {
            // Completed from the main looper once the action, and any task it returns, has ended;
            // an exception is passed on to the waiting caller.
            var done = new TaskCompletionSource();
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try { if (action() is Task task) await task; done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            // An action on the main loop that runs past 20 s fails the caller with a
            // TimeoutException, though the action itself keeps running.
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Adapts a void action to the Func form by returning null, which is not a Task, so nothing
        /// further is awaited.
        /// </summary>
        static Task OnMain(Action action) => OnMain(() => { action(); return null; });
    }
}
