/*
 * Runs the app inside the test process through InProcessApp rather than as a separate host, with
 * AppConfig pointed at a test backend and a new data folder. The test signs a new user in through
 * the app's OIDC client and stores a vehicle for them. It then runs the walkthrough's sign-in
 * command on the main loop and polls until the vehicles list fills. Binding failures are collected
 * during the run to check the pages shown, and a tab-navigation message is checked to switch tabs.
 * The settings, handler and environment variable it changes are restored in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml.Diagnostics;
using Xunit;
using Xunit.Abstractions;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Droid
{
    /// <summary>
    /// Shares the BackendVehiclesJobTests collection, so these process-wide settings changes don't
    /// overlap with other tests in that collection.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class SignInFromStartTests(ITestOutputHelper output)
    {
        /// <summary>The host's user (ANDROIDHOST_USER, set by --user) signs in through the walkthrough's sign-in of the started app, and the vehicles the backend holds for them reach the vehicles list.</summary>
        [Fact]
        public async Task TheHostsUserSignsInFromTheWalkthroughAndTheirVehiclesReachTheList()
        {
            var root = await StartBackend();
            // The current values are saved here and put back in the finally block.
            var (trail, oidc) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (root + "/trail/", root.Replace("http://", "") + "/oidc");
            var rider = Guid.NewGuid() + "@example.com";
            Environment.SetEnvironmentVariable("DALLEVIK_DATA", System.IO.Directory.CreateTempSubdirectory().FullName); // a first start
            var bound = new List<(Element Target, string Failure)>();
            // Keeps only failures whose binding path names no property on the source's type.
            // Failures on existing properties are ignored. The list is locked because it is read
            // later on the test thread.
            EventHandler<BindingBaseErrorEventArgs> failed = (_, e) => { if (e is BindingErrorEventArgs b && b.Target is Element t && b.Source?.GetType().GetProperty((b.Binding as Binding)?.Path ?? "") == null) lock (bound) bound.Add((t, string.Format(e.Message, e.MessageArgs))); };
            BindingDiagnostics.BindingFailed += failed;
            try
            {
                // Reading Main starts the main loop thread when it isn't running yet.
                var main = InProcessApp.Main;
                // A start failure is only logged; the later waits and asserts report any effect it
                // has.
                output.WriteLine("app start: " + ((await InProcessApp.Start())?.GetBaseException().Message ?? "started"));
                var container = TinyIoCContainer.Current;
                // Waits up to 10 seconds for the walkthrough. There is no assert here; Single
                // below fails if it never appears.
                for (int i = 0; i < 100 && !(Application.Current?.MainPage?.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().Any() ?? false); i++)
                    await Task.Delay(100);

                var login = await container.Resolve<IOidcClient>().LoginAsync(rider);
                Assert.False(login.IsError, login.Error);
                // These in-memory stores hold the token only for this VehicleServiceClient, apart
                // from the app's own store.
                var users = new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory));
                await users.Upsert(u => u.AccessToken = login.AccessToken);
                var vehicle = new Vehicle { Guid = Guid.NewGuid(), Name = "Trail sled", Vin = "1ABCD23EF4G567890" };
                await new VehicleServiceClient(users, null, null).Create(vehicle);

                // Held until GC.KeepAlive below, so the drawer's page model stays reachable while
                // sign-in runs.
                var drawer = Xamarin.Forms.Application.Current?.MainPage?.BindingContext as MainDrawerPageModel ?? container.Resolve<MainDrawerPageModel>();
                var list = container.Resolve<VehiclesListPageModel>();
                // Must be set before the command runs, since the host's sign-in takes its user
                // from this variable.
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", rider);
                var walkthrough = Application.Current.MainPage.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().Single();
                main.Post(() => ((WelcomeWalkthroughPageModel)walkthrough.BindingContext).SignUpSignInCommand.Execute(null));
                // Up to 30 seconds for the synced vehicle to reach the list.
                for (int i = 0; i < 300 && !list.Vehicles.Any(); i++)
                    await Task.Delay(100);

                Assert.Equal(rider, (await container.Resolve<UserRepository>().Get())?.Profile?.Email);
                Assert.True(container.Resolve<AuthenticationStateMachine>().IsAuthenticated);
                Assert.Equal((vehicle.Guid, "Trail sled"), list.Vehicles.Select(v => (v.Guid, v.Name)).Single());
                GC.KeepAlive(drawer);

                // The signed-in tabs' pages load, and no binding of the pages shown misses its page model's member.
                var tabs = (TabbedPage)((FlyoutPage)Application.Current.MainPage).Detail;
                Type[] Roots() => tabs.Children.OfType<NavigationPage>().Select(n => n.RootPage.GetType()).ToArray();
                for (int i = 0; i < 100 && !Roots().Contains(typeof(VehicleReadPage)); i++)
                    await Task.Delay(100);
                Assert.Equal(new[] { typeof(MapPage), typeof(RecordingsPage), typeof(VehicleReadPage), typeof(MoreTabPage) }, Roots());
                // True when the parent chain reaches Application.Current, so failures on pages no
                // longer attached are ignored.
                static bool Shown(Element e) => e == Application.Current || e != null && Shown(e.Parent);
                lock (bound) Assert.Empty(bound.Where(b => Shown(b.Target)).Select(b => b.Failure));

                // A message naming a tab (as the rides card and the unfinished-ride notification send) shows that tab.
                PageNavigationHelper.NavigateToRidesTab(container.Resolve<IEventHub>(), RidesTabs.RideRecordings);
                // Up to 5 seconds for the selected tab's root to become the recordings page.
                for (int i = 0; i < 50 && !(((NavigationPage)tabs.CurrentPage).RootPage is RecordingsPage); i++)
                    await Task.Delay(100);
                Assert.IsType<RecordingsPage>(((NavigationPage)tabs.CurrentPage).RootPage);
            }
            finally
            {
                // Removes the handler so later tests' binding failures are not collected into this
                // list.
                BindingDiagnostics.BindingFailed -= failed;
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", null);
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName) = (trail, oidc);
            }
        }
    }
}
