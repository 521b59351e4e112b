using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace DalleVik.Tests.Droid
{
    public class AndroidHostTests
    {
        [Fact]
        public async Task TheAppStartsOnItsMainTabsWithTheWelcomeWalkthroughOfferingSignIn()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--seconds", "45" })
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
            }
            finally
            {
                if (!host.HasExited) host.Kill(true);
            }
        }
    }
}
