using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content;
using Android.OS;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.RemoteOperations.Hosting;
using Newtonsoft.Json;
using TinyIoC;
using Xamarin.Forms;
using Xunit;
using RemoteOps = DalleVik.Tests.RemoteOperations.RemoteOpsTestHost;

namespace DalleVik.Tests.Droid
{
    /// <summary>The app started as the host starts it, against the backend on free ports, with a rider who has a vehicle and the preview-feature role, signed in from the walkthrough.</summary>
    public sealed class SignedInApp : IAsyncLifetime
    {
        public const string Vin = "1ABCD23EF4G567890";
        public readonly string Rider = Guid.NewGuid() + "@example.com", Maps = Directory.CreateTempSubdirectory().FullName, Data = Directory.CreateTempSubdirectory().FullName;
        public readonly Guid VehicleGuid = Guid.NewGuid();
        public string Root;
        public Handler Main;
        (string, string) settings;

        public async Task InitializeAsync()
        {
            var mqtt = RemoteOps.FreePort();
            Root = await DalleVik.Tests.Backend.BackendVehiclesJobTests.StartBackend($"--Mqtt:Port={mqtt}", $"--Maps={Maps}", $"--Roles:{Rider}:0=ROLE_PreviewFeatureUser");
            settings = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (Root + "/trail/", Root.Replace("http://", "") + "/oidc");
            Environment.SetEnvironmentVariable("DALLEVIK_DATA", Data);
            Environment.SetEnvironmentVariable("ANDROIDHOST_USER", Rider);
            // The remote operations host as the app builds it, on the backend's broker (its shipped settings name port 1883).
            RemoteOperationsHost.CurrentHost = await RemoteOps.StartHost(new RemoteOps.User(true, "app"), $"tcp://127.0.0.1:{mqtt}");
            await Send(HttpMethod.Post, "/trail/v1/vehicles", new { Guid = VehicleGuid, Name = "Trail sled", Vin, ConnectedVehicleData = new { } });

            File.WriteAllText(Path.Combine(Maps, "USMN.zip"), "Minnesota's pack");
            await SignedOut(); // the app's store outlives an earlier start in this process
            Main = InProcessApp.Main;
            await Start();
            await ((DalleVik.Portable.Storage.Repository<Vehicle>)App.IoCContainer.Resolve<IRepository<Vehicle>>()).Wipe(); // an earlier start's, in this process
            await SignIn();
        }

        /// <summary>Starts the app as the host does in a new process (a new Application and launcher activity); the app's store keeps what it stored.</summary>
        public async Task Start()
        {
            Assert.Null(await InProcessApp.Start());
            App.IoCContainer.Register(ConfirmingDialogs.Create());
        }

        /// <summary>Taps sign-in on the walkthrough and waits for the rider's vehicle to be the garage's selection.</summary>
        public async Task SignIn()
        {
            await Until(() => Modal<WelcomeWalkthroughPage>() != null);
            Main.Post(() => ((WelcomeWalkthroughPageModel)Modal<WelcomeWalkthroughPage>().BindingContext).SignUpSignInCommand.Execute(null));
            await Until(() => Modal<WelcomeWalkthroughPage>() == null && App.IoCContainer.Resolve<AuthenticationStateMachine>().IsAuthenticated
                && App.IoCContainer.Resolve<IGarageService>().SelectedGarageMember?.Guid == VehicleGuid, 300);
        }

        public static T Modal<T>() where T : Page => Application.Current?.MainPage?.Navigation.ModalStack.OfType<T>().LastOrDefault();

