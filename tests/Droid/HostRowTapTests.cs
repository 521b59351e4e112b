using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Droid
{
    [Collection("BackendVehiclesJobTests")]
    public class HostRowTapTests
    {
        /// <summary>The user records a ride, opens the tracked rides and taps its row: the tap reaches the cell's long-press effect as on Android, and the map tab shows the ride.</summary>
        [Fact]
        public async Task ARowTappedOnTheTrackedRidesShowsTheRideOnTheMap()
        {
            var backend = await StartBackend();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DalleVik.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = root };
            start.Environment["DALLEVIK_DATA"] = Directory.CreateTempSubdirectory().FullName;
            start.Environment["ANDROIDHOST_BACKEND"] = new Uri(backend).Authority;
            foreach (var arg in new[] { "run", "--no-build", "--project", Path.Combine(root, "stubs", "AndroidHost"), "--", "--user", Guid.NewGuid() + "@example.com", "--seconds", "90" })
                start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            var errors = host.StandardError.ReadToEndAsync();
            var screen = "";
            // Waits for a line; `again`, when given, is typed every half second meanwhile.
            async Task Until(string what, Func<string, bool> shown, string again = null)
            {
                using var stop = new CancellationTokenSource();
                var retyped = again == null ? Task.CompletedTask : Task.Run(async () => { while (!stop.IsCancellationRequested) { host.StandardInput.WriteLine(again); await Task.Delay(500); } });
                var seen = Task.Run(async () =>
                {
                    for (string line; (line = await host.StandardOutput.ReadLineAsync()) != null;)
                    {
                        if (line.StartsWith("[screen] ")) screen = line;
                        if (shown(line)) return true;
                    }
                    return false;
                });
                var done = await Task.WhenAny(seen, Task.Delay(TimeSpan.FromSeconds(40))) == seen && await seen;
                stop.Cancel();
                await retyped;
                Assert.True(done, what + "; last shown: " + screen + "; stderr: " + (host.HasExited ? await errors : ""));
            }
            try
            {
                await Until("no welcome walkthrough", l => l.EndsWith("| modal: DalleVik.Portable.Pages.WelcomeWalkthroughPage"));
                host.StandardInput.WriteLine("SignUpSignInCommand");
                await Until("no signed-in tabs", l => l.StartsWith("[screen] ") && l.Contains(" tabs: [*MapPage, RecordingsPage, "));
                foreach (var line in new[] { "tab RecordingsPage", "TrackedRideRecordStartCommand", "location 45.0 -93.0", "location 45.01 -93.0", "tab RecordingsPage", "TrackedRideRecordStopCommand", "ShowTrackedRideCommand" })
                {
                    host.StandardInput.WriteLine(line);
                    await Task.Delay(1000);
                }
                await Until("the ride not listed", l => l.StartsWith("[show] row 1: Ride "), "show");
                host.StandardInput.WriteLine("row 1");
                await Until("the map tab not shown", l => l.StartsWith("[screen] ") && l.Contains(" tabs: [*MapPage, "));
                await Until("the ride's drawer not on the map tab", l => l.StartsWith("[show] Ride.Name: Ride "), "show");
            }
            finally
            {
                if (!host.HasExited) host.Kill(true);
            }
        }
    }
}
