/*
 * Sends one external GPS fix straight to the bound ride recording service and checks that the
 * service writes it to the ride file. The service is bound and stopped on the host's main loop,
 * with a looper thread started only if none runs yet. The file is read only after a completion
 * posted behind the stop has run.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Droid;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using Xunit;

namespace DalleVik.Tests.Droid
{
    /// <summary>The bound ride recording service is the host's one, so this runs alone, as the app tests do.</summary>
    [Collection("BackendVehiclesJobTests")]
    public class RideRecordingExternalGpsTests
    {
        [Fact]
        public async Task AnExternalGpsFixSentToTheRideRecordingServiceIsRecorded()
        {
            var app = new Android.App.Application();
            var main = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            // The bound service belongs to the host program, so its main loop is installed before
            // any binding.
            AndroidHost.Program.Install(main);
            if (Android.OS.Looper.MainLooper.Thread == null)
                new Thread(Android.OS.Looper.Loop) { IsBackground = true }.Start();
            var connected = new TaskCompletionSource<RideRecordingForegroundServiceConnection>();
            main.Post(() =>
            {
                var connection = new RideRecordingForegroundServiceConnection(new RideRecordingForegroundServiceClientListener());
                BoundForegroundServiceBase.StartBoundService(app, typeof(RideRecordingForegroundService), connection, false);
                connected.SetResult(connection);
            });
            var ride = await connected.Task;
            await ride.ServiceReady.WaitAsync(System.TimeSpan.FromSeconds(10));
            var file = $"ride-{System.Guid.NewGuid()}.log";
            var recording = new RideRecording();
            recording.AddRideEvent(RideRecording.RideEvent.Start);
            ride.StartServiceWorker(recording, file);
            // The fix skips the Android location path and goes in as a message from the external
            // sensor, with 5 m accuracy and a position of 47.61, -122.33.
            ride.ProcessExternalGps(new LocationUpdateMessage(LocationSensor.FuriousGPS, DalleVik.Portable.Services.SyncTime.UtcNow, Distance.InMeters(5)) { Position = new Position(47.61, -122.33) });

            var stopped = new TaskCompletionSource<bool>();
            main.Post(() =>
            {
                ride.StopServiceWorker();
                BoundForegroundServiceBase.StopBoundForegroundService(app, typeof(RideRecordingForegroundService), ride);
                // Posted behind the stop, so it runs only after the stop's message has been
                // handled.
                main.Post(() => stopped.SetResult(true));
            });
            await stopped.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
            var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, file);
            // A missing file reads as no lines, so the single-line assertion reports it.
            var recorded = System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path) : new string[0];
            System.IO.File.Delete(path);
            Assert.StartsWith("47.610000 -122.330000,", Assert.Single(recorded));
        }
    }
}
