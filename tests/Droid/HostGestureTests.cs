using System;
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
    }
}
