using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DalleVik.Tests.Droid
{
    public class HostRotateTests
    {
        /// <summary>The phone turned on the map tab: the map shows its gauge cluster (GPS speed, no Link being connected) as in landscape only, in place of its portrait buttons; turned back, those buttons.</summary>
        [Fact]
        public async Task TheMapTabTurnedToLandscapeShowsItsGaugesAndTurnedBackItsButtons()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DalleVik.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = root };
            start.Environment["DALLEVIK_DATA"] = Directory.CreateTempSubdirectory().FullName;
            foreach (var arg in new[] { "run", "--no-build", "--project", Path.Combine(root, "stubs", "AndroidHost"), "--", "--seconds", "60" })
                start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            var errors = host.StandardError.ReadToEndAsync();
            // Types the lines, then `show` every half second until a line passes.
            async Task Until(string what, Func<string, bool> shown, params string[] lines)
            {
                foreach (var line in lines)
                    host.StandardInput.WriteLine(line);
                using var stop = new CancellationTokenSource();
                var asking = Task.Run(async () => { while (!stop.IsCancellationRequested) { host.StandardInput.WriteLine("show"); await Task.Delay(500); } });
                var seen = Task.Run(async () => { for (string line; (line = await host.StandardOutput.ReadLineAsync()) != null;) if (shown(line)) return true; return false; });
                var done = await Task.WhenAny(seen, Task.Delay(TimeSpan.FromSeconds(40))) == seen && await seen;
                stop.Cancel();
                await asking;
                Assert.True(done, what + "; stderr: " + (host.HasExited ? await errors : ""));
            }
            try
            {
                await Until("no welcome walkthrough", l => l.EndsWith("| modal: DalleVik.Portable.Pages.WelcomeWalkthroughPage"));
                await Until("no map tab", l => l == "[show] [] LocateUserCommand", "SkipSignInCommand");
                await Until("no gauges in landscape", l => l == "[show] mph", "rotate");
                await Until("no portrait map once turned back", l => l == "[show] [] LocateUserCommand", "rotate");
            }
            finally
            {
                if (!host.HasExited) host.Kill(true);
            }
        }
    }
}
