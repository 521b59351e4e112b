using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace DalleVik.Tests.Droid
{
    public class AndroidHostTests
    {
        [Fact]
        public async Task TheAppStartsOnItsMainTabsWithTheWelcomeWalkthroughAndAGuestGoesOnToTheGuestTabsPages()
        {
            // The host runs from its own output, as the README starts it: the test output holds the backend's newer
            // hosting assemblies in place of the ones DalleVik.RemoteOperations asks for.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DalleVik.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = root };
            start.Environment["DALLEVIK_DATA"] = Directory.CreateTempSubdirectory().FullName; // a first start
            foreach (var arg in new[] { "run", "--no-build", "--project", Path.Combine(root, "stubs", "AndroidHost"), "--", "--seconds", "45" })
                start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            var errors = host.StandardError.ReadToEndAsync();
            try
            {
                var read = Task.Run(async () =>
                {
                    for (string line; (line = await host.StandardOutput.ReadLineAsync()) != null;)
                        if (line.StartsWith("[screen] ") && line.Contains("MainDrawerPage") && line.Contains("MainTabsPage") && line.Contains(" tabs: [")
                            && line.EndsWith("| modal: DalleVik.Portable.Pages.WelcomeWalkthroughPage"))
                            return line;
                    return null;
                });
                var shown = await read.WaitAsync(TimeSpan.FromSeconds(60));
                Assert.True(shown != null, "no main tabs under the welcome walkthrough; stderr: " + (host.HasExited ? await errors : ""));

                // Going on as a guest closes the walkthrough on the four guest tabs, the map tab's page shown.
                host.StandardInput.WriteLine("SkipSignInCommand");
                var guest = await Task.Run(async () =>
                {
                    for (string line; (line = await host.StandardOutput.ReadLineAsync()) != null;)
                        if (line.StartsWith("[screen] ") && line.Contains(" tabs: [*MapPage, RecordingsGuestPropPage, VehicleGuestPropPage, MoreTabPage] ")
                            && line.Contains("> DalleVik.Portable.Pages.MapPage") && !line.Contains("| modal:"))
                            return line;
                    return null;
                }).WaitAsync(TimeSpan.FromSeconds(40));
                Assert.True(guest != null, "no guest tabs after the walkthrough; stderr: " + (host.HasExited ? await errors : ""));
                host.Kill(true);
                // Their pages' bindings found their page models' members: Xamarin.Forms logs each binding that fails. It logs the same for a two-way
                // binding to a read-only member, whose value still reaches the view (README): those members are there.
                static bool Missing(Match m) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(m.Groups[2].Value)).FirstOrDefault(t => t != null)?.GetProperty(m.Groups[1].Value) == null;
                Assert.Empty(Regex.Matches(await errors, @"Binding: '(\w+)' property not found on '([\w.+]+)'").Where(Missing).Select(m => m.Value));
                Assert.DoesNotContain("Binding: ", Regex.Replace(await errors, @"Binding: '\w+' property not found on .*", ""));
            }
            finally
            {
                if (!host.HasExited) host.Kill(true);
            }
        }
    }
}
