/*
 * Forwards the ride recording notification's stop action to the service it was built with, which
 * registers it in AdditionalServiceSetup. Other actions are ignored.
 */
using Android.Content;
using System;

namespace DalleVik.Droid
{
    public class RideRecordingForegroundServiceBroadcastReceiver : BroadcastReceiver
    {
        private RideRecordingForegroundService service;

        public RideRecordingForegroundServiceBroadcastReceiver(RideRecordingForegroundService service)
        {
            this.service = service;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            Android.Util.Log.Info("ServiceLog", "RideRecordingForegroundServiceBroadcastReceiver.OnReceive");

            // Compares against the same action string the service's intent filter uses.
            if (action == RideRecordingForegroundService.StopRideRecordingCommand)
            {
                this.service.HandleStopButton();
            }
        }
    }
}
