using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Droid
{
    [Collection("BackendVehiclesJobTests")]
    public class HostGestureTests
    {
        /// <summary>A finger on the host's lines: a segment tapped by its text shows its view, the phone turned on the map tab shows its gauge cluster (GPS speed, no Link
        /// being connected) in place of its portrait buttons and turned back those buttons, and the units switch flipped on the More tab turns the rides tab's totals to km.</summary>
        [Fact]
        public async Task TheUserTapsASegmentByItsTextTurnsThePhoneAndFlipsTheUnitsSwitch()
        {
            var (backend, user) = (await StartBackend(), Guid.NewGuid() + "@example.com");
            (await HostRowTapTests.Host.WithVehicle(backend, user, Guid.NewGuid())).Dispose();

            using var host = new HostRowTapTests.Host(backend, user);
            await host.SignIn();
            await host.Until("no vehicle tab", l => l.StartsWith("[screen] ") && l.Contains("*VehicleReadPage"), "tab VehicleReadPage"); // once the vehicle is synced
            await host.Type("tap details");
            await host.Until("the details segment not shown", l => l == "[show] row 1: VIN | 1ABCD23EF4G567890", "show");
            await host.Type("tab MapPage", "rotate");
            await host.Until("no gauges in landscape", l => l == "[show] mph", "show");
            await host.Type("rotate");
            await host.Until("no portrait map once turned back", l => l == "[show] [] LocateUserCommand", "show");
            await host.Type("tab MoreTabPage", "toggle 1", "tab RecordingsPage");
            await host.Until("the rides tab's totals not in km", l => l == "[show] km", "show");
        }

        /// <summary>The phone turned on the map tab shows the Link's gauges; the Link gone (its file away), the app's reconnects are refused as a phone
        /// refuses them for a Link out of range, so the GPS gauges show and each line is still answered at once; the Link back, the phone turned twice
        /// shows the Link's gauges again.</summary>
        [Fact]
        public async Task TheLinkGoneTurnsTheGaugesToTheGpsAndBackOnceItReturns()
        {
            var link = Path.Combine(Directory.CreateTempSubdirectory().FullName, "link.bin");
            byte[] battery = { 0xB0, 0x31, 0x07, 0x00, 0xFF, 0xFF, 0x41, 0x49, 0x99, 0x9A, 0x5D, 0xEB }; // LinkDecoder's id 65535: battery 12.6 V
            File.WriteAllBytes(link, battery);
            using var host = new HostRowTapTests.Host(await StartBackend(), Guid.NewGuid() + "@example.com", link);
            await host.SignIn();
            await host.Type("rotate");
            await host.Until("no Link gauges in landscape", l => l == "[show] 12.6", "show");
            File.Move(link, link + ".away");
            await host.Until("no GPS gauges once the Link is gone", l => l == "[show] --", "show");
            await Task.Delay(10000); // the app tries to reconnect meanwhile
            var typed = Stopwatch.StartNew();
            await host.Type("location 45.0 -93.0 8.9 90");
            await host.Until("the GPS fix not shown", l => l == "[show] E", "show");
            Assert.True(typed.Elapsed < TimeSpan.FromSeconds(3), $"the GPS fix shown {typed.Elapsed.TotalSeconds:0.0} s after it was typed: the main loop is flooded");
            File.Move(link + ".away", link);
            await host.Type("rotate", "rotate");
            await host.Until("no Link gauges once it is back", l => l == "[show] 12.6", "show");
        }
    }
}