        /// <summary>The page on top: of the modal stack (inside its navigation page), else of the tab shown.</summary>
        public static Page Top()
        {
            var page = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault(p => p != Application.Current.MainPage) ?? ((TabbedPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        /// <summary>The root page of the signed-in tab whose root is a T.</summary>
        public static T Tab<T>() where T : Page => Application.Current.MainPage is FlyoutPage { Detail: TabbedPage } && ((TabbedPage)((FlyoutPage)Application.Current.MainPage).Detail).Children.OfType<NavigationPage>().Select(n => n.RootPage).OfType<T>().FirstOrDefault() is T page ? page : null;

        /// <summary>Waits for the condition, read on the main loop, where the app changes its pages (read elsewhere it could catch a page list amid a change).</summary>
        public static async Task Until(Func<bool> done, int tenths = 100)
        {
            async Task<bool> Done()
            {
                var result = new TaskCompletionSource<bool>();
                InProcessApp.Main.Post(() => { try { result.SetResult(done()); } catch (Exception e) { result.SetException(e); } });
                return await result.Task;
            }
            for (int i = 0; i < tenths && !await Done(); i++)
                await Task.Delay(100);
            Assert.True(await Done());
        }

        /// <summary>Runs on the main loop, as a tap would, and waits for it.</summary>
        public Task<T> OnMain<T>(Func<T> run)
        {
            var done = new TaskCompletionSource<T>();
            Main.Post(() => { try { done.SetResult(run()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        /// <summary>A request to the backend as the rider.</summary>
        public async Task<string> Send(HttpMethod method, string path, object body = null)
        {
            using var http = new HttpClient();
            var token = await http.PostAsync(Root + "/oidc/token", new FormUrlEncodedContent(new[] { KeyValuePair("grant_type", "password"), KeyValuePair("username", Rider) }));
            var request = new HttpRequestMessage(method, Root + path) { Content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)Newtonsoft.Json.Linq.JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"]);
            var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        static System.Collections.Generic.KeyValuePair<string, string> KeyValuePair(string k, string v) => new(k, v);

        static Task SignedOut() => new UserRepository(Akavache.BlobCache.LocalMachine, new ConfigurationRepository(Akavache.BlobCache.LocalMachine)).Delete();

        public async Task DisposeAsync()
        {
            Environment.SetEnvironmentVariable("ANDROIDHOST_USER", null);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = settings;
            await SignedOut();
        }
    }

    /// <summary>Dialogs as the stand-in shows them, except that a confirm is answered OK (the user taps OK) and alerts are recorded.</summary>
    public class ConfirmingDialogs : DispatchProxy
    {
        public static readonly ConcurrentQueue<string> Alerts = new();

        public static IUserDialogs Create() => DispatchProxy.Create<IUserDialogs, ConfirmingDialogs>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IUserDialogs.ConfirmAsync))
                return Task.FromResult(true);
            if (method.Name.StartsWith("Alert"))
                Alerts.Enqueue(string.Join(" | ", args.Take(2)));
            return method.Invoke(UserDialogs.Instance, args);
        }
    }

    [Collection("BackendVehiclesJobTests")]
    public class SignedInStateFromStartTests(SignedInApp app) : IClassFixture<SignedInApp>
    {
        /// <summary>A restart on the same data keeps the rider signed in: no walkthrough, the signed-in tabs, the vehicle selected.</summary>
        [Fact]
        public async Task ARestartWithTheSameDataKeepsTheRiderSignedIn()
        {
            await app.Start();
            await SignedInApp.Until(() => SignedInApp.Tab<VehicleReadPage>() != null);
            await Task.Delay(1000);
            Assert.Null(SignedInApp.Modal<WelcomeWalkthroughPage>());
            Assert.True(App.IoCContainer.Resolve<AuthenticationStateMachine>().IsAuthenticated);
            await SignedInApp.Until(() => App.IoCContainer.Resolve<IGarageService>().SelectedGarageMember?.Guid == app.VehicleGuid);
        }

        /// <summary>While the rider's expired access token is being renewed, the rider still reads as signed in on the main loop.</summary>
        [Fact]
        public async Task ARiderWhoseTokenHasExpiredStillReadsAsSignedIn()
        {
            var user = App.IoCContainer.Resolve<IAuthStateService>().CurrentAuthenticatedUser;
            var token = user.AccessToken;
            user.AccessToken = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(expires: DateTime.UtcNow.AddHours(-1)));
            try
            {
                Assert.True(await app.OnMain(() => App.IoCContainer.Resolve<IAuthenticationService>().IsUserAuthenticated));
            }
            finally
            {
                user.AccessToken = token;
            }
        }

        /// <summary>The More tab's metric switch reaches what every quantity reads (the rides' distances), and is read again at the next start.</summary>
        [Fact]
        public async Task TheMetricSwitchChangesTheUnitsShownAndSurvivesARestart()
        {
            var more = (MoreTabPageModel)SignedInApp.Tab<MoreTabPage>().BindingContext;
            await app.OnMain(() => { more.UpdateUseMetricUnitsCommand.Execute(true); return 0; });
            await SignedInApp.Until(() => ModelBase.StaticUseMetricUnits);
            Assert.Equal("km", RideStatsHelper.GetDistanceUnitsMiKm().ToLowerInvariant());
            ModelBase.StaticUseMetricUnits = false;

            await app.Start();
            Assert.True(ModelBase.StaticUseMetricUnits);
            await app.OnMain(() => { ((MoreTabPageModel)SignedInApp.Tab<MoreTabPage>().BindingContext).UpdateUseMetricUnitsCommand.Execute(false); return 0; });
            await SignedInApp.Until(() => !ModelBase.StaticUseMetricUnits);
        }

        /// <summary>More → offline maps: a tapped state is selected and goes back, and its pack (put in the backend's maps folder) downloads and is installed.</summary>
        [Fact]
        public async Task AStateTappedInTheOfflineMapListDownloadsItsPack()
        {
            var more = (MoreTabPageModel)SignedInApp.Tab<MoreTabPage>().BindingContext;
            await app.OnMain(() => { more.ShowStatePicker.Execute(null); return 0; });
            await SignedInApp.Until(() => SignedInApp.Top() is OfflineMapPage);
            var picker = (OfflineMapPageModel)SignedInApp.Top().BindingContext;
            await app.OnMain(() => { picker.ShowMapListUSCommand.Execute(null); return 0; });
            await SignedInApp.Until(() => SignedInApp.Top() is OfflineMapListPage);
            var list = (ListView)((ContentPage)SignedInApp.Top()).Content;
            await app.OnMain(() => list.SelectedItem = list.ItemsSource.Cast<OfflineMap>().Single(m => m.Code == "USMN"));
            await SignedInApp.Until(() => SignedInApp.Top() is OfflineMapPage && picker.SelectedMaps.Any(m => m.Code == "USMN" && m.FileSize != null));

            await app.OnMain(() => { picker.DownloadMapsCommand.Execute(null); return 0; });
            var maps = App.IoCContainer.Resolve<OfflineMapManager>();
            await SignedInApp.Until(() => maps.InstalledPackages().Contains("USMN") && !picker.IsDownloading);
            Assert.Equal("Minnesota's pack", File.ReadAllText(Path.Combine(maps.MapDirectory, "USMN")));
            Assert.Contains("USMN", new OfflineMapPageModel(maps).SelectedMaps.Select(m => m.Code));
            await app.OnMain(() => { picker.DoneCommand.Execute(null); return 0; });
            await SignedInApp.Until(() => SignedInApp.Modal<NavigationPage>() == null);
        }

        /// <summary>More → sign out, confirmed, ends at the walkthrough although the sign-in service's logout request fails; signing in again works.</summary>
        [Fact]
        public async Task SignOutReturnsToTheWalkthroughAndSigningInAgainWorks()
        {
            var raw = (Newtonsoft.Json.Linq.JObject)typeof(AppConfig).GetField("Raw", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var authority = (string)raw["OidcAuthority"];
            raw["OidcAuthority"] = $"http://127.0.0.1:{RemoteOps.FreePort()}/oidc"; // nothing answers there
            try
            {
                var more = (MoreTabPageModel)SignedInApp.Tab<MoreTabPage>().BindingContext;
                typeof(PageModelBase).GetProperty("DialogService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(more, App.IoCContainer.Resolve<IUserDialogs>());
                await app.OnMain(() => { more.LogoutCommand.Execute(null); return 0; });
                await SignedInApp.Until(() => SignedInApp.Modal<WelcomeWalkthroughPage>() != null);
                Assert.False(App.IoCContainer.Resolve<AuthenticationStateMachine>().IsAuthenticated);
                Assert.Null(await App.IoCContainer.Resolve<UserRepository>().Get());
            }
            finally
            {
                raw["OidcAuthority"] = authority;
            }
            await app.SignIn();
        }

        /// <summary>A command the rider's vehicle is sent makes the backend publish its status and eligibility on the vehicle's topics; the app, subscribed for its selected vehicle, shows them.</summary>
        [Fact]
        public async Task TheBackendsCommandUpdatesReachTheRemoteOperationsHandlers()
        {
            ConfirmingDialogs.Alerts.Clear();
            await app.Send(HttpMethod.Post, "/remoteoperations/api/v2/remote-operations", new[] { new { vin = SignedInApp.Vin, code = 23 } });
            await SignedInApp.Until(() => ConfirmingDialogs.Alerts.Any(a => a.Contains($"vin/{SignedInApp.Vin}/rc/")));
        }

        /// <summary>The rider whom the sign-in service gives the preview-feature role is offered BuddyTrack on the map.</summary>
        [Fact]
        public async Task APreviewFeatureRiderGetsTheBuddyTrackButton()
        {
            var map = (MapPageModel)SignedInApp.Tab<MapPage>().BindingContext;
            await SignedInApp.Until(() => map.ShouldShowBuddyTrack);
        }

        /// <summary>The app's server log reaches the backend without a token and is kept there.</summary>
        [Fact]
        public async Task TheServerLogIsStored()
        {
            var source = Guid.NewGuid().ToString();
            var entries = new ServerLogServiceClient.LogEntries();
            entries.Entries.Add(new ServerLogServiceClient.LogEntry { Level = "error", Source = source });
            await App.IoCContainer.Resolve<IServerLogServiceClient>().Post(entries);
            Assert.Contains(source, await app.Send(HttpMethod.Get, "/trail/log"));
        }

        /// <summary>A tapped push (the intent its notification carries, handed to the running activity) opens the page its notification names: a trouble code opens the codes list.</summary>
        [Fact]
        public async Task ATappedPushOpensThePageItsNotificationNames()
        {
            var notification = new DiagnosticTroubleNotification { Guid = Guid.NewGuid(), VIN = SignedInApp.Vin, SPN = "100", FMI = "1" };
            notification.NotificationId = notification.Guid;
            await App.IoCContainer.Resolve<IRepository<DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase>>().Upsert(notification); // in the inbox already
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity)).PutExtra("NotificationId", notification.NotificationId.ToString());
            await app.OnMain(() => typeof(MainActivity).GetMethod("OnNewIntent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MainActivity.Activity, new object[] { intent }));
            await SignedInApp.Until(() => SignedInApp.Top() is DiagnosticCodesListPage);
        }
    }
}
