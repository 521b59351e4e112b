/*
 * Sends the app to the background, or shuts it down. Exit first stops an active ride recording,
 * waiting for it to finish, then stops the two foreground services, finishes MainActivity and
 * kills the process.
 */
using Android.App;
using Android.Content;
using DalleVik.Droid;
using DalleVik.Portable;
using DalleVik.Portable.Services;
using Splat;
using Android.OS;
using Android.Runtime;

namespace DalleVik.Droid
{
	public class LifecycleService : ILifecycleService
	{
		private IRideRecordingService rideService;

		public LifecycleService (IRideRecordingService rideService)
		{
			this.rideService = rideService;
		}

		public void BackgroundApplication()
		{
			// Passing true moves the whole task back even if MainActivity is not the task root.
			MainActivity.Activity.MoveTaskToBack (true);
		}

		public void ExitApplication()
		{
			// stop the ride
			if (rideService.IsRecording)
			{
				// Blocks until recording stops; a UserReadyException is swallowed so the shutdown
				// still goes on.
				try{ rideService.StopRecording().GetAwaiter().GetResult(); }
				catch(UserReadyException){}
			}

			// stop background processing
			var serviceIntent = new Intent(MainActivity.Activity, typeof (DroidProxyForegroundService));
			// Both services get the same STOP_SERVICE action before StopService is called.
			serviceIntent.SetAction ("DalleVik.Droid.LocalServices.ForegroundService.STOP_SERVICE");
			MainActivity.Activity.StopService(serviceIntent);

			var gridIntent = new Intent(MainActivity.Activity, typeof (GroupRideForegroundService));
			gridIntent.SetAction ("DalleVik.Droid.LocalServices.ForegroundService.STOP_SERVICE");
			MainActivity.Activity.StopService(gridIntent);
			// go to background
			MainActivity.Activity.Finish ();

			// kill the app
			Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
		}
	}
}
