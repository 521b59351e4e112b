/*
 * Drives the GEM build of the app end to end against a locally started backend, and separately
 * checks the battery dashboard's range band. The first test writes framed Link packets built by
 * Frame and Float into a file and names that file and a fresh data directory through environment
 * variables. It then starts the in-process app, signs in a new rider and polls tab roots and page
 * models, which the app updates asynchronously. Next it creates a vehicle on the backend with the
 * rider's token and syncs it before reading the dashboard and trouble codes. The second test feeds
 * one NewData event to a dashboard page model built on recording fakes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Tests.Droid;
using DalleVik.Portable;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using TinyIoC;
using Xamarin.Forms;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Portable.Vehicle
{
    /// <summary>
    /// Sharing the backend tests' collection keeps these tests from running in parallel with them
    /// while AppConfig's shared URLs and SKU point elsewhere.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class GemLinkJobTests
    {
        /// <summary>The Link's framed packets: start, type, length (of source, data id and data), source, data id, data, checksum, end.</summary>
        static byte[] Frame(int dataId, params byte[] payload)
        {
            // The length byte is the payload length plus three: one source byte and the two
            // big-endian data-id bytes.
            var body = new byte[] { 0xB0, 0x31, (byte)(payload.Length + 3), 0, (byte)(dataId >> 8), (byte)dataId }.Concat(payload).ToArray();
            // The checksum is the negated byte sum cut to one byte, so every byte from the start
            // byte through the checksum sums to zero modulo 256; the end byte follows it.
            return body.Concat(new[] { (byte)-body.Sum(b => b), (byte)0xEB }).ToArray();
        }

        /// <summary>
        /// Reversing BitConverter's bytes gives big-endian order on a little-endian host.
        /// </summary>
        static byte[] Float(float value) => BitConverter.GetBytes(value).Reverse().ToArray();

        /// <summary>
        /// A GEM build: a signed-in user with no vehicle gets the add-compatible-vehicle page in the battery tab; once a vehicle
        /// whose VIN the tab choice takes as compatible syncs, the paired Link's bytes (read by LinkDataHandler over the
        /// classic Bluetooth stand-in) fill the battery dashboard, and its trouble codes reach the maintenance tab's list.
        /// </summary>
        [Fact]
        public async Task AGemRiderWithoutAVehicleIsAskedToAddOneAndWithACompatibleOneSeesTheLinksBatteryAndTroubleCodes()
        {
            var root = await StartBackend();
            // The old values are kept for the finally block. The OIDC domain is the backend root
            // without its scheme, followed by /oidc.
            var (trail, oidc, sku) = (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName, AppConfig.Settings.Sku);
            (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName, AppConfig.Settings.Sku) = (root + "/trail/", root.Replace("http://", "") + "/oidc", AppSku.GEM);
            // All five frames are written back to back into one temporary file.
            var link = Path.GetTempFileName();
            File.WriteAllBytes(link, new[]
            {
                Frame(0xFF0F, 0, 80, 0x3A, 0x98),                                       // state of charge 80 %, capacity 15000
                Frame(0xFF0E, Float(50f).Concat(Float(72f)).ToArray()),                // 50 A at 72 V: 3.6 kW
                Frame(0xFF12, 0, 1),                                                    // charging
                Frame(0xFF15, new byte[] { 0, 95 }.Concat(Float(2.5f)).ToArray()),      // 95 minutes to charge
                Frame(0xFECB, 0x40, 0x20, 3, 0x90, 0x50, 1),                            // C0020 three times, B1050 once
            }.SelectMany(f => f).ToArray());
            // Both variables are set before the app starts.
            Environment.SetEnvironmentVariable("ANDROIDHOST_LINK", link);
            Environment.SetEnvironmentVariable("DALLEVIK_DATA", Directory.CreateTempSubdirectory().FullName);
            // A fresh address on each run gives a rider the backend has not seen, so that rider
            // starts with no vehicle.
            var rider = Guid.NewGuid() + "@example.com";
            // Declared outside the try so the finally block can disconnect it even when an
            // assertion fails.
            ILinkDataHandler handler = null;
            try
            {
                var main = InProcessApp.Main;
                Assert.Null(await InProcessApp.Start());
                var container = TinyIoCContainer.Current;
                handler = container.Resolve<ILinkDataHandler>();
                // Polls for up to 10 s (100 × 100 ms) until the walkthrough is on the modal stack;
                // the null checks cover the app not having a main page yet.
                for (int i = 0; i < 100 && !(Application.Current?.MainPage?.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().Any() ?? false); i++)
                    await Task.Delay(100);

                // The user variable is set only now, just before sign-in is triggered.
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", rider);
                var walkthrough = Application.Current.MainPage.Navigation.ModalStack.OfType<WelcomeWalkthroughPage>().Single();
                // main.Post runs the command on the app's main loop rather than on the test
                // thread.
                main.Post(() => ((WelcomeWalkthroughPageModel)walkthrough.BindingContext).SignUpSignInCommand.Execute(null));
                var tabs = (TabbedPage)((FlyoutPage)Application.Current.MainPage).Detail;
                // Roots returns the root page type of each navigation tab in tab order, so the tab
                // set is compared as a sequence.
                Type[] Roots() => tabs.Children.OfType<NavigationPage>().Select(n => n.RootPage.GetType()).ToArray();
                var withoutVehicle = new[] { typeof(MapPage), typeof(ElectricVehicleAddCompatibleVehiclePage), typeof(EmptyGaragePage), typeof(MoreTabPage) };
                for (int i = 0; i < 100 && !Roots().SequenceEqual(withoutVehicle); i++)
                    await Task.Delay(100);
                Assert.Equal(withoutVehicle, Roots());
                // Its button opens the page on connecting the Link, in the battery tab.
                var battery = tabs.Children.OfType<NavigationPage>().Single(n => n.RootPage is ElectricVehicleAddCompatibleVehiclePage);
                // Selects the battery tab first, then runs the command of the only button in that
                // page's StackLayout.
                main.Post(() => { tabs.CurrentPage = battery; ((StackLayout)((ContentPage)battery.RootPage).Content).Children.OfType<Button>().Single().Command.Execute(null); });
                for (int i = 0; i < 50 && !(battery.CurrentPage is ElectricVehicleConnectLinkPage); i++)
                    await Task.Delay(100);
                Assert.IsType<ElectricVehicleConnectLinkPage>(battery.CurrentPage);

                // A separate in-memory user store carries the app's access token, so the test can
                // create the vehicle on the backend as the same rider.
                var users = new UserRepository(BlobCache.InMemory, new ConfigurationRepository(BlobCache.InMemory));
                await users.Upsert(u => u.AccessToken = container.Resolve<UserRepository>().Get().Result.AccessToken);
                await new VehicleServiceClient(users, null, null).Create(new DalleVik.Portable.Models.Vehicle { Guid = Guid.NewGuid(), Name = "GEM e4", Vin = "5ASAG52CG0F012345" });
                // Running the app's vehicle synchronizer pulls the new vehicle in; the test then
                // waits for the dashboard and maintenance pages to replace the add-vehicle and
                // garage tabs.
                await container.Resolve<DalleVik.Portable.Sync.VehicleSynchronizer>().Synchronize();
                var compatible = new[] { typeof(MapPage), typeof(ElectricVehicleDashboardPage), typeof(VehicleReadPage), typeof(MoreTabPage) };
                for (int i = 0; i < 100 && !Roots().SequenceEqual(compatible); i++)
                    await Task.Delay(100);
                Assert.Equal(compatible, Roots());
                Assert.True(handler.IsConnected);

                var dashboard = (ElectricVehicleDashboardPageModel)tabs.Children.OfType<NavigationPage>().Single(n => n.RootPage is ElectricVehicleDashboardPage).RootPage.BindingContext;
                // ChargeTimeRemaining is the value waited on; once it is set, charge, output and
                // mode are checked together.
                for (int i = 0; i < 50 && dashboard.ChargeTimeRemaining == null; i++)
                    await Task.Delay(100);
                Assert.Equal(("80", "3.6", ElectricVehicleDashboardPageModel.ModeCharging), (dashboard.Charge, dashboard.Output, dashboard.Mode));
                Assert.Equal(HoursMinutesConverter.ToHoursMinutes(TimeSpan.FromMinutes(95)), dashboard.ChargeTimeRemaining);

                var maintenance = (VehicleReadPageModel)tabs.Children.OfType<NavigationPage>().Single(n => n.RootPage is VehicleReadPage).RootPage.BindingContext;
                maintenance.UpdateTroubleCodesCommand.Execute(false);
                for (int i = 0; i < 50 && maintenance.TroubleCodes.Count < 2; i++)
                    await Task.Delay(100);
                // Each message joins the code, its description and the occurrence count taken from
                // the frame.
                Assert.Equal(new[] { "C0020: ABS Motor Lock (x3)", "B1050: Seat Belt Switch Data Above Normal - Most Severe (x1)" }, maintenance.TroubleCodes.Select(c => c.Message));
                Assert.All(maintenance.TroubleCodes, c => Assert.True(c.Active && c.OccurrenceDateFirst != null && c.OccurrenceDateLast != null));
                Assert.Equal(2, maintenance.TroubleCodeCount);
            }
            finally
            {
                // Disconnects the handler, clears both host variables and restores the three
                // settings for the rest of the collection.
                handler?.Disconnect();
                Environment.SetEnvironmentVariable("ANDROIDHOST_LINK", null);
                Environment.SetEnvironmentVariable("ANDROIDHOST_USER", null);
                (AppConfig.Settings.TrailApiBaseUrl, AppConfig.Settings.Auth0DomainName, AppConfig.Settings.Sku) = (trail, oidc, sku);
            }
        }

        /// <summary>The battery dashboard of a GEM e4 whose Link reads 15000 Wh at 145 Wh/km shows a range band from its lowest to its highest range that holds the estimate.</summary>
        [Fact]
        public void TheBatteryDashboardsRangeBandHoldsTheRangeEstimate()
        {
            // This test needs only the main loop and fakes, not the backend.
            Rides.RideRecordingJobTests.MainLoop();
            var link = Rides.RideRecordingJobTests.Fake<ILinkDataHandler>(("get_IsConnected", true));
            var store = Rides.RideRecordingJobTests.Store(":memory:");
            var dashboard = new ElectricVehicleDashboardPageModel(link, new UserRepository(store, new ConfigurationRepository(store)))
            {
                ConnectedVehicle = new DalleVik.Portable.Models.Vehicle { VehicleType = VehicleType.GEM, Model = "e4" },
            };
            // The fake records each call made on it. The page model's add_LinkStateChanged call
            // holds the handler it subscribed, which the test then invokes as the Link would.
            var linkData = (EventHandler<LinkStateChangedEventArgs>)((Misc.MiscJobTests.Stand)(object)link).Calls.Single(c => c.Name == "add_LinkStateChanged").Args[0];

            // A single NewData event with only capacity and efficiency set.
            linkData(link, new LinkStateChangedEventArgs(LinkEventType.NewData, new LinkData { GemBatteryCapacity = 15000, GemEfficiency = 145f }));

            // The estimate must lie between the band's minimum and maximum, inclusive.
            Assert.InRange(dashboard.RangeRaw.Kilometers, dashboard.RangeMinRaw.Kilometers, dashboard.RangeMaxRaw.Kilometers);
        }
    }
}
