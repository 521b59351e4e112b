/*
 * Starts the stub Android host out of process and drives it line by line, wrapping the steps in a
 * reusable Host class. Host runs `dotnet run` on the host project with a new data folder and the
 * backend's authority. Type writes commands one second apart, and Until reads stdout until a
 * predicate matches, optionally retyping a command meanwhile. WithVehicle signs the user in over
 * HTTP and stores one vehicle, returning the authorised client for later checks against the
 * backend. One test taps a recorded ride's row; the other holds a maintenance record's row and
 * confirms the deletion on the server.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Droid
{
    /// <summary>
    /// Shares the BackendVehiclesJobTests collection, so these tests run one at a time with the
    /// rest of that collection.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class HostRowTapTests
    {
        /// <summary>The host started out of process as the README starts it, on a backend of this test's, with a new user (and a Link's file when given); Until waits for a line
        /// (typing `again` every half second meanwhile, when given).</summary>
        internal sealed class Host : IDisposable
        {
            readonly Process process;
            /// <summary>
            /// Started in the constructor so stderr never fills its pipe. It is awaited only after
            /// the process has exited.
            /// </summary>
            readonly Task<string> errors;
            /// <summary>
            /// The last `[screen] ` line read, kept across Until calls for failure messages.
            /// </summary>
            string screen = "";

            /// <summary>
            /// link is optional and becomes a `--link` argument only when it is not null.
            /// </summary>
            public Host(string backend, string user, string link = null)
            {
                // Walks up from the output folder to the one holding DalleVik.sln, where the host
                // project path starts.
                var root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "DalleVik.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = root };
                // A new, empty data folder makes every Host a first start.
                start.Environment["DALLEVIK_DATA"] = Directory.CreateTempSubdirectory().FullName;
                start.Environment["ANDROIDHOST_BACKEND"] = new Uri(backend).Authority;
                foreach (var arg in new[] { "run", "--no-build", "--project", Path.Combine(root, "stubs", "AndroidHost"), "--", "--user", user, "--seconds", "90" })
                    start.ArgumentList.Add(arg);
                if (link != null) { start.ArgumentList.Add("--link"); start.ArgumentList.Add(link); }
                process = Process.Start(start);
                errors = process.StandardError.ReadToEndAsync();
            }

            /// <summary>
            /// Waits one second after each line so the host can act on it before the next one. Type
            /// reads no output; a later Until checks the result.
            /// </summary>
            public async Task Type(params string[] lines)
            {
                foreach (var line in lines)
                {
                    process.StandardInput.WriteLine(line);
                    await Task.Delay(1000);
                }
            }

            /// <summary>
            /// what becomes the failure message. When again is given, it is retyped while waiting.
            /// </summary>
            public async Task Until(string what, Func<string, bool> shown, string again = null)
            {
                using var stop = new CancellationTokenSource();
                // With no again, nothing is retyped. Otherwise that line is written every 500 ms
                // until stop is cancelled.
                var retyped = again == null ? Task.CompletedTask : Task.Run(async () => { while (!stop.IsCancellationRequested) { process.StandardInput.WriteLine(again); await Task.Delay(500); } });
                var seen = Task.Run(async () =>
                {
                    // Each call reads onward from where the previous call stopped, so lines read
                    // earlier are not matched again.
                    for (string line; (line = await process.StandardOutput.ReadLineAsync()) != null;)
                    {
                        if (line.StartsWith("[screen] ")) screen = line;
                        if (shown(line)) return true;
                    }
                    return false;
                });
                // True only if a line matched within 40 seconds. Output ending first gives false.
                var done = await Task.WhenAny(seen, Task.Delay(TimeSpan.FromSeconds(40))) == seen && await seen;
                // Retyping is stopped and awaited before the assert, so no retyped line is written
                // after Until returns, even when it fails.
                stop.Cancel();
                await retyped;
                Assert.True(done, what + "; last shown: " + screen + "; stderr: " + (process.HasExited ? await errors : ""));
            }

            /// <summary>The user's client of the backend, signed in, with a vehicle (Trail sled) stored for them as the README's curl stores it.</summary>
            public static async Task<HttpClient> WithVehicle(string backend, string user, Guid vehicle)
            {
                // The caller owns the client and disposes it; the test below holds it in a using.
                var http = new HttpClient();
                var token = await (await http.PostAsync(backend + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = user }))).Content.ReadAsStringAsync();
                // The password grant needs only the username. The access_token from the JSON reply
                // authorises every later request.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JsonDocument.Parse(token).RootElement.GetProperty("access_token").GetString());
                (await http.PostAsync(backend + "/trail/v1/vehicles", new StringContent($"{{\"Guid\":\"{vehicle}\",\"Name\":\"Trail sled\",\"Vin\":\"1ABCD23EF4G567890\"}}", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                return http;
            }

            public async Task SignIn()
            {
                // A first start opens on the walkthrough modal. Its sign-in command leads to the
                // tabs, with the map tab selected.
                await Until("no welcome walkthrough", l => l.EndsWith("| modal: DalleVik.Portable.Pages.WelcomeWalkthroughPage"));
                await Type("SignUpSignInCommand");
                await Until("no signed-in tabs", l => l.StartsWith("[screen] ") && l.Contains(" tabs: [*MapPage, RecordingsPage, "));
            }

            public void Dispose()
            {
                // Kills the whole process tree when the host is still running, then releases the
                // Process handle.
                if (!process.HasExited) process.Kill(true);
                process.Dispose();
            }
        }

        /// <summary>The user records a ride, opens the tracked rides and taps its row: the tap reaches the cell's long-press effect as on Android, and the map tab shows the ride.</summary>
        [Fact]
        public async Task ARowTappedOnTheTrackedRidesShowsTheRideOnTheMap()
        {
            using var host = new Host(await StartBackend(), Guid.NewGuid() + "@example.com");
            await host.SignIn();
            // Starts a recording, sends two fixes 0.01 degrees of latitude apart, stops it from
            // the recordings tab and opens the tracked rides. Each step waits one second.
            await host.Type("tab RecordingsPage", "TrackedRideRecordStartCommand", "location 45.0 -93.0", "location 45.01 -93.0", "tab RecordingsPage", "TrackedRideRecordStopCommand", "ShowTrackedRideCommand");
            // `show` is retyped every half second until the first row lists a ride.
            await host.Until("the ride not listed", l => l.StartsWith("[show] row 1: Ride "), "show");
            await host.Type("row 1");
            await host.Until("the map tab not shown", l => l.StartsWith("[screen] ") && l.Contains(" tabs: [*MapPage, "));
            // The map tab lists the ride's name once the row's tap has reached it.
            await host.Until("the ride's drawer not on the map tab", l => l.StartsWith("[show] Ride.Name: Ride "), "show");
        }

        /// <summary>A maintenance record's row held down shows its menu, and the Delete chosen there deletes the record, on the server too.</summary>
        [Fact]
        public async Task ARowHeldOnTheMaintenanceTabDeletesItsRecordFromTheMenu()
        {
            var backend = await StartBackend();
            var (user, vehicle) = (Guid.NewGuid() + "@example.com", Guid.NewGuid());
            using var http = await Host.WithVehicle(backend, user, vehicle);
            // Polls the backend's records for the vehicle, and returns the last count read.
            async Task<int> Records(int expected)
            {
                int count = -1;
                // Up to 40 reads, 500 ms apart, stopping once the count equals expected. At least
                // one read always happens, because count starts at -1 and expected is never -1.
                // The delay sits in the increment, so it follows each read.
                for (int i = 0; i < 40 && count != expected; i++, await Task.Delay(500))
                    count = JsonDocument.Parse(await http.GetStringAsync($"{backend}/trail/v1/vehicles/{vehicle}/maintenance-records")).RootElement.GetArrayLength();
                return count;
            }

            using var host = new Host(backend, user);
            await host.SignIn();
            // `tab VehicleReadPage` is retyped every half second until that tab is the selected
            // one.
            await host.Until("no vehicle tab", l => l.StartsWith("[screen] ") && l.Contains("*VehicleReadPage"), "tab VehicleReadPage"); // once the vehicle is synced
            // Adds a record, types its description, and finishes with Done.
            await host.Type("AddMaintenanceRecordCommand", "type Description Oil change", "DoneCommand");
            await host.Until("the record not listed", l => l.StartsWith("[show] row 1: "), "show");
            // One record must reach the backend before it is deleted.
            Assert.Equal(1, await Records(1));
            await host.Type("hold 1");
            // Waits for the action sheet line that ends with its Delete option.
            await host.Until("no menu", l => l.StartsWith("[ACTION SHEET]") && l.EndsWith(": Delete"));
            await host.Type("Delete");
            // Deleting in the app must also remove the record on the backend within the polling
            // window.
            Assert.Equal(0, await Records(0));
        }
    }
}
