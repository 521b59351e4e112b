using Android.Content;
using System;

namespace DalleVik.Droid
{
    /// <summary>
    /// Handles the stop action from the group ride notification; any other action is ignored.
    /// </summary>
    public class GroupRideForegroundServiceBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;

            if (action == "com.rensaren.ridecommand.groupride.stopgroupride") // stop button on group ride notification
            {
                // notify listeners that the stop button was pressed on the notification
                Portable.AppIoC.Resolve<Portable.Common.Events.IEventHub>().Publish(new Portable.GroupRideStopMessage());

                // shut down the service
                ForegroundServiceBase.StopService(MainActivity.Activity, typeof(GroupRideForegroundService));
            }
        }
    }
}
