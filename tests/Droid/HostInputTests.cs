/*
 * Drives the stub Android host as a separate `dotnet run` process through its standard input and
 * output, against a backend from StartBackend. The test gets a password-grant token for a new
 * user, stores two vehicles for them over HTTP, and then starts the host for that user with a new
 * data folder. Each step writes one command line to the host's stdin. The local Until then reads
 * stdout until a line matches: `[screen] ` lines describe the page stack, and `[show] ` lines list
 * fields. A command is sent only after the screen change caused by the previous one has been seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static DalleVik.Tests.Backend.BackendVehiclesJobTests;

namespace DalleVik.Tests.Droid
{
    /// <summary>
    /// Shares the BackendVehiclesJobTests collection, so xUnit runs it one at a time with the other
    /// tests in that collection.
    /// </summary>
    [Collection("BackendVehiclesJobTests")]
    public class HostInputTests
    {
        /// <summary>A signed-in user of the host switches to the vehicle tab, types the vehicle's new name and saves it, then deletes it and confirms: the other vehicle shows.</summary>
        [Fact]
        public async Task TheUserSwitchesTabTypesANameAndConfirmsADeleteThroughTheHostsLines()
        {
            var backend = await StartBackend();
            // A new address each run gives a user who has no stored vehicles or settings.
            var rider = Guid.NewGuid() + "@example.com";
            using (var http = new HttpClient())
            {
                // The token endpoint takes a password grant with only a username. The access_token
                // field of its JSON reply becomes the bearer header below.
                var token = JObject.Parse(await (await http.PostAsync(backend + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = rider }))).Content.ReadAsStringAsync())["access_token"];
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token);
                // Both vehicles are stored before the host starts. The steps below expect "Trail
                // sled" on the vehicle tab, and "Ranger" once it is deleted.
                foreach (var (name, vin) in new[] { ("Ranger", "2BCDE34FG5H678901"), ("Trail sled", "1ABCD23EF4G567890") })
                    (await http.PostAsync(backend + "/trail/v1/vehicles", new StringContent($"{{\"Guid\":\"{Guid.NewGuid()}\",\"Name\":\"{name}\",\"Vin\":\"{vin}\"}}", System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }

            // Walks up from the test's output folder to the folder holding DalleVik.sln, so the
            // host project path resolves wherever the tests run from.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DalleVik.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // All three streams are redirected: stdin carries the commands, stdout the lines Until
            // reads, and stderr the text added to failure messages.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = root };
            // An empty data folder makes this a first start, so the host opens on the welcome
            // walkthrough.
            start.Environment["DALLEVIK_DATA"] = Directory.CreateTempSubdirectory().FullName;
            start.Environment["ANDROIDHOST_BACKEND"] = new Uri(backend).Authority;
            // --no-build needs the host already built. The arguments after "--" go to the host
            // itself: the user and a 90-second lifetime.
            foreach (var arg in new[] { "run", "--no-build", "--project", Path.Combine(root, "stubs", "AndroidHost"), "--", "--user", rider, "--seconds", "90" })
                start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            // Reading stderr starts at once so the pipe is drained. It is awaited only in a
            // failure message after the host has exited, when the read can finish.
            var errors = host.StandardError.ReadToEndAsync();
            // Holds the last `[screen] ` line across Until calls, so a failure names the screen
            // that was last shown.
            var screen = "";
            async Task Until(Func<string, bool> shown, string what)
            {
                // Each call starts a fresh reader, and lines it consumes are gone. A line already
                // read by an earlier call is never matched again.
                var seen = Task.Run(async () =>
                {
                    for (string line; (line = await host.StandardOutput.ReadLineAsync()) != null;)
                    {
                        if (line.StartsWith("[screen] ")) screen = line;
                        if (shown(line)) return true;
                    }
                    return false;
                });
                // Passes only when a matching line arrives within 40 seconds. End of output, as
                // when the host exits, gives false.
                Assert.True(await Task.WhenAny(seen, Task.Delay(TimeSpan.FromSeconds(40))) == seen && await seen, what + "; last shown: " + screen + "; stderr: " + (host.HasExited ? await errors : ""));
            }
            try
            {
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("| modal: DalleVik.Portable.Pages.WelcomeWalkthroughPage"), "no welcome walkthrough");
                host.StandardInput.WriteLine("SignUpSignInCommand");
                // The asterisk marks the selected tab. The map tab is selected right after
                // sign-in.
                await Until(l => l.StartsWith("[screen] ") && l.Contains(" tabs: [*MapPage, RecordingsPage, VehicleReadPage, MoreTabPage] "), "no signed-in tabs");

                host.StandardInput.WriteLine("tab VehicleReadPage");
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("*VehicleReadPage, MoreTabPage] > Xamarin.Forms.NavigationPage > DalleVik.Portable.Pages.VehicleReadPage \"Trail sled\""), "the vehicle tab not shown");

                // The typed name reaches the vehicle the edit page saves.
                host.StandardInput.WriteLine("EditVehicleCommand");
                // The edit page is modal, inside its own navigation page, with its title in
                // quotes.
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("| modal: Xamarin.Forms.NavigationPage > DalleVik.Portable.Pages.VehicleEditPage \"EDIT VEHICLE\""), "no vehicle edit page");
                // The page builds its fields as it appears: the name is typed once `show` lists them, filled in.
                using (var listed = new CancellationTokenSource())
                {
                    // `show` is written every 200 ms until a `[show] ` line lists the name with
                    // its value.
                    var asking = Task.Run(async () => { while (!listed.IsCancellationRequested) { host.StandardInput.WriteLine("show"); await Task.Delay(200); } });
                    await Until(l => l.StartsWith("[show] ") && l.Contains("Name: Trail sled"), "the edit page's fields not shown");
                    listed.Cancel();
                    // The loop is awaited after cancelling, so its last `show` is fully written
                    // before the `type` line below.
                    await asking;
                }
                host.StandardInput.WriteLine("type Name Ridge sled");
                host.StandardInput.WriteLine("SaveVehicleCommand");
                // Saving closes the modal, and the vehicle page behind it shows the new name.
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("> DalleVik.Portable.Pages.VehicleReadPage \"Ridge sled\""), "the typed name not saved");

                // The delete waits for the user's answer to its confirm dialog.
                host.StandardInput.WriteLine("EditVehicleCommand");
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("VehicleEditPage \"EDIT VEHICLE\""), "no vehicle edit page");
                host.StandardInput.WriteLine("DeleteVehicleCommand");
                // An exact match: the dialog's title, message and both buttons are on this one
                // line.
                await Until(l => l == "[CONFIRM] Ridge sled: Delete this vehicle and its records? [Delete/Cancel]", "no confirm dialog");
                // "ok" answers the dialog. The remaining vehicle, Ranger, then takes the deleted
                // one's place on the tab.
                host.StandardInput.WriteLine("ok");
                await Until(l => l.StartsWith("[screen] ") && l.EndsWith("*VehicleReadPage, MoreTabPage] > Xamarin.Forms.NavigationPage > DalleVik.Portable.Pages.VehicleReadPage \"Ranger\""), "the vehicle not deleted");
            }
            finally
            {
                // Kill(true) ends the whole process tree, including the host that `dotnet run`
                // started.
                if (!host.HasExited) host.Kill(true);
            }
        }
    }
}
